using UnityEngine;

/// <summary>
/// Attach this to a feed prefab to define its name, quantity, and price.
/// Used for instantiating shop feed into the game.
/// </summary>
public class FeedPrefabData : MonoBehaviour
{
    public string feedName;
    public string description;
    /// <summary>
    /// Defaults here drive the price display and purchase cost: 1800 coins per 5000 units.
    /// </summary>
    [Tooltip("Growth modifier percent applied to fish growth when this feed is assigned. 0 = normal, 5 = +5%, -2 = -2%.")]
    public float growthModifierPercent;
    public int startingQuantity = 5000;
    public int batchSize = 5000;
    public int pricePerBatch = 1800;
    [Tooltip("GHG emitted per kg of this feed consumed.")]
    public float ghgImpactPerKg = 0.04f;
}

/*
 * Inspector data read from an item prefab when ItemManager buys it.
 */
using UnityEngine;

public class ItemPrefabData : MonoBehaviour
{
    public string itemName;

    [TextArea]
    public string description;

    public Sprite icon;
    public ItemKind kind;

    [Header("💰 Price")]
    public int price = 0;
}

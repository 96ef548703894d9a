/// <summary>
/// Stores information about a specific fish variant for UI display purposes.
/// </summary>
public class FishData
{
    /// <summary>
    /// Display name of the fish.
    /// </summary>
    public string fishName;

    /// <summary>
    /// Weight of a single fish in grams.
    /// </summary>
    public int fishWeight;

    /// <summary>
    /// How many fish are in this group.
    /// </summary>
    public int fishCount;

    public PackagingProductType productType;

    public float averageHealth;
    public float averageStress;
    /// <summary>
    /// Biomass is passed in separately and not derived here from weight and count.
    /// </summary>
    public float totalBiomassKg;

    public FishData(string name, int weight, int count, PackagingProductType type, float health, float stress, float biomass)
    {
        fishName = name;
        fishWeight = weight;
        fishCount = count;
        productType = type;
        averageHealth = health;
        averageStress = stress;
        totalBiomassKg = biomass;
    }
}

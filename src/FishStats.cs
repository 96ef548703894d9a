/// <summary>
/// Holds current runtime stats of the fish, including body variables and stress flags.
/// </summary>
[System.Serializable]
public class FishStats
{
    /// <summary>Current body weight of each fish.</summary>
    public float weight;

    /// <summary>Age in days.</summary>
    public int age;

    /// <summary>Health value.</summary>
    public float health;

    /// <summary>Hunger value.</summary>
    public float hunger;

    // ----------------- STRESS SYSTEM -----------------

    /// <summary>Stress value.</summary>
    public float stress;

    /// <summary>Flag for stress due to hunger.</summary>
    public bool stressedByHunger;

    /// <summary>Flag for stress due to temperature being too high or low.</summary>
    public bool stressedByTemp;

    /// <summary>Flag for stress due to water being too crowded.</summary>
    public bool stressedByCrowding;
}

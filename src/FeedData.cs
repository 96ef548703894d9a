using UnityEngine;

/// <summary>
/// Links a feed entry to the amount given per day.
/// </summary>
[System.Serializable]
public class FeedAssignment
{
    public FeedData feedReference;
    public int dailyFeedAmount;
}

[System.Serializable]
public class FeedData
{
    public string feedName; // This will be the Name Field of a specific FeedData
    public string description; // This will be the Description of a specifc FeedData

    public int totalQuantity;
    public int currentQuantity;
    
    public float growthModifierPercent;
    /// <summary>
    /// Example: 1000 kg fed at 0.04 is 40 kg CO2e.
    /// </summary>
    public float ghgImpactPerKg = 0.04f; // kg CO2e per kg of feed fed
}

/*
 * Serializable data describing an unlock: a building category and target level, a count of large
 * or extra-large cages, and a list of category and level pairs under Requirements. It holds no
 * logic.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UnlockCondition
{
    public string name;

    [Header("🔓 Target")]
    public BuildingCategory targetBuilding;
    public int requiredLargeOrXLargeCages;
    public int targetLevel = 1;                     // Level to unlock (e.g., 2, 3, 4...)
    

    [Header("📋 Requirements")]
    public List<LevelRequirement> requiredLevels = new List<LevelRequirement>();

    [System.Serializable]
    public class LevelRequirement
    {
        public BuildingCategory category;
        public int requiredLevel;
    }
}

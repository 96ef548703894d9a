using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Decides whether a building category and level can be built, from the configured conditions and
/// the current buildings.
/// </summary>
public class BuildingUnlockManager : MonoBehaviour
{
    public static BuildingUnlockManager Instance { get; private set; }

    [Header("🔓 Unlock Rules")]
    public List<UnlockCondition> unlockConditions = new List<UnlockCondition>();

    [Header("🎓 Tutorial Behavior")]
    [Tooltip("If true, RAS is always unlocked while the tutorial is enabled.")]
    [SerializeField] private bool unlockRASDuringTutorial = true;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public bool IsUnlocked(BuildingCategory category, int level = 1)
    {
        // Special RAS unlock rule:
        // RAS unlocks once at least one Office, one Storage, and one Fridge all reach level 2, or
        // at once in a tutorial run with unlockRASDuringTutorial set.
        // This is independent from hardcoded UnlockCondition entries.
        if (category == BuildingCategory.RAS)
        {
            if (unlockRASDuringTutorial && GameSession.Instance != null && GameSession.Instance.isTutorialRun)
                return true;

            return HasBuildingWithLevelAtLeast(BuildingCategory.Office, 2)
                && HasBuildingWithLevelAtLeast(BuildingCategory.Storage, 2)
                && HasBuildingWithLevelAtLeast(BuildingCategory.Fridge, 2);
        }

        UnlockCondition cond = unlockConditions.FirstOrDefault(c =>
            c.targetBuilding == category && c.targetLevel == level);

        // A category and level with no matching entry stays locked.
        if (cond == null) return false;

        // Check mọi điều kiện bắt buộc
        foreach (var req in cond.requiredLevels)
        {
            if (!HasBuildingWithLevelAtLeast(req.category, req.requiredLevel))
                return false;
        }

        // A count of 0 or less turns the cage requirement off.
        if (cond.requiredLargeOrXLargeCages > 0 &&
            CountLargeOrXLargeCages() < cond.requiredLargeOrXLargeCages)
            return false;

        return true;
    }

    /// <summary>
    /// Kiểm tra xem trong toàn bộ building hiện có, có building nào thuộc category cụ thể và đạt tối thiểu requiredLevel không.
    /// </summary>
    private bool HasBuildingWithLevelAtLeast(BuildingCategory cat, int requiredLevel)
    {
        if (BuildingManager.Instance == null) return false;

        var list = BuildingManager.Instance.GetBuildingsOfType(cat);
        if (list == null || list.Count == 0) return false;

        // Only the highest level in the category matters, not how many buildings reach it.
        int maxLvl = 0;
        foreach (var b in list)
        {
            if (b == null) continue;
            maxLvl = Mathf.Max(maxLvl, b.level);
        }

        return maxLvl >= requiredLevel;
    }

    /// <summary>
    /// Đếm số cage big (Large hoặc Extra Large).
    /// </summary>
    private int CountLargeOrXLargeCages()
    {
        if (BuildingManager.Instance == null) return 0;

        var cages = BuildingManager.Instance.GetBuildingsOfType(BuildingCategory.Cage);
        if (cages == null) return 0;

        int count = 0;
        foreach (var c in cages)
        {
            if (c == null) continue;
            if (string.IsNullOrEmpty(c.buildingName)) continue;

            // Cages are counted by name rather than by cageSize, so a renamed cage changes the
            // result. Any name containing "Large" is counted, which already includes "Extra
            // Large".
            if (c.buildingName.Contains("Large") || c.buildingName.Contains("Extra Large"))
                count++;
        }

        return count;
    }
}

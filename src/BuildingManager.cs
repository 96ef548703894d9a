/*
 * Keeps a scene-wide registry of placed buildings, names them by group and totals their daily
 * energy and GHG. Placement code calls RegisterBuilding and RemoveBuilding. Both prune destroyed
 * entries, rename the affected group in buildIndex order and push a fresh Today Env total to
 * PlayerManager. The same list feeds the type and level queries used by unlock checks and the
 * generator UI. As a registered simulatable, SimulateDay adds each building's daily usage, with a
 * stable per-day, per-building jitter, to the player's totals and then updates repair indicators.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BuildingManager : MonoBehaviour, ISimulatable
{
    /// <summary>
    /// Singleton set in Awake; a later copy destroys its own GameObject and leaves this reference
    /// unchanged.
    /// </summary>
    public static BuildingManager Instance { get; private set; }

    [Header("🏠 All Buildings")]
    public List<Building> allBuildings = new List<Building>();

    [Header("🛒 Optional Shop Cards")]
    public BuildingShopCard[] allShopCards;  // Add all cards from scene here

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

    private void Start()
    {
        // Needs GameTimeManager.Instance to exist by Start; this registration is what lets the
        // time manager drive SimulateDay.
        GameTimeManager.Instance.RegisterSimulatable(this);

        // Initialize Today Env at game start
        RefreshTodayEnvironmentUI();
    }

    #region Building Management

    /// <summary>
    /// Starts at 1, so a buildIndex of 0 or less means not yet numbered. Indexes only grow and are
    /// not reused after removal, and they set naming order and the variation seed.
    /// </summary>
    private int nextBuildIndex = 1;

   /// <summary>
   /// Ignores null. Adds the building to allBuildings once, assigns a build index only once, renames
   /// the building's group, then refreshes Today Env and tutorial progress.
   /// </summary>
   public void RegisterBuilding(Building b)
{
    if (b == null)
    {
        return;
    }

    // Remove missing entries first
    allBuildings.RemoveAll(x => x == null);
    // Contains stops this add from duplicating b; the block below only acts if the list already
    // held b more than once.
    if (!allBuildings.Contains(b)) allBuildings.Add(b);

    // Safety: prevent duplicate registration of the same object
    if (allBuildings.Count(x => x == b) > 1)
    {
        bool kept = false;
        // Walks from the end, so the occurrence at the highest position is kept and earlier copies
        // are removed; going backwards keeps the unvisited indexes valid while removing.
        for (int i = allBuildings.Count - 1; i >= 0; i--)
        {
            if (allBuildings[i] == b)
            {
                if (!kept)
                {
                    kept = true;
                }
                else
                {
                    allBuildings.RemoveAt(i);
                }
            }
        }
    }

    // Re-registering keeps the existing index, so the building keeps its place in its group's
    // numbering.
    if (b.buildIndex <= 0)
    {
        b.buildIndex = nextBuildIndex++;
    }

    // Runs after the add, so the group lookup includes b itself.
    AutoNameBuilding(b);

    Debug.Log($"📦 Building registered: {b.buildingName}");

    // Today Env is updated right away instead of waiting for the next SimulateDay.
    RefreshTodayEnvironmentUI();

    GuideManager.Instance?.CheckProgress();
}

    private void AutoNameBuilding(Building b)
    {
        if (b == null)
        {
            return;
        }

        string baseName = GetBaseNameFor(b);
        List<Building> group = GetGroupFor(b);

        // A lone member gets the bare name, e.g. a single fridge is "Fridge"; adding a second
        // fridge turns both into "Fridge 1" and "Fridge 2".
        if (group.Count <= 1)
        {
            b.buildingName = baseName;
            return;
        }

        RenumberGroup(group, baseName);
    }

    private void RenumberGroup(List<Building> group, string baseName)
    {
        if (group == null)
        {
            return;
        }

        // Sorting this FindAll copy by buildIndex numbers buildings by registration, not list
        // position. For example, fridges with indexes 2, 5 and 9 become Fridge 1, 2 and 3, and
        // after index 5 is removed, 2 and 9 become Fridge 1 and 2. allBuildings itself is not
        // reordered.
        group.Sort((a, b) => a.buildIndex.CompareTo(b.buildIndex));

        if (group.Count == 1)
        {
            group[0].buildingName = baseName;
            return;
        }

        for (int i = 0; i < group.Count; i++)
        {
            group[i].buildingName = $"{baseName} {i + 1}";
        }
    }

    private List<Building> GetGroupFor(Building b)
    {
        allBuildings.RemoveAll(x => x == null);

        // Cages group by both category and cageSize, so Small and Large cages are numbered
        // separately; other categories group by category alone.
        if (b.buildingType == BuildingCategory.Cage)
        {
            var size = b.cageSize;
            return allBuildings.FindAll(x => x != null && x.buildingType == BuildingCategory.Cage && x.cageSize == size);
        }

        var type = b.buildingType;
        return allBuildings.FindAll(x => x != null && x.buildingType == type);
    }

    private string GetBaseNameFor(Building b)
    {
        if (b == null)
        {
            return "Building";
        }

        switch (b.buildingType)
        {
            case BuildingCategory.Cage:
                switch (b.cageSize)
                {
                    case CageSize.Small:
                        return "Small Cage";
                    case CageSize.Medium:
                        return "Medium Cage";
                    case CageSize.Large:
                        return "Large Cage";
                    case CageSize.ExtraLarge:
                        return "Extra Large Cage";
                    default:
                        return "Cage";
                }
            case BuildingCategory.Fridge:
                return "Fridge";
            case BuildingCategory.PackagingUnit:
                return "Packaging Unit";
            case BuildingCategory.Storage:
                return "Storage";
            case BuildingCategory.RAS:
                return "RAS";
            case BuildingCategory.Office:
                return "Office";
            case BuildingCategory.Laboratory:
                return "Laboratory";
            default:
                // Categories without a fixed label keep their current name, or get "Building" when
                // it is blank.
                return string.IsNullOrWhiteSpace(b.buildingName) ? "Building" : b.buildingName;
        }
    }

    private List<Building> GetBuildingsWithSameBaseName(string baseName)
    {
        List<Building> result = new List<Building>();

        foreach (Building b in allBuildings)
        {
            if (b == null || string.IsNullOrWhiteSpace(b.buildingName))
            {
                continue;
            }

            if (!b.buildingName.StartsWith(baseName, System.StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            result.Add(b);
        }

        return result;
    }

    private int GetNextAvailableIndex(string baseName)
    {
        int maxIndex = 0;

        foreach (Building b in allBuildings)
        {
            if (b == null || string.IsNullOrWhiteSpace(b.buildingName))
            {
                continue;
            }

            if (!b.buildingName.StartsWith(baseName, System.StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            string[] parts = b.buildingName.Split(' ');
            if (parts.Length == 0)
            {
                continue;
            }

            if (int.TryParse(parts[parts.Length - 1], out int numValue))
            {
                maxIndex = Mathf.Max(maxIndex, numValue);
            }
        }

        return maxIndex + 1;
    }

    public void RemoveBuilding(Building b)
{
    if (b == null)
    {
        return;
    }

    // Captured up front so the regroup below uses the removed building's category and size.
    BuildingCategory removedType = b.buildingType;
    CageSize removedSize = b.cageSize;

    if (allBuildings.Contains(b))
    {
        allBuildings.Remove(b);
    }

    // Unity defers Destroy to the end of the frame; b is already out of the list, so the
    // renumbering below excludes it.
    Destroy(b.gameObject);

    // Also drops any other entries that were destroyed earlier.
    allBuildings.RemoveAll(x => x == null);

    if (removedType == BuildingCategory.Cage)
    {
        List<Building> sameSizeCages = allBuildings.FindAll(x => x != null && x.buildingType == BuildingCategory.Cage && x.cageSize == removedSize);

        string cageBaseName;
        // These labels match GetBaseNameFor's cage names, so renamed survivors keep the same base
        // as at registration.
        switch (removedSize)
        {
            case CageSize.Small:
                cageBaseName = "Small Cage";
                break;
            case CageSize.Medium:
                cageBaseName = "Medium Cage";
                break;
            case CageSize.Large:
                cageBaseName = "Large Cage";
                break;
            case CageSize.ExtraLarge:
                cageBaseName = "Extra Large Cage";
                break;
            default:
                cageBaseName = "Cage";
                break;
        }

        // When no cage of that size remains there is nothing to rename, but Today Env is still
        // refreshed; the early return skips the non-cage path.
        if (sameSizeCages.Count > 0)
        {
            RenumberGroup(sameSizeCages, cageBaseName);
        }

        RefreshTodayEnvironmentUI();
        return;
    }

    List<Building> sameTypeBuildings = allBuildings.FindAll(x => x != null && x.buildingType == removedType);

    string baseName;
    switch (removedType)
    {
        case BuildingCategory.Fridge:
            baseName = "Fridge";
            break;
        case BuildingCategory.PackagingUnit:
            baseName = "Packaging Unit";
            break;
        case BuildingCategory.Storage:
            baseName = "Storage";
            break;
        case BuildingCategory.RAS:
            baseName = "RAS";
            break;
        case BuildingCategory.Office:
            baseName = "Office";
            break;
        case BuildingCategory.Laboratory:
            baseName = "Laboratory";
            break;
        // Categories without a case here are renumbered under "Building".
        default:
            baseName = "Building";
            break;
    }

    if (sameTypeBuildings.Count > 0)
    {
        RenumberGroup(sameTypeBuildings, baseName);
    }

    RefreshTodayEnvironmentUI();
}


/// <summary>
/// True as soon as any fridge reports capacity for this pack; false when there are no fridges.
/// </summary>
public bool HasAvailableFridgeFor(FishPackSimulator fish)
{
    foreach (var f in GetBuildingsByType(BuildingCategory.Fridge))
    {
        if (f.HasCapacityFor(fish))
        {
            return true;
        }
    }

    return false;
}

    /// <summary>
    /// Tìm fridge còn dung lượng cho fish.
    /// </summary>
    public Building FindAvailableFridgeFor(FishPackSimulator fish)
    {
        // Returns the first fridge in list order with room, or null.
        foreach (var f in GetBuildingsByType(BuildingCategory.Fridge))
        {
            if (f.HasCapacityFor(fish))
                return f;
        }
        return null;
    }

    /// <summary>
    /// Find an available building of a specific type that is not assigned to another fish.
    /// </summary>
    public Building FindAvailableBuilding(BuildingCategory category)
    {
        allBuildings.RemoveAll(x => x == null);

        foreach (var b in allBuildings)
        {
            // First match in list order whose assignedFish is null; null if every building of that
            // category is taken or none exists.
            if (b.buildingType == category && b.assignedFish == null)
                return b;
        }

        return null;
    }

    /// <summary>
    /// Lấy danh sách tất cả buildings thuộc một loại cụ thể.
    /// </summary>
    public List<Building> GetBuildingsOfType(BuildingCategory type)
    {
        allBuildings.RemoveAll(x => x == null);
        // Returns a new list after pruning, so callers can change it without touching
        // allBuildings.
        return allBuildings.FindAll(b => b.buildingType == type);
    }
    public List<Building> GetRASBuildings()
    {
        List<Building> result = new List<Building>();
        foreach (var b in allBuildings)
        {
            // Filters nulls itself instead of pruning allBuildings.
            if (b != null && b.buildingType == BuildingCategory.RAS)
            {
                result.Add(b);
            }
        }
        return result;
    }

        /// <summary>
        /// Lấy danh sách tất cả Cage buildings.
        /// </summary>
        public List<Building> GetCageBuildings()
    {
        return GetBuildingsOfType(BuildingCategory.Cage);
    }

    /// <summary>
    /// Lấy danh sách tất cả Storage buildings.
    /// </summary>
    public List<Building> GetStorageBuildings()
    {
        return GetBuildingsOfType(BuildingCategory.Storage);
    }

    /// <summary>
    /// Lấy danh sách tất cả Packaging buildings.
    /// </summary>
    public List<Building> GetPackagingBuildings()
    {
        return GetBuildingsOfType(BuildingCategory.PackagingUnit);
    }
    public List<Building> GetFridgeBuildings()
    {
        return GetBuildingsOfType(BuildingCategory.Fridge);
    }

    /// <summary>
    /// Find which building currently contains a specific fish (in its storedFish list).
    /// </summary>
    public Building GetBuildingContainingFish(FishPackSimulator fish)
    {
        allBuildings.RemoveAll(x => x == null);

        foreach (var b in allBuildings)
        {
            // First building whose storedFish contains the pack; null when none holds it.
            if (b != null && b.storedFish != null && b.storedFish.Contains(fish))
                return b;
        }
        return null;
    }

      
        public List<Building> GetBuildingsByType(BuildingCategory category)
        {
            allBuildings.RemoveAll(x => x == null);
            return allBuildings.Where(b => b.buildingType == category).ToList();
        }

        /// <summary>
        /// Refresh lại trạng thái khóa/mở của tất cả BuildingShopCard trong scene.
        /// Có thể gọi sau khi nâng cấp xong hoặc reset game.
        /// </summary>
        public void RefreshAllShopCards()
        {
            if (allShopCards == null) return;

            foreach (var card in allShopCards)
            {
                // Null slots in the inspector array are skipped.
                card?.RefreshLockState(); // Refresh UI lock/unlock
            }
        }

        public int GetCageCount(bool largeOrXL)
        {
            allBuildings.RemoveAll(x => x == null);

            // true counts only Large and ExtraLarge cages by cageSize; false counts every cage of
            // any size.
            if (largeOrXL)
            {
                return allBuildings.FindAll(b =>
                    b != null &&
                    b.buildingType == BuildingCategory.Cage &&
                    (b.cageSize == CageSize.Large || b.cageSize == CageSize.ExtraLarge)).Count;
            }
            else
            {
                return allBuildings.FindAll(b =>
                    b != null &&
                    b.buildingType == BuildingCategory.Cage).Count;
            }
        }



        public bool HasBuildingOfType(BuildingCategory category)
        {
            allBuildings.RemoveAll(x => x == null);
            return allBuildings.Exists(b => b.buildingType == category);
        }

        #endregion

        #region Daily Simulation

        /// <summary>
        /// Totals each building's daily energy and GHG, scaled by a repeatable per-day jitter, adds
        /// them to the player's running totals and also stores them as Today Env.
        /// </summary>
        public void SimulateDay()
{
    float dailyEnergy = 0f;
    float dailyGHG = 0f;
    // With no GameTimeManager the day is 0, so the jitter is still deterministic.
    int absoluteDay = GameTimeManager.Instance != null ? GameTimeManager.Instance.AbsoluteDay : 0;

    allBuildings.RemoveAll(x => x == null);

    foreach (var b in allBuildings)
    {
        float baseEnergy = b.GetDailyEnergyUsage();
        float baseGHG = b.GetDailyGHGEmission();

        // Energy varies by up to ±8% and GHG by up to ±6%. Both use the same seed, so they move in
        // the same direction by different amounts.
        float energyVariation = GetDailyVariationMultiplier(absoluteDay, b, 0.08f);
        float ghgVariation = GetDailyVariationMultiplier(absoluteDay, b, 0.06f);

        dailyEnergy += baseEnergy * energyVariation;
        dailyGHG += baseGHG * ghgVariation;
    }

    // AddEnergy and AddGHG accumulate; the SetTodayEnvironment call after them stores the same
    // sums as the day's snapshot.
    PlayerManager.Instance.AddEnergy(dailyEnergy);
    PlayerManager.Instance.AddGHG(dailyGHG);

    // ✅ LƯU Today Environment
    PlayerManager.Instance.SetTodayEnvironment(dailyEnergy, dailyGHG);

    // Update room indicators based on building health at end of day.
    UpdateRepairIndicators();
}

    /// <summary>
    /// Maps day, buildIndex and category to a multiplier in [1 - maxDelta, 1 + maxDelta] that is
    /// identical for identical inputs, so RefreshTodayEnvironmentUI and SimulateDay agree within a
    /// day. A null building gets 1.
    /// </summary>
    private float GetDailyVariationMultiplier(int absoluteDay, Building building, float maxDelta)
    {
        if (building == null)
        {
            return 1f;
        }

        // unchecked lets the large multiplications wrap instead of throwing in a checked build.
        unchecked
        {
            int seed = absoluteDay * 73856093;
            seed ^= building.buildIndex * 19349663;
            seed ^= ((int)building.buildingType + 1) * 83492791;

            // Example: a seed of 12345 gives 345 after % 1000, and 345 / 999 ≈ 0.345. Then (0.345
            // × 2 − 1) × 0.08 ≈ −0.025, a multiplier of about 0.975.
            float normalized = Mathf.Abs(seed) % 1000 / 999f; // stable 0..1
            float variation = (normalized * 2f - 1f) * maxDelta;
            return 1f + variation;
        }
    }

    /// <summary>
    /// Tính lại Today Env từ tất cả building hiện có (dùng cho UI update ngay khi build/demolish).
    /// Không đụng UsedEnergy/GHG tích lũy.
    /// </summary>
    private void RefreshTodayEnvironmentUI()
{
    // Returns quietly when PlayerManager is not yet available, e.g. during early registration.
    if (PlayerManager.Instance == null) return;

    float totalE = 0f;
    float totalG = 0f;
    int absoluteDay = GameTimeManager.Instance != null ? GameTimeManager.Instance.AbsoluteDay : 0;

    allBuildings.RemoveAll(x => x == null);

    foreach (var b in allBuildings)
    {
        float baseEnergy = b.GetDailyEnergyUsage();
        float baseGHG = b.GetDailyGHGEmission();

        float energyVariation = GetDailyVariationMultiplier(absoluteDay, b, 0.08f);
        float ghgVariation = GetDailyVariationMultiplier(absoluteDay, b, 0.06f);

        totalE += baseEnergy * energyVariation;
        totalG += baseGHG * ghgVariation;
    }

    // Đồng bộ Today env (không ảnh hưởng debt/UsedEnergy)
    PlayerManager.Instance.SetTodayEnvironment(totalE, totalG);
}

    private void UpdateRepairIndicators()
    {
        allBuildings.RemoveAll(x => x == null);

        foreach (var building in allBuildings)
        {
            // Resolve indicator from the same GameObject.
            BuildingRepairIndicator indicator = building.GetComponent<BuildingRepairIndicator>();
            // Buildings without a BuildingRepairIndicator component are skipped.
            if (indicator != null)
            {
                indicator.UpdateIndicator();
            }
        }
    }

    #endregion

    #region Upgrades & Unlock

    /// <summary>
    /// Highest level among buildings of the category, or 0 when none exist.
    /// </summary>
    public int GetMaxLevel(BuildingCategory category)
    {
        int maxLvl = 0;

        allBuildings.RemoveAll(x => x == null);

        foreach (var b in allBuildings)
        {
            if (b == null)
            {
                continue;
            }

            if (b.buildingType == category && b.level > maxLvl)
            {
                maxLvl = b.level;
            }
        }

        return maxLvl;
    }

    /// <summary>
    /// Each flag is set only when its category reaches level 2 somewhere; nothing here clears a
    /// flag.
    /// </summary>
    public void EvaluateTutorialUpgradeFlags_Level2()
    {
        bool storageL2 = (GetMaxLevel(BuildingCategory.Storage) >= 2);
        bool officeL2 = (GetMaxLevel(BuildingCategory.Office) >= 2);
        bool fridgeL2 = (GetMaxLevel(BuildingCategory.Fridge) >= 2);

        if (storageL2)
        {
            TutorialFlags.Set("storage_lvl2");
        }

        if (officeL2)
        {
            TutorialFlags.Set("office_lvl2");
        }

        if (fridgeL2)
        {
            TutorialFlags.Set("fridge_lvl2");
        }
    }

    #endregion
}

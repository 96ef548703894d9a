/*
 * Holds the state of one farm building and derives its gameplay numbers from building type and
 * level. Building types are cage, RAS, fridge, packaging unit, storage, office and laboratory.
 * Start clears staff, registers the building with BuildingManager, syncs the level-dependent
 * fridge and packaging capacities and visuals, and creates six RAS tanks when none exist. Upgrade
 * spends money through PlayerManager, raises the level and re-derives the same capacities, so the
 * static capacity helpers and the Sync methods must agree. Daily energy and GHG come from
 * configured per-level values, with a type-and-level fallback. The item, shift and feeding methods
 * decide which equipment and staff the building counts as having.
 */
using System.Collections.Generic;
using UnityEngine;

public class Building : MonoBehaviour
{

    /// <summary>
    /// Fridge capacity grows linearly with level: 720,000 kg at level 1 plus 220,000 kg for each
    /// further level, so level 3 holds 1,160,000 kg.
    /// </summary>
    private const float FridgeCapacityLevel1Kg = 720000f;
    private const float FridgeCapacityPerUpgradeKg = 220000f;
    /// <summary>
    /// Packaging throughput in fish per day doubles with each level; GetPackagingCapacityForLevel
    /// picks one of these three values.
    /// </summary>
    private const int PackagingCapacityLevel1 = 10000;
    private const int PackagingCapacityLevel2 = 20000;
    private const int PackagingCapacityLevel3 = 40000;

    [Header("🏗️ Building Info")]
    public string buildingName = "New Building";
    public BuildingCategory buildingType;
    public int buildingCost; // Purchase cost

    [Header("🐟 Assigned Fish (Cage)")]
    public FishPackSimulator assignedFish; // Cage only

    [Header("🐟 Stored Fish (Storage/Fridge/Packaging)")]
    public List<FishPackSimulator> storedFish = new List<FishPackSimulator>();

    [Header("🐟 Cage Settings")]
    public CageSize cageSize;

    [Header("❄️ Fridge Capacity (kg)")]
    public float maxFridgeCapacityKg = FridgeCapacityLevel1Kg; // 720,000 kg

    [Header("📦 Packaging Capacity")]
    public int fishPerDayCapacity = 5000;

    [Header("👷 Personnel")]
    public PersonnelData assignedPersonnel; // for non-cage buildings

    [Header("🌾 Assigned Feed (Cage/RAS)")]
    public FeedAssignment feedAssignment; // Cage only

    [Header("🖼️ Visuals")]
    public Sprite buildingIcon;

    // ========= ITEMS =========
    [Header("🧺 Items")]
    public List<ItemData> assignedItems = new List<ItemData>();

    [Header("📶 Upgrade Info")]
    public int level = 1;
    public int maxLevel = 3;
    public List<int> upgradeCosts = new List<int> { 1000, 2000 }; // Deprecated fixed upgrade fee list (kept for compatibility)

    [Header("🏗️ Level Visuals")]
    public GameObject level1Object;
    public GameObject level2Object;
    public GameObject level3Object;

    [Header("🌡️ Office Temperature Recording")]
    public float lastRecordedTemperature = -1f;

    public int buildIndex = -1; // Default -1 (not assigned yet)

    [Header("⚡ Energy & 🌍 GHG")]
    public List<EnvironmentStatsPerLevel> environmentStatsPerLevel = new List<EnvironmentStatsPerLevel>();

    [Header("🐟 RAS Sub-Cages")]
    public List<RASSubCage> rasSubCages = new List<RASSubCage>();

    /// <summary>
    /// Shift slots for types where SupportsShifts is true. Each slot holds a worker and start/end
    /// hours; an end above 24 marks a shift that runs past midnight.
    /// </summary>
    public List<PersonnelShiftSlot> personnelShifts = new List<PersonnelShiftSlot>();

    private void Start()
    {
        // Runs before registration, so every instance enters the manager with no single assignee
        // and no shift slots.
        ResetPersonnel();

        BuildingManager.Instance.RegisterBuilding(this);
        // The capacity syncs follow registration, so fridge and packaging numbers match the
        // serialized level rather than Inspector defaults.
        SyncFridgeCapacityWithLevel();
        SyncPackagingCapacityWithLevel();
        UpdateLevelVisuals();

        // Auto generate for each tank
        if (buildingType == BuildingCategory.RAS && rasSubCages.Count == 0)
        {
            // Tanks are only generated into an empty list, so any tanks already set up in the
            // Inspector are kept as they are.
            for (int i = 1; i <=6; i++)
            {
                rasSubCages.Add(new RASSubCage($"Tank {i}"));
            }
        }

        if (buildingType == BuildingCategory.Office)
        {
            assignedPersonnel = null; // No pre-assigned admin
                                      // Personnel will be hired manually
        }

        // ========== Make sure no null/invalid shifts exist ==========
        personnelShifts.RemoveAll(s => s == null || s.worker == null);
    }

    private void ResetPersonnel()
    {
        assignedPersonnel = null;
        personnelShifts.Clear();
    }

    /// <summary>
    /// A cage without live fish and a RAS with no stocked tank report zero; all other types always
    /// report a positive value. Example: a level 2 Medium cage with live fish and no configured
    /// stats gives 7 × 1.2 = 8.4.
    /// </summary>
    public float GetDailyEnergyUsage()
    {
        // Cage must have fish
        if (buildingType == BuildingCategory.Cage)
        {
            if (assignedFish == null || assignedFish.GetAliveFishCount() == 0)
                return 0f; // No fish → no energy use
        }
        
        // RAS must have any sub-cage fish
        if (buildingType == BuildingCategory.RAS)
        {
            bool anyFish = rasSubCages.Exists(c => c.HasFish());
            if (!anyFish) return 0f; // No fish in RAS → no energy use
        }

        float energy, _ghg;
        ResolveDailyEnvironmentStats(out energy, out _ghg);
        return energy;
    }

    /// <summary>
    /// Uses the same gating as GetDailyEnergyUsage. Example: a stocked level 3 RAS without
    /// configured stats gives 7.5 × 1.4 = 10.5.
    /// </summary>
    public float GetDailyGHGEmission()
    {
        if (buildingType == BuildingCategory.Cage)
        {
            if (assignedFish == null || assignedFish.GetAliveFishCount() == 0)
                return 0f;
        }
        if (buildingType == BuildingCategory.RAS)
        {
            bool anyFish = rasSubCages.Exists(c => c.HasFish());
            if (!anyFish) return 0f;
        }

        float _energy, ghg;
        ResolveDailyEnvironmentStats(out _energy, out ghg);
        return ghg;
    }

    /// <summary>
    /// The fallback is always computed so each value can be replaced on its own. Example: a level
    /// entry with energy 12 and GHG 0 yields energy 12 and the fallback GHG.
    /// </summary>
    private void ResolveDailyEnvironmentStats(out float energy, out float ghg)
    {
        float configuredEnergy;
        float configuredGhg;
        bool hasConfig = TryGetConfiguredEnvironmentStats(out configuredEnergy, out configuredGhg);

        float fallbackEnergy;
        float fallbackGhg;
        GetFallbackEnvironmentStats(out fallbackEnergy, out fallbackGhg);

        if (!hasConfig)
        {
            energy = fallbackEnergy;
            ghg = fallbackGhg;
            return;
        }

        // Missing configured value falls back to gameplay estimation.
        energy = configuredEnergy > 0f ? configuredEnergy : fallbackEnergy;
        ghg = configuredGhg > 0f ? configuredGhg : fallbackGhg;
    }

    private bool TryGetConfiguredEnvironmentStats(out float energy, out float ghg)
    {
        energy = 0f;
        ghg = 0f;

        // Level 1 maps to index 0; a level outside the list, or an empty list, reports no
        // configuration.
        int index = level - 1;
        if (index < 0 || index >= environmentStatsPerLevel.Count)
            return false;

        EnvironmentStatsPerLevel configured = environmentStatsPerLevel[index];
        // Negative configured values are clamped to 0, which ResolveDailyEnvironmentStats then
        // treats as missing.
        energy = Mathf.Max(0f, configured.energyUsagePerDay);
        ghg = Mathf.Max(0f, configured.ghgEmissionPerDay);
        // An entry with both values at zero counts as absent, so both values come from the
        // fallback.
        return energy > 0f || ghg > 0f;
    }

    private void GetFallbackEnvironmentStats(out float energy, out float ghg)
    {
        // ====== Base by building type ======
        float baseEnergy;
        float baseGhg;

        switch (buildingType)
        {
            // Cage base values scale with cage size; RAS has a single fixed base regardless of
            // size.
            case BuildingCategory.Cage:
                // Base on cage size
                switch (cageSize)
                {
                    case CageSize.Small:
                        baseEnergy = 4f;
                        baseGhg = 0.9f;
                        break;
                    case CageSize.Medium:
                        baseEnergy = 7f;
                        baseGhg = 1.6f;
                        break;
                    case CageSize.Large:
                        baseEnergy = 11f;
                        baseGhg = 2.8f;
                        break;
                    case CageSize.ExtraLarge:
                        baseEnergy = 16f;
                        baseGhg = 4f;
                        break;
                    // Cage sizes not listed above get a mid-range base.
                    default:
                        baseEnergy = 6f;
                        baseGhg = 1.2f;
                        break;
                }
                break;

            case BuildingCategory.Fridge:
                baseEnergy = 10f;
                baseGhg = 3f;
                break;

            case BuildingCategory.PackagingUnit:
                baseEnergy = 8f;
                baseGhg = 2.5f;
                break;

            case BuildingCategory.Storage:
                baseEnergy = 3f;
                baseGhg = 0.8f;
                break;

            case BuildingCategory.RAS:
                baseEnergy = 25f;
                baseGhg = 7.5f;
                break;

            case BuildingCategory.Office:
                baseEnergy = 2f;
                baseGhg = 0.5f;
                break;

            case BuildingCategory.Laboratory:
                baseEnergy = 6f;
                baseGhg = 2f;
                break;

            // Any category not named above uses the smallest base values.
            default:
                baseEnergy = 2f;
                baseGhg = 0.6f;
                break;
        }

        // ====== Level multiplier (simple linear) ======
        // Level 1 = ×1.0, Level 2 = ×1.2, Level 3 = ×1.4
        int lvl = Mathf.Max(1, level);
        // Levels of 0 or below are treated as 1. Above level 3 the multiplier keeps rising, so
        // level 4 would give ×1.6.
        float levelMultiplier = 1f + 0.2f * (lvl - 1);

        energy = baseEnergy * levelMultiplier;
        ghg = baseGhg * levelMultiplier;
    }

    /// <summary>
    /// True only for an Office whose single assignee has the Admin or AdminSales role; shift slots
    /// and personnel state are not considered.
    /// </summary>
    public bool IsOfficeAndStaffed()
    {
        if (buildingType != BuildingCategory.Office)
            return false;

        if (assignedPersonnel == null)
            return false;

        return (assignedPersonnel.role == PersonnelType.Admin ||
                assignedPersonnel.role == PersonnelType.AdminSales);
    }

    public bool IsOffice()
    {
        return buildingType == BuildingCategory.Office;
    }


    // Check Upgrade ability
    public bool CanUpgrade()
    {
        // The money check uses the cost derived from buildingCost, not the upgradeCosts list.
        if (level >= maxLevel)
            return false;

        int upgradeCost = GetUpgradeCostForNextLevel();
        if (PlayerManager.Instance.currentMoney < upgradeCost)
            return false;

        // Check unlock state
        return BuildingUnlockManager.Instance.IsUnlocked(buildingType, level + 1);
    }

    // Perform Upgrade
    public void Upgrade()
    {
        // Re-checks level, money and unlock state before anything changes, so nothing is charged
        // when the upgrade is not allowed.
        if (!CanUpgrade())
            return;

        int upgradeCost = GetUpgradeCostForNextLevel();

        // The cost is taken at the current level before level is incremented, so it matches the
        // amount CanUpgrade compared against.
        PlayerManager.Instance.SpendMoney(upgradeCost);
        level++;
        // Recomputed from the new level, giving the same value SyncFridgeCapacityWithLevel would
        // produce.
        if (buildingType == BuildingCategory.Fridge)
        {
            maxFridgeCapacityKg = GetFridgeCapacityForLevel(level);
        }

        if (buildingType == BuildingCategory.PackagingUnit)
        {
            fishPerDayCapacity = GetPackagingCapacityForLevel(level);
        }

        UpdateLevelVisuals();

        PromptsManager.Instance.CreateNewPrompt(buildingName + " upgraded to Level " + level + "!");

        // Tutorial flag evaluation runs only when a TutorialManager exists and has autoStartOnPlay
        // set.
        if (TutorialManager.Instance != null && TutorialManager.Instance.autoStartOnPlay)
        {
            BuildingManager.Instance?.EvaluateTutorialUpgradeFlags_Level2();
        }

        GuideManager.Instance?.CheckProgress();
    }

    /// <summary>
    /// Levels below 1 are clamped to 1, so level 0 still returns 720,000 kg; level 2 returns
    /// 940,000 kg.
    /// </summary>
    public static float GetFridgeCapacityForLevel(int buildingLevel)
    {
        int safeLevel = Mathf.Max(1, buildingLevel);
        return FridgeCapacityLevel1Kg + (safeLevel - 1) * FridgeCapacityPerUpgradeKg;
    }

    /// <summary>
    /// Does nothing for non-fridge buildings; Start calls it so a fridge's capacity follows its
    /// level.
    /// </summary>
    public void SyncFridgeCapacityWithLevel()
    {
        if (buildingType != BuildingCategory.Fridge)
            return;

        maxFridgeCapacityKg = GetFridgeCapacityForLevel(level);
    }

    /// <summary>
    /// Level 1 or below gives 10,000, level 2 gives 20,000, and every level of 3 or more gives
    /// 40,000.
    /// </summary>
    public static int GetPackagingCapacityForLevel(int buildingLevel)
    {
        if (buildingLevel <= 1)
            return PackagingCapacityLevel1;
        if (buildingLevel == 2)
            return PackagingCapacityLevel2;
        return PackagingCapacityLevel3;
    }

    /// <summary>
    /// Does nothing for other types; Start calls it so a packaging unit's throughput follows its
    /// level.
    /// </summary>
    public void SyncPackagingCapacityWithLevel()
    {
        if (buildingType != BuildingCategory.PackagingUnit)
            return;

        fishPerDayCapacity = GetPackagingCapacityForLevel(level);
    }

    /// <summary>
    /// The step to level 2 costs half of buildingCost rounded up, and every later step costs the
    /// full price. Example: buildingCost 1,001 costs 501 for 1→2 and 1,001 for 2→3. A negative
    /// buildingCost is treated as 0.
    /// </summary>
    public int GetUpgradeCostForNextLevel()
    {
        int nextLevel = level + 1;
        if (nextLevel <= 1) return 0; // Initial purchase

        int basePrice = Mathf.Max(0, buildingCost);

        // Level 1 → 2 : 50% , Level 2 → 3 : 100%
        if (nextLevel == 2) return Mathf.CeilToInt(basePrice * 0.5f);
        return basePrice; // 100%
    }

    /// <summary>
    /// Each level object is active only at its own level. Unassigned objects are skipped, and at a
    /// level outside 1–3 all three are hidden.
    /// </summary>
    public void UpdateLevelVisuals()
    {
        if (level1Object) level1Object.SetActive(level == 1);
        if (level2Object) level2Object.SetActive(level == 2);
        if (level3Object) level3Object.SetActive(level == 3);
    }

    // Total Fridge load of all fish inside
    public float GetCurrentFridgeLoadKg()
    {
        // Summed afresh on every call from each stored pack's biomass; an empty list gives 0.
        float total = 0f;
        foreach (var fish in storedFish)
            total += fish.GetTotalBiomassKg();
        return total;
    }

    // ✅ Fridge capacity remaining
    public bool HasCapacityFor(FishPackSimulator fish)
    {
        // The comparison is inclusive. Example: 700,000 kg stored plus a 20,000 kg pack exactly
        // fills a level 1 fridge and is accepted. Building type is not checked.
        return (GetCurrentFridgeLoadKg() + fish.GetTotalBiomassKg()) <= maxFridgeCapacityKg;
    }

    // ✅ Packaging Duration Required
    public int CalculateRequiredPackagingDays(FishPackSimulator fish)
    {
        if (fishPerDayCapacity <= 0)
            return 1; // prevent divide by zero, fallback to 1 day

        // Example: 25,000 live fish at 10,000 per day gives 2.5 days; with a reward multiplier of
        // 0.5 that is 1.25, and the ceiling gives 2.
        float processingDays = (float)fish.GetAliveFishCount() / fishPerDayCapacity;
        float multiplier = RewardBonusCalculator.GetProductionTimeMultiplier();
        int days = Mathf.CeilToInt(processingDays * multiplier);
        // Zero live fish or a very small multiplier still yields one day.
        return Mathf.Max(1, days);
    }

    // ✅ Assign (Personnels assigned)
    public bool CanAssignPersonnel()
    {
        // Of the types this class names, Fridge and Storage take no personnel.
        return buildingType == BuildingCategory.Cage ||
               buildingType == BuildingCategory.PackagingUnit ||
               buildingType == BuildingCategory.Office ||
               buildingType == BuildingCategory.RAS ||
               buildingType == BuildingCategory.Laboratory;
    }

    /// <summary>
    /// For shift types any slot counts, even if its worker is not in the Assigned state;
    /// HasRealAssignedPersonnel applies that state check.
    /// </summary>
    public bool HasAssignedPersonnel()
    {
        // For cage/RAS/packaging (shift-based)
        if (SupportsShifts())
        {
            return personnelShifts != null && personnelShifts.Count > 0;
        }

        // For fridge/storage/office/lab (non-shift)
        return assignedPersonnel != null;
    }

    public bool CanAssignFeed()
    {
        return buildingType == BuildingCategory.Cage || buildingType == BuildingCategory.RAS;
    }

    /// <summary>
    /// Reads only the building-level assignment, not RAS tank assignments, and also requires feed
    /// stock above zero.
    /// </summary>
    public bool HasAssignedFeed()
    {
        return feedAssignment != null &&
               feedAssignment.feedReference != null &&
               feedAssignment.feedReference.currentQuantity > 0;
    }

    // ========================================================================================= //

    // 📦 Check if the building can take an item
    public bool CanAssignItem()
    {
        // Only Cage, RAS and Office take items; AssignItem silently ignores every other type.
        return (buildingType == BuildingCategory.Cage 
            || buildingType == BuildingCategory.RAS 
            || buildingType == BuildingCategory.Office);
    }

    // 🔎 Check if there's an item of this kind already
    public bool HasItem(ItemKind kind)
    {
        // Only items in the Assigned state count, so a list entry in another state does not block
        // a new item of the same kind.
        return assignedItems.Exists(i => i.kind == kind && i.state == ItemState.Assigned);
    }

    // 🔎 Get item instance(s) of this kind
    public List<ItemData> GetItemsOfKind(ItemKind kind)
    {
        return assignedItems.FindAll(i => i.kind == kind && i.state == ItemState.Assigned);
    }

    // ✅ Assign item (1 per kind only)
    public void AssignItem(ItemData item)
    {
        if (!CanAssignItem()) return;
        // Allows one assigned item per kind; a second item of a kind already present is ignored
        // without any message.
        if (HasItem(item.kind)) return; // 1 item of that type per building only

        item.state = ItemState.Assigned;
        item.assignedBuilding = this;
        assignedItems.Add(item);

        // An auto-feeder item enables the auto-feeder capability.
        var caps = GetComponent<BuildingCapabilities>();
        if (caps != null)
        {
            if (item.kind == ItemKind.AutoFeeder)
                caps.autoFeedersInstalled = true;
        }
    }

    // 🧹 Unassign (back to storage)
    public void UnassignItem(ItemData item)
    {
        // Items not held by this building are ignored.
        if (!assignedItems.Contains(item)) return;

        assignedItems.Remove(item);
        item.state = ItemState.InStorage;
        item.assignedBuilding = null;

        // After an auto-feeder is removed the flag is recomputed from the remaining items rather
        // than simply cleared.
        if (item.kind == ItemKind.AutoFeeder)
        {
            var caps = GetComponent<BuildingCapabilities>();
            if (caps != null)
                caps.autoFeedersInstalled = HasItem(ItemKind.AutoFeeder);
        }
    }

    // ❓ If it has item -> true
    public bool HasAnyItems()
    {
        // Counts every list entry, whatever its item state.
        return assignedItems.Count > 0;
    }

    // For Prompt Display
    public virtual string GetBuildingInfo()
    {
        return $"{buildingName} ({buildingType})";
    }

    public string GetDetailedInfo()
    {
        // A RAS returns a header line plus one line per tank. Other types return only the level
        // fraction, for example "Level: 2/3".
        if (buildingType == BuildingCategory.RAS)
        {
            string info = $"RAS System (Level {level}/{maxLevel})\n";
            foreach (var cage in rasSubCages)
            {
                info += "- " + cage.GetInfo() + "\n";
            }
            return info;
        }
        return $"Level: {level}/{maxLevel}";
    }

    // ========================================================================================= //

    // Cage, RAS and packaging use shift slots
    public bool SupportsShifts()
    {
        // These three types staff through personnelShifts; all others use the single
        // assignedPersonnel field.
        return buildingType == BuildingCategory.Cage ||
               buildingType == BuildingCategory.RAS ||
               buildingType == BuildingCategory.PackagingUnit;
    }

    /// <summary>
    /// One entry per level in environmentStatsPerLevel; values of zero or below are replaced by the
    /// fallback estimate.
    /// </summary>
    [System.Serializable]
    public class EnvironmentStatsPerLevel
    {
        public float energyUsagePerDay;
        public float ghgEmissionPerDay;
    }

    /// <summary>
    /// Hours use a 0–24 clock, and an endHour above 24 continues past midnight; for example, 22 to
    /// 30 means 22:00 to 06:00.
    /// </summary>
    [System.Serializable]
    public class PersonnelShiftSlot
    {
        public PersonnelData worker;
        public int startHour;
        public int endHour;

        // Check if the staff time slots overlap
        public bool Overlaps(int otherStart, int otherEnd)
        {
            // 简单重叠判定
            bool OverlapSimple(int x1, int x2, int y1, int y2)
            {
                // Treats intervals as half-open, so [8,16) and [16,20) touch but do not overlap.
                return (x2 > y1) && (x1 < y2);
            }

            int slotStart = this.startHour;
            int slotEnd = this.endHour;   // 可能 > 24

            // An end of exactly 24 does not count as wrapping, so a 0–24 slot stays one interval.
            bool slotWraps = (slotEnd > 24);
            bool otherWraps = (otherEnd > 24);

            // 取 0–23 小时版本
            int slotEndMod = slotEnd % 24;
            int otherEndMod = otherEnd % 24;

            // 1) 都不跨 24 小时：直接简单区间
            if (!slotWraps && !otherWraps)
            {
                // Example: slot 8–16 overlaps a range of 12–20 but not 16–20.
                return OverlapSimple(slotStart, slotEnd, otherStart, otherEnd);
            }

            // 2) this 跨天：拆成 [slotStart,24) + [0,slotEndMod)
            if (slotWraps)
            {
                // 第一段： [slotStart, 24)
                if (OverlapSimple(slotStart, 24, otherStart, otherEnd)) return true;
                // 第二段： [0, slotEndMod)
                if (OverlapSimple(0, slotEndMod, otherStart, otherEnd)) return true;
                // Example: slot 22–30 is split into [22,24) and [0,6); against 8–16 both parts
                // miss, so the result is false.
                return false;
            }

            // 3) other 跨天：对称处理
            if (otherWraps)
            {
                // 第一段： [otherStart, 24)
                if (OverlapSimple(otherStart, 24, slotStart, slotEnd)) return true;
                // 第二段： [0, otherEndMod)
                if (OverlapSimple(0, otherEndMod, slotStart, slotEnd)) return true;
                // Example: slot 8–16 against other 20–28 checks [20,24) and [0,4), finds no
                // overlap and returns false.
                return false;
            }

            return false;
        }
    }

    // ✅ Check whether another worker's shift overlaps the given hours
    public bool HasOverlappingShift(int start, int end, PersonnelData ignoreWorker = null)
    {
        // Slots belonging to ignoreWorker are skipped, so a worker being reassigned does not clash
        // with their own current slot.
        foreach (var slot in personnelShifts)
        {
            if (slot.worker == ignoreWorker) continue;
            if (slot.Overlaps(start, end)) return true;
        }
        return false;
    }

    // ✅ Check whether it can be assigned
    public bool CanAssignShift(PersonnelData worker, int startHour, int duration)
    {
        // Non-shift buildings accept a worker only while the single slot is empty; the hours are
        // ignored.
        if (!SupportsShifts())
            return assignedPersonnel == null;

        // The end may exceed 24; for example, start 20 with duration 8 gives 28, which Overlaps
        // treats as running past midnight.
        int endHour = startHour + duration;
        if (HasOverlappingShift(startHour, endHour, worker)) return false;
        return true;
    }

    // ✅ Perform assignment
    public void AssignShift(PersonnelData worker)
    {
        // Hours come from the worker record; this method does not test overlap, which is what
        // CanAssignShift is for.
        int start = worker.shiftStartHour;
        int end = worker.ShiftEndHour;

        if (SupportsShifts())
        {
            // Remove existing shift from same worker
            personnelShifts.RemoveAll(s => s.worker == worker);

            // Because the worker's earlier slots were removed first, each worker holds at most one
            // slot on this building.
            personnelShifts.Add(new PersonnelShiftSlot
            {
                worker = worker,
                startHour = start,
                endHour = end
            });
        }
        else
        {
            // On non-shift buildings the new worker replaces any previous single assignee.
            assignedPersonnel = worker;
        }
    }

    // ✅ Check if any personnel is actually assigned
    public bool HasRealAssignedPersonnel()
    {
        // Unlike HasAssignedPersonnel, a person counts only in the Assigned state. Both the single
        // field and every slot are checked.
        if (SupportsShifts())
        {
            if (assignedPersonnel != null && assignedPersonnel.state == PersonnelState.Assigned)
                return true;

            if (personnelShifts != null)
            {
                for (int i = 0; i < personnelShifts.Count; i++)
                {
                    var slot = personnelShifts[i];
                    if (slot.worker != null && slot.worker.state == PersonnelState.Assigned)
                        return true;
                }
            }
            return false;
        }

        // Non-shift buildings also scan slots before checking the single assignee.
        if (personnelShifts != null)
        {
            for (int i = 0; i < personnelShifts.Count; i++)
            {
                var slot = personnelShifts[i];
                if (slot.worker != null && slot.worker.state == PersonnelState.Assigned)
                    return true;
            }
        }

        return assignedPersonnel != null && assignedPersonnel.state == PersonnelState.Assigned;
    }

    // Total hours per day covered by this building's effective personnel coverage.
    public int GetCoveredShiftHoursPerDay()
    {
        // Non-packaging buildings always run full day once staffed.
        if (buildingType != BuildingCategory.PackagingUnit)
        {
            // For these types only staffing matters: one Assigned worker, in a slot or as the
            // single assignee, gives 24 hours.
            return HasRealAssignedPersonnel() ? 24 : 0;
        }

        if (personnelShifts == null || personnelShifts.Count == 0)
            return 0;

        // Holds one flag per hour of the day, so hours covered by overlapping shifts are counted
        // only once.
        bool[] covered = new bool[24];
        bool anyAssigned = false;

        foreach (var slot in personnelShifts)
        {
            if (slot == null || slot.worker == null || slot.worker.state != PersonnelState.Assigned)
                continue;

            anyAssigned = true;

            // A slot whose end is not after its start adds no hours.
            int duration = Mathf.Max(0, slot.endHour - slot.startHour);
            if (duration <= 0)
                continue;

            // A shift of a full day or longer covers every hour.
            if (duration >= 24)
            {
                for (int i = 0; i < 24; i++)
                    covered[i] = true;
                continue;
            }

            // Normalises the start into 0–23, so -2 becomes 22. The loop then wraps past midnight:
            // start 22 with duration 4 marks hours 22, 23, 0 and 1.
            int start = ((slot.startHour % 24) + 24) % 24;
            for (int i = 0; i < duration; i++)
            {
                int hour = (start + i) % 24;
                covered[hour] = true;
            }
        }

        if (!anyAssigned)
            return 0;

        // Example: shifts 0–8 and 6–14 together cover 14 distinct hours.
        int coveredHours = 0;
        for (int i = 0; i < 24; i++)
        {
            if (covered[i]) coveredHours++;
        }

        return coveredHours;
    }

    /// <summary>
    /// Drops null slots and slots without a worker. Clears the single assignee if that person is no
    /// longer Assigned; slots whose worker changed state are kept.
    /// </summary>
    public void RemoveInvalidPersonnel()
    {
        personnelShifts.RemoveAll(s => s == null || s.worker == null);

        if (assignedPersonnel != null && assignedPersonnel.state != PersonnelState.Assigned)
        {
            assignedPersonnel = null;
        }
    }

    // ✅ Check if RAS building has all RAS items
    public bool HasAllRASItems()
    {
        // Non-RAS buildings always pass. A RAS needs all five item kinds (drum filter, bead
        // filter, MBBR, ozone and oxygen system) in the Assigned state.
        if (buildingType != BuildingCategory.RAS) return true; // Not RAS, default pass
        bool filterDrum = HasItem(ItemKind.RAS_DrumFilter);
        bool filterBead = HasItem(ItemKind.RAS_BeadFilter);
        bool cleaner = HasItem(ItemKind.RAS_MBBR);
        bool ozone = HasItem(ItemKind.RAS_Ozone);
        bool oxygen = HasItem(ItemKind.RAS_OxygenSystem);
        return filterDrum && filterBead && cleaner && ozone && oxygen;
    }

    // ========================================================================================= //

    public float GetCageCapacityKg()
    {
        // RAS will use big size direct return
        if (buildingType == BuildingCategory.RAS) return 40000; // RAS upper limit 40,000 kg

        // Traditional cage settings
        switch (cageSize)
        {
            // Cage capacities in kg. The same sizes map to 90–4,000 m³ in GetCageVolumeM3.
            case CageSize.Small: return 2000;
            case CageSize.Medium: return 8000;
            case CageSize.Large: return 20000;
            case CageSize.ExtraLarge: return 60000;
            // Sizes not listed get 500 kg.
            default: return 500;
        }
    }

    /// <summary>
    /// Example: 4,000 kg in a Medium cage gives 0.5, and overstocking gives a ratio above 1. For a
    /// RAS this still reads only assignedFish, not tank fish.
    /// </summary>
    public float GetCageLoadRatio()
    {
        if (assignedFish == null)
            return 0f;

        return assignedFish.GetTotalBiomassKg() / GetCageCapacityKg();
    }

    public bool CanFeedFish()
    {
        // With no fish given, the building-level feedAssignment is used.
        return CanFeedFish(null);
    }

    public RASSubCage FindSubCageForFish(FishPackSimulator fish)
    {
        if (buildingType != BuildingCategory.RAS || fish == null || rasSubCages == null)
            return null;

        // Returns the first tank holding this exact pack, or null when the building is not a RAS
        // or no tank holds it.
        return rasSubCages.Find(sub => sub != null && sub.assignedFish == fish);
    }

    public FeedAssignment GetFeedAssignmentForFish(FishPackSimulator fish)
    {
        // A RAS with a fish given uses that tank's assignment. A RAS without a fish, and every
        // other type, uses the building-level one.
        if (buildingType == BuildingCategory.RAS && fish != null)
        {
            RASSubCage target = FindSubCageForFish(fish);
            return target != null ? target.feedAssignment : null;
        }

        return feedAssignment;
    }

    public bool CanFeedFish(FishPackSimulator fish)
    {
        FeedAssignment target = GetFeedAssignmentForFish(fish);
        // Requires a selected feed and a daily amount above zero; unlike HasAssignedFeed, feed
        // stock is not checked here.
        if (target == null || target.feedReference == null || target.dailyFeedAmount <= 0)
            return false;

        var caps = GetComponent<BuildingCapabilities>();
        // A RAS counts as auto-fed without any item, while a cage needs the autoFeedersInstalled
        // flag that AssignItem sets.
        bool autoFeedEnabled = (buildingType == BuildingCategory.RAS) || (caps != null && caps.autoFeedersInstalled);

        if (autoFeedEnabled)
        {
            // With no PowerManager, auto-feeding is allowed; otherwise the power check alone
            // decides and staffing is not consulted.
            return PowerManager.Instance == null || PowerManager.Instance.AreAutoFeedersEnabled(this);
        }

        // If auto-feeder is not installed, manual feeding requires staff for this cage.
        return HasRealAssignedPersonnel();
    }

    /// <summary>
    /// Sizes not listed give 0 m³, and RAS buildings have no size-independent volume here.
    /// </summary>
    public int GetCageVolumeM3()
    {
        switch (cageSize)
        {
            case CageSize.Small: return 90;
            case CageSize.Medium: return 430;
            case CageSize.Large: return 1150;
            case CageSize.ExtraLarge: return 4000;
            default: return 0;
        }
    }

}

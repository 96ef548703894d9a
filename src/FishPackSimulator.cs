/*
 * Simulates one batch of fish as pack-level averages (count, weight, hunger, stress, health) that
 * advance one day per SimulateDay call, dispatching on fishState to cage growth, storage or fridge
 * spoilage, or packaging progress. Start registers the pack with GameTimeManager and
 * FishPackManager; OnDestroy unregisters it from GameTimeManager only. A cage day reads the
 * building's feed assignment, deducts feed, then updates hunger, stress, growth, deaths, stress
 * recovery and health in that order, each step reading values the earlier ones just changed.
 * Packaging advances only for the first unfinished packaging pack in its building's storedFish
 * list. Spoilage compares storage days plus fridge days against shelf lives scaled by
 * spoilageTimeMultiplier.
 */
using UnityEngine;

public class FishPackSimulator : MonoBehaviour, ISimulatable
{
    public DiseaseTracker diseaseTracker;

    // --------------------------------------
    // 🐠 BASIC INFO
    // --------------------------------------

    [Header("🐠 Basic Info")]
    public string fishName;
    public Sprite logoSprite;
    [TextArea(2, 5)] public string description;
    /// <summary>
    /// When true, Start keeps the count and averages already assigned (SplitPack sets this) instead
    /// of resetting them to the initial values.
    /// </summary>
    [HideInInspector] public bool initializedManually = false;

    // --------------------------------------
    // ⚙️ INITIAL SETUP
    // --------------------------------------

    [Header("⚙️ Initial Setup")]
    public int initialFishCount = 50_000;
    /// <summary>
    /// With the defaults, 50,000 fish × 0.005 kg gives a starting biomass of 250 kg.
    /// </summary>
    public float initialWeight = 0.005f; // kg
    /// <summary>
    /// Overwritten by CalculatePackagingDays whenever a product is selected.
    /// </summary>
    public int requiredPackagingDays = 1;

    // --------------------------------------
    // 🔢 FISH COUNT & STATS (Dynamic)
    // --------------------------------------

    [Header("🔢 Fish Count & Stats (Pack-Level)")]
    [SerializeField] private int aliveFish;
    /// <summary>
    /// Hunger, stress and health are kept in 0..1 by the clamps in SimulateCageDay and
    /// AddStressPercent.
    /// </summary>
    [SerializeField] private float averageWeight;
    [SerializeField] private float averageHunger;
    [SerializeField] private float averageStress;
    [SerializeField] private float averageHealth;

    // --------------------------------------
    // 🏠 PLACEMENT
    // --------------------------------------


    [Header("🏠 Current Building")]
    public Building currentBuilding;

    // --------------------------------------
    // 📦 PACKAGING
    // --------------------------------------

    [Header("📦 Packaging")]
    public PackagingProductType selectedProduct;
    /// <summary>
    /// Set by SelectProduct from the chosen product type; Whole_NoPackaging and unknown types get
    /// 0.
    /// </summary>
    public float packagingHoursPerFish;
    /// <summary>
    /// Whole packaging days completed; SimulatePackagingDay never raises it past
    /// requiredPackagingDays.
    /// </summary>
    public int packagingDaysProgress;

    /// <summary>
    /// Hours left over below a full 24-hour day carry over here, and GetPackagingProgressInDays
    /// adds them as a fractional day.
    /// </summary>
    [SerializeField]
    private float packagingWorkedHours; // Per-pack fractional production progress (hours)

    // --------------------------------------
    // 🍽️ FEEDING
    // --------------------------------------

    [Header("🍽️ Feeding")]
    public float foodRequirementPerKg = 0.015f; // 1.5% of biomass
    /// <summary>
    /// Used as starvationStressRate × 6 with a floor of 0.02, so the default gives 0.042 stress per
    /// day at full starvation.
    /// </summary>
    public float starvationStressRate = 0.007f;
    public float hungerIncreaseRate = 0.04f;    // How quickly fish get hungry if fed 0

    /// <summary>
    /// Feed actually deducted on the current cage day; reset to 0 at the start of each cage day, so
    /// a day without feeding gives zero food satisfaction.
    /// </summary>
    private float scheduledFoodAmount;

    // --------------------------------------
    // 🌡️ STRESS
    // --------------------------------------

    [Header("🌡️ Stress")]
    public float optimalTemperatureMin = 18f; // °C
    public float optimalTemperatureMax = 25f; // °C
    /// <summary>
    /// Stress added per degree outside the optimal range: 30 °C against a 25 °C maximum adds 5 ×
    /// 0.01 = 0.05.
    /// </summary>
    public float temperatureStressRate = 0.01f;
    /// <summary>
    /// Base crowding stress per day, scaled up to five times as biomass approaches double the
    /// capacity.
    /// </summary>
    public float overcrowdingStressRate = 0.003f;

    /// <summary>
    /// stressRecoveryRate scales the 0.01 base daily recovery and is floored at 0.1, so the base
    /// never drops below 0.001.
    /// </summary>
    [Header("🧘 Stress Recovery")]
    public float stressRecoveryRate = 1f;

    public float currentFoodAvailable;

    // --------------------------------------
    // ☠️ MORTALITY
    // --------------------------------------

    [Header("☠️ Mortality")]
    public int maturityDays = 180;
    public int maxLifespanDays = 800;
    /// <summary>
    /// Used as the natural death rate for packs not in RAS.
    /// </summary>
    public float baseDeathRate = 0.00001f; // Extremely low background death
    /// <summary>
    /// Multiplied by a stress and starvation factor before being applied as a fraction of alive
    /// fish.
    /// </summary>
    public float cannibalismChance = 0.0002f; // 0.02% chance for 1 fish/day to cannibalise

    // --------------------------------------
    // 🏗️ CAGE
    // --------------------------------------

    [Header("🏗️ Cage")]
    public float cageCapacityKg = 75000f;

    // --------------------------------------
    // 🎯 HARVEST THRESHOLD
    // --------------------------------------

    [Header("🎯 Harvest Threshold")]
    public float harvestThresholdKg = 4f;

    // --------------------------------------
    // 🥶 SPOILAGE
    // --------------------------------------

    [Header("🥶 Spoilage")]
    public int shelfLifeDaysPrePackaging = 10;
    /// <summary>
    /// With the default multiplier of 2 this gives 40 days once packaged.
    /// </summary>
    public int shelfLifeDaysPostPackaging = 20;

    /// <summary>
    /// Non-positive values fall back to 2.0 in the shelf-life getters.
    /// </summary>
    [SerializeField]
    private float spoilageTimeMultiplier = 2.0f; // scales spoilage duration

    /// <summary>
    /// Added to daysInStorage for fridge spoilage; cleared by ResetFridgeTimer and
    /// ResetPostHarvestSpoilage.
    /// </summary>
    private int daysSinceFridgeEntry;
    /// <summary>
    /// Counts days in the InStorage and Harvested states; fridge days do not increase it.
    /// </summary>
    public int daysInStorage;
    /// <summary>
    /// Once set, it stays true until ResetFridgeTimer, ResetPostHarvestSpoilage or
    /// ResetAfterHarvest clears it.
    /// </summary>
    private bool isSpoiled;

    // --------------------------------------
    // 📈 GROWTH
    // --------------------------------------

    [Header("📈 Growth")]
    public float dailyGrowthRate = 0.0075f;

    // --------------------------------------
    // 📊 TRACKING
    // --------------------------------------

    [Header("📊 Tracking")]
    public FishState fishState;
    /// <summary>
    /// Set through MarkInRAS; zeroes the natural death rate and, with an RAS building, makes any
    /// temperature count as optimal.
    /// </summary>
    public bool inRAS;

    /// <summary>
    /// Incremented once per simulated cage day.
    /// </summary>
    private int daysInCage;

    // --------------------------------------
    // 📉 DAILY DEATH BREAKDOWN (for UI tooltip)
    // --------------------------------------


    [Header("📉 Daily Death Breakdown")]
    public int lastNaturalDeaths;
    public int lastStressDeaths;
    public int lastCannibalDeaths;
    public int lastAgeDeaths;

    /// <summary>
    /// Holds starvation deaths plus the hunger share of stress deaths, so it can exceed
    /// lastStressDeaths.
    /// </summary>
    public int lastStressHunger;
    public int lastStressTemp;
    public int lastStressCrowding;
    public int lastStressOther;

    /// <summary>
    /// Reset at the start of each cage day and increased by every ApplyDiseaseMortality call after
    /// that.
    /// </summary>
    public int lastDiseaseDeaths;

    [HideInInspector]
    public float basePricePerFish;

    // ------------------------------------------------------
    // INITIALIZATION
    // ------------------------------------------------------
    private void Start()
    {
        // Manually initialised packs (from SplitPack) keep their copied state here.
        if (!initializedManually)
        {
            aliveFish = initialFishCount;
            averageWeight = initialWeight;
            // Fresh packs start slightly hungry and stressed, between 0.01 and 0.05.
            averageHunger = UnityEngine.Random.Range(0.01f, 0.05f);
            averageStress = UnityEngine.Random.Range(0.01f, 0.05f);
            averageHealth = 1f;
        }

        // Tutorial runs use a 0.1 kg harvest threshold instead of the configured one.
        if (GameSession.Instance != null && GameSession.Instance.isTutorialRun)
        {
            harvestThresholdKg = 0.1f;
            Debug.Log($"Tutorial harvest threshold applied to {fishName}");
        }

        // Both managers are used without a null check, so they must exist before this pack's Start
        // runs.
        GameTimeManager.Instance.RegisterSimulatable(this);
        FishPackManager.Instance.RegisterFishPack(this);

        // Falls back to a DiseaseTracker on the same GameObject; if there is none, disease steps
        // are skipped.
        if (diseaseTracker == null)
        {
            diseaseTracker = GetComponent<DiseaseTracker>();
        }
    }
    /// <summary>
    /// Sets hours per fish, derives the day count from the current alive count, clears all progress
    /// and moves the pack into packaging.
    /// </summary>
    public void SelectProduct(PackagingProductType type)
    {
        selectedProduct = type;

        // Set hours per fish if needed
        packagingHoursPerFish = type switch
        {
            PackagingProductType.Whole => 0.01f,
            PackagingProductType.Fillets => 0.03f,
            PackagingProductType.Canned => 0.01f,
            _ => 0f
        };

        // Must follow the packagingHoursPerFish assignment, since the day count is derived from
        // it.
        CalculatePackagingDays();

        packagingDaysProgress = 0;
        packagingWorkedHours = 0f; // Reset fractional progress

        fishState = FishState.InPackaging;
    }
    /// <summary>
    /// Example: 50,000 fish × 0.03 h (fillets) × multiplier 1.0 = 1,500 h, / 24 = 62.5, rounded up
    /// to 63 days; zero fish or zero hours still needs 1 day.
    /// </summary>
    public void CalculatePackagingDays()
    {
        // Get current player upgrade level effect
        float timeMultiplier = RewardBonusCalculator.GetProductionTimeMultiplier();

        // Calculate total hours needed for the batch
        float totalHours = aliveFish * packagingHoursPerFish * timeMultiplier;

        // Convert total hours to days (round up)
        requiredPackagingDays = Mathf.Max(1, Mathf.CeilToInt(totalHours / 24f));
    }


    // ------------------------------------------------------
    // DAILY SIMULATION LOGIC
    // ------------------------------------------------------
    public void SimulateDay()
    {
        // States without a case here, such as InMarket, change nothing, but the UI update below
        // still runs.
        switch (fishState)
        {
            // Loose storage spoils against the pre-packaging shelf life, e.g. 10 days × 2 = 20
            // storage days.
            case FishState.InStorage:
                daysInStorage++;
                if (daysInStorage >= GetEffectivePrePackagingShelfLifeDays())
                {
                    isSpoiled = true;
                }
                break;

            case FishState.InCage:
                SimulateCageDay();
                break;

            case FishState.Harvested:
                daysInStorage++;
                if (daysInStorage >= GetEffectivePrePackagingShelfLifeDays())
                {
                    isSpoiled = true;
                }
                break;

            // Both fridge states share one routine that picks the shelf life by state.
            case FishState.InFridge_PrePackaging:
            case FishState.InFridge_PostPackaging:
                SimulateFridgeDay();
                break;

            case FishState.InPackaging:
                SimulatePackagingDay();
                break;
        }

        // Runs after every pack's daily step; PlayerManager.Instance is used without a null check.
        PlayerManager.Instance.UpdateUI(); // Push updates to UI
    }


    // ------------------------------------------------------
    // FRIDGE SIMULATION
    // ------------------------------------------------------
    private void SimulateFridgeDay()
    {
        // daysInStorage is frozen while chilled, so spoilage totals earlier storage days plus
        // fridge days: 5 + 15 = 20 reaches a 20-day pre-packaging life.
        daysSinceFridgeEntry++;

        int shelfLife = (fishState == FishState.InFridge_PostPackaging) ?
                        GetEffectivePostPackagingShelfLifeDays() :
                        GetEffectivePrePackagingShelfLifeDays();

        if ((daysInStorage + daysSinceFridgeEntry) >= shelfLife)
        {
            isSpoiled = true;
        }
    }

    // ------------------------------------------------------
    // PACKAGING SIMULATION
    // ------------------------------------------------------
    private void SimulatePackagingDay()
    {
        // Packs with no packaging never gain progress; GetPackagingProgressInDays reports 0 for
        // them.
        if (selectedProduct == PackagingProductType.Whole_NoPackaging)
        {
            // No packaging needed. Package is instantly complete.
            return;
        }

        // Only the pack at the head of the building's packaging queue advances; the others wait
        // unchanged.
        if (!IsActivePackagingQueueItem())
        {
            return;
        }

        // Inside a packaging unit, progress follows staffed shift hours: 8 covered hours a day
        // completes one packaging day every three calls.
        if (currentBuilding != null && currentBuilding.buildingType == BuildingCategory.PackagingUnit)
        {
            int hoursPerDay = currentBuilding.GetCoveredShiftHoursPerDay();
            if (hoursPerDay <= 0)
            {
                return;
            }

            packagingWorkedHours += hoursPerDay;
            // The loop can award several days when hours reach 48 or more, and stops at the
            // required count while keeping the leftover hours.
            while (packagingWorkedHours >= 24f && packagingDaysProgress < requiredPackagingDays)
            {
                packagingDaysProgress++;
                packagingWorkedHours -= 24f;
            }

            return;
        }

        // Outside a packaging unit, progress moves one whole day per call.
        if (packagingDaysProgress < requiredPackagingDays)
        {
            packagingDaysProgress++;
        }
    }

    /// <summary>
    /// Returns true when this pack is the first pack in storedFish order that is packaging, needs
    /// packaging and is unfinished. Also returns true when there is no packaging unit, the list is
    /// empty, or no such pack is found, including when this pack is absent from the list.
    /// </summary>
    private bool IsActivePackagingQueueItem()
    {
        if (currentBuilding == null || currentBuilding.buildingType != BuildingCategory.PackagingUnit)
        {
            return true;
        }

        if (currentBuilding.storedFish == null || currentBuilding.storedFish.Count == 0)
        {
            return true;
        }

        for (int i = 0; i < currentBuilding.storedFish.Count; i++)
        {
            var pack = currentBuilding.storedFish[i];
            if (pack == null)
            {
                continue;
            }

            if (pack.fishState != FishState.InPackaging || pack.selectedProduct == PackagingProductType.Whole_NoPackaging)
            {
                continue;
            }

            if (pack.packagingDaysProgress >= pack.requiredPackagingDays)
            {
                continue;
            }

            return ReferenceEquals(pack, this);
        }

        return true;
    }

    // ------------------------------------------------------
    // CAGE SIMULATION
    // ------------------------------------------------------
    private void SimulateCageDay()
    {
        // Step order matters: hunger feeds starvation severity, which drives stress, growth and
        // deaths, and recovery runs only after deaths are computed from the raised stress.
        daysInCage++;

        float temperature = GameTimeManager.Instance.CurrentTemperature;
        float totalBiomassKg = GetTotalBiomassKg();

        // Cleared first so that any path that skips feeding leaves food satisfaction at zero.
        scheduledFoodAmount = 0f;

        // Null when there is no building or the building has no assignment for this pack;
        // feedingReady is then false.
        var assignment = currentBuilding != null ? currentBuilding.GetFeedAssignmentForFish(this) : null;
        BuildingCapabilities capabilities = null;
        bool hasAutoFeeder = false;
        // Defaults to enabled and is only overridden when a building exists.
        bool autoFeedersEnabled = true;
        bool hasActualStaff = false;

        if (currentBuilding != null)
        {
            capabilities = currentBuilding.GetComponent<BuildingCapabilities>();
            // RAS cages imply automated feeding, so they get the auto-feed pipeline regardless.
            hasAutoFeeder = currentBuilding.buildingType == BuildingCategory.RAS ||
                            (capabilities != null && capabilities.autoFeedersInstalled);
            // A missing PowerManager is treated as auto feeders being powered.
            autoFeedersEnabled = PowerManager.Instance == null ||
                                 PowerManager.Instance.AreAutoFeedersEnabled(currentBuilding);
            hasActualStaff = currentBuilding.HasRealAssignedPersonnel();
        }

        // Stay feed-agnostic: use whatever was assigned to the active water tank.
        bool feedingReady = currentBuilding != null &&
                            assignment != null && assignment.feedReference != null &&
                            (
                                (hasAutoFeeder ? autoFeedersEnabled && assignment.dailyFeedAmount > 0 : hasActualStaff && assignment.dailyFeedAmount > 0) ||
                                (hasAutoFeeder && autoFeedersEnabled)
                            );

        // With powered auto feeders, feeding goes ahead even if dailyFeedAmount is 0; manual
        // feeding needs real assigned staff and a positive daily amount.
        if (feedingReady)
        {
            int scheduledAmount = Mathf.Max(0, assignment.dailyFeedAmount);
            if (hasAutoFeeder)
            {
                // The auto target can only raise the amount, and it is written back to the
                // assignment, so it persists: 1,000 kg × 0.015 × 1.15 = 17.25, rounded up to 18.
                int autoFeedTarget = Mathf.CeilToInt(GetOptimalDailyFeedKg());
                scheduledAmount = Mathf.Max(scheduledAmount, autoFeedTarget);
                assignment.dailyFeedAmount = scheduledAmount;
            }

            // Feed is taken only up to current stock, and the amount actually taken is what counts
            // as eaten.
            int availableFeed = Mathf.Max(0, assignment.feedReference.currentQuantity);
            int amountToDeduct = Mathf.Min(scheduledAmount, availableFeed);

            scheduledFoodAmount = amountToDeduct;
            if (amountToDeduct > 0)
            {
                FeedManager.Instance?.DeductFeed(assignment.feedReference, amountToDeduct);
                float feedGhgPerKg = Mathf.Max(0f, assignment.feedReference.ghgImpactPerKg);
                // Feed emissions scale with the quantity deducted; negative per-kg values count as
                // zero.
                PlayerManager.Instance?.AddFeedGHG(amountToDeduct * feedGhgPerKg);
            }
        }

        // The divisor is floored at 1 kg: 250 kg × 0.015 = 3.75 kg needed, so 3 kg eaten gives 0.8
        // satisfaction.
        float requiredFood = totalBiomassKg * foodRequirementPerKg;
        float foodSatisfaction = Mathf.Clamp01(scheduledFoodAmount / Mathf.Max(1f, requiredFood));
        // The death breakdown is rebuilt from scratch each cage day.
        lastNaturalDeaths = 0;
        lastStressDeaths = 0;
        lastCannibalDeaths = 0;
        lastAgeDeaths = 0;

        lastStressHunger = 0;
        lastStressTemp = 0;
        lastStressCrowding = 0;
        lastStressOther = 0;

        lastDiseaseDeaths = 0;

        // At least 95 % fed lowers hunger by 0.18 and at least 75 % by 0.08; below that hunger
        // rises, e.g. no feed adds 0.04 × 3 = 0.12 per day.
        if (foodSatisfaction >= 0.95f)
        {
            averageHunger -= 0.18f;
        }
        else if (foodSatisfaction >= 0.75f)
        {
            averageHunger -= 0.08f;
        }
        else
        {
            float feedDeficit = 1f - foodSatisfaction;
            averageHunger += hungerIncreaseRate * Mathf.Lerp(1.2f, 3f, feedDeficit);
        }

        averageHunger = Mathf.Clamp01(averageHunger);

        // Zero until hunger exceeds 0.4, reaching 1 at full hunger; hunger 0.7 gives severity 0.5.
        float starvationSeverity = Mathf.InverseLerp(0.4f, 1f, averageHunger);

        // --------------------------------------------------
        // Hunger stress
        // --------------------------------------------------
        float stressHunger = 0f;
        if (starvationSeverity > 0f)
        {
            // Severity 0.5 with the default rate adds 0.5 × 0.042 = 0.021 stress.
            stressHunger = starvationSeverity * Mathf.Max(0.02f, starvationStressRate * 6f);
            averageStress += stressHunger;
        }

        // --------------------------------------------------
        // Temperature stress
        // --------------------------------------------------
        bool isInApprovedRasMode = inRAS && currentBuilding != null && currentBuilding.buildingType == BuildingCategory.RAS;
        // && binds tighter than ||, so approved RAS mode counts as optimal whatever the
        // temperature.
        bool isInOptimalTemp = isInApprovedRasMode || temperature >= optimalTemperatureMin && temperature <= optimalTemperatureMax;

        float stressTemp = 0f;
        if (!isInOptimalTemp)
        {
            // The distance to the nearest bound of the optimal range: 12 °C against an 18 °C
            // minimum gives 6.
            float tempDiff = Mathf.Abs(temperature - Mathf.Clamp(temperature, optimalTemperatureMin, optimalTemperatureMax));
            stressTemp = temperatureStressRate * tempDiff;
            averageStress += stressTemp;
        }

        // --------------------------------------------------
        // Crowding stress
        // --------------------------------------------------
        float effectiveCageCapacity = GetEffectiveCageCapacity();
        float overcrowdRatio = 0f;
        float stressCrowding = 0f;
        if (totalBiomassKg > effectiveCageCapacity)
        {
            // Capacity 75,000 kg with 90,000 kg gives ratio 0.2 and stress 0.003 × 1.8 = 0.0054;
            // the ratio caps at 1 at double capacity.
            overcrowdRatio = Mathf.Clamp01((totalBiomassKg - effectiveCageCapacity) / effectiveCageCapacity);
            stressCrowding = overcrowdingStressRate * (1f + overcrowdRatio * 4f);
            averageStress += stressCrowding;
        }

        // Clamped before growth and mortality read the stress value.
        averageStress = Mathf.Clamp01(averageStress);

        // --------------------------------------------------
        // Growth calculation
        // --------------------------------------------------
        float hungerGrowthPenalty = Mathf.Lerp(1f, 0.05f, starvationSeverity);
        // Full starvation cuts growth to 5 % and full stress to 40 %; stress 0.5 alone gives a
        // multiplier of 0.7.
        float stressGrowthPenalty = Mathf.Lerp(1f, 0.4f, averageStress);
        float feedGrowthMultiplier = ResolveFeedGrowthMultiplier(assignment);
        float productionSpeedMultiplier = RewardBonusCalculator.GetProductionSpeedMultiplier();

        // Growth is added in kg per fish: at best conditions with neutral multipliers, 0.0075 kg a
        // day.
        averageWeight += dailyGrowthRate * hungerGrowthPenalty * stressGrowthPenalty * productionSpeedMultiplier * feedGrowthMultiplier;
        averageWeight = Mathf.Max(0f, averageWeight);

        // --------------------------------------------------
        // MORTALITY CALCULATION
        // --------------------------------------------------
        int starvationDeaths = 0;
        int stressDeaths = 0;
        int naturalDeaths = 0;
        int cannibalDeaths = 0;

        // Rises from 0.05 % to 3 % of fish per day as severity goes from just above 0 to 1.
        float starvationDeathRate = starvationSeverity > 0f ? Mathf.Lerp(0.0005f, 0.03f, Mathf.Pow(starvationSeverity, 1.2f)) : 0f;
        // A combined score below 0.2 causes no stress deaths; above it, at most 0.25 % of fish die
        // per day from stress.
        float stressDeathRate = Mathf.Clamp01(averageStress * 0.6f + overcrowdRatio * 0.2f + stressTemp * 8f * 0.2f);
        float finalStressDeathRate = stressDeathRate < 0.2f ? 0f : stressDeathRate * 0.0025f;

        // Packs flagged inRAS have no natural deaths.
        float ageBasedDeathRate = Mathf.Max(0f, inRAS ? 0f : baseDeathRate);
        // Stress counts only above 0.35: stress 0.55 with no starvation gives 0.3, and factors
        // below 0.05 give no cannibalism.
        float cannibalStressFactor = Mathf.Max(0f, averageStress - 0.35f) * 1.5f + starvationSeverity * 2f;
        float finalCannibalChance = cannibalStressFactor < 0.05f ? 0f : cannibalismChance * cannibalStressFactor;

        // Approved RAS mode with no starvation and no crowding removes stress and cannibal deaths.
        if (isInApprovedRasMode && starvationSeverity <= 0f && overcrowdRatio <= 0f)
        {
            finalStressDeathRate = 0f;
            finalCannibalChance = 0f;
        }

        // Each cause is rounded separately, so small packs often lose no fish to low rates.
        starvationDeaths = Mathf.RoundToInt(aliveFish * starvationDeathRate);
        stressDeaths = Mathf.RoundToInt(aliveFish * finalStressDeathRate);
        cannibalDeaths = Mathf.RoundToInt(aliveFish * finalCannibalChance);

        // Approved RAS mode is excluded from ideal conditions; RAS packs have a zero natural rate
        // anyway.
        bool isIdealConditions = (foodSatisfaction >= 0.95f) && isInOptimalTemp && !isInApprovedRasMode && totalBiomassKg <= effectiveCageCapacity && averageStress < 0.2f && averageHunger < 0.25f;

        if (isIdealConditions)
        {
            // In ideal conditions natural deaths are rarer: 12 % of days lose at least one fish,
            // e.g. 50,000 × 0.00001 × 0.05 = 0.025, raised to 1 on those days.
            float expectedDailyAgeDeaths = aliveFish * ageBasedDeathRate * 0.05f;
            naturalDeaths = 0;
            if (expectedDailyAgeDeaths > 0f && UnityEngine.Random.value < 0.12f)
            {
                naturalDeaths = Mathf.Max(1, Mathf.RoundToInt(expectedDailyAgeDeaths));
            }
        }
        else
        {
            // Otherwise the full rate applies: 100,000 × 0.00001 = 1 death per day.
            naturalDeaths = Mathf.RoundToInt(aliveFish * ageBasedDeathRate);
        }

        int totalExpectedDeaths = starvationDeaths + stressDeaths + cannibalDeaths + naturalDeaths;
        
        // Ensure we don't exceed aliveFish
        if (totalExpectedDeaths > aliveFish && totalExpectedDeaths > 0)
        {
            // Each cause is scaled by alive/expected; any rounding shortfall is added to natural
            // deaths so the total matches the alive count.
            float ratio = (float)aliveFish / totalExpectedDeaths;
            starvationDeaths = Mathf.RoundToInt(starvationDeaths * ratio);
            stressDeaths = Mathf.RoundToInt(stressDeaths * ratio);
            cannibalDeaths = Mathf.RoundToInt(cannibalDeaths * ratio);
            naturalDeaths = Mathf.RoundToInt(naturalDeaths * ratio);

            // Adjust rounding error so sum matches aliveFish
            int sumDeaths = starvationDeaths + stressDeaths + cannibalDeaths + naturalDeaths;
            int remainder = Mathf.Max(0, aliveFish - sumDeaths);
            
            // Distribute remainder to natural deaths for simplicity if any
            naturalDeaths += remainder;
        }

        int totalDeaths = starvationDeaths + stressDeaths + cannibalDeaths + naturalDeaths;

        // Final cap so the count never goes negative, even if rounding up in the scaling
        // overshoots.
        totalDeaths = Mathf.Min(totalDeaths, aliveFish);

        aliveFish -= totalDeaths;

        // Starvation deaths are not included in lastStressDeaths; they are reported through
        // lastStressHunger below.
        lastStressDeaths = stressDeaths;
        lastCannibalDeaths = cannibalDeaths;
        lastNaturalDeaths = naturalDeaths;

        int stressHungerDeaths = 0;
        int stressTempDeaths = 0;
        int stressCrowdingDeaths = 0;
        int stressOtherDeaths = 0;

        // Stress deaths are split in proportion to the stress each cause added today, and rounding
        // error goes to hunger. With no new stress today they all count as other.
        float totalStressComponents = stressHunger + stressTemp + stressCrowding;
        if (stressDeaths > 0)
        {
            if (totalStressComponents > 0f)
            {
                stressHungerDeaths = Mathf.RoundToInt(stressDeaths * (stressHunger / totalStressComponents));
                stressTempDeaths = Mathf.RoundToInt(stressDeaths * (stressTemp / totalStressComponents));
                stressCrowdingDeaths = Mathf.RoundToInt(stressDeaths * (stressCrowding / totalStressComponents));
                int roundError = stressDeaths - (stressHungerDeaths + stressTempDeaths + stressCrowdingDeaths);
                stressHungerDeaths += roundError;
            }
            else
            {
                stressOtherDeaths = stressDeaths;
            }
        }

        lastStressHunger = stressHungerDeaths + starvationDeaths;
        lastStressTemp = stressTempDeaths;
        lastStressCrowding = stressCrowdingDeaths;
        lastStressOther = stressOtherDeaths;

        // Stress recovery: decreases every day, faster when conditions are healthy
        bool isWellFed = foodSatisfaction >= 0.85f;
        bool isCrowdingSafe = totalBiomassKg <= effectiveCageCapacity;
        bool isTemperatureSafe = isInOptimalTemp;
        // With every condition good, recovery is 0.01 + 0.02 + 0.01 + 0.01 + 0.01 = 0.06 per day
        // at rate 1.
        float stressRecoveryDelta = 0.01f * Mathf.Max(0.1f, stressRecoveryRate);
        if (isWellFed)
        {
            stressRecoveryDelta += 0.02f;
        }

        if (isTemperatureSafe)
        {
            stressRecoveryDelta += 0.01f;
        }

        if (isCrowdingSafe)
        {
            stressRecoveryDelta += 0.01f;
        }

        if (averageHunger <= 0.3f)
        {
            stressRecoveryDelta += 0.01f;
        }

        // Severe hunger strictly delays stress recovery
        if (starvationSeverity > 0.35f)
        {
            stressRecoveryDelta *= 0.2f; // Massively slowed
        }
        else if (starvationSeverity > 0.2f)
        {
            stressRecoveryDelta *= 0.5f; // Somewhat slowed
        }

        averageStress -= stressRecoveryDelta;
        averageStress = Mathf.Clamp01(averageStress);

        // MINIMUM STRESS: If any deaths occurred due to stress, fish were vulnerable
        // This prevents stress from immediately recovering below the threshold needed for future deaths
        if (stressDeaths > 0)
        {
            averageStress = Mathf.Max(averageStress, 0.2f); // Ensure stress >= 0.2 so deaths continue
        }

        // --------------------------------------------------
        // DISEASE EFFECTS
        // --------------------------------------------------
        diseaseTracker?.EvaluateDay();

        // Disease evaluation runs after deaths and recovery, and its penalty affects health only
        // while the disease is untreated.
        float diseaseHealthPenalty = 0f;
        if (diseaseTracker != null && diseaseTracker.activeDisease != DiseaseType.None && !diseaseTracker.IsUnderTreatment)
        {
            float severityPenalty = diseaseTracker.severity switch
            {
                DiseaseSeverity.Mild => 0.10f,
                DiseaseSeverity.Moderate => 0.20f,
                DiseaseSeverity.Severe => 0.35f,
                _ => 0.10f
            };

            // Day escalation caps at +0.20 (0.01/day up to day 20).
            float diseaseDayFactor = Mathf.Clamp(diseaseTracker.diseaseDays, 0, 20) * 0.01f;
            // A severe disease on day 30 costs 0.35 + 0.20 = 0.55 health.
            diseaseHealthPenalty = severityPenalty + diseaseDayFactor;
        }

        // Stress 0.2, hunger 0.1 and no disease give 1 − (0.07 + 0.09) = 0.84.
        averageHealth = Mathf.Clamp01(1f - (averageStress * 0.35f + averageHunger * 0.9f) - diseaseHealthPenalty);
    }

    // ------------------------------------------------------
    // PUBLIC GETTERS
    // ------------------------------------------------------
    public int GetAliveFishCount() => aliveFish;

    public float GetAverageWeight() => averageWeight;

    public float GetAverageHunger() => averageHunger;

    public float GetAverageStress() => averageStress;

    public float GetAverageHealth() => averageHealth;

    /// <summary>
    /// Current total weight in kg, read by the cage step and by the feed target.
    /// </summary>
    public float GetTotalBiomassKg() => aliveFish * averageWeight;

    // Spoilage %
    public float GetSpoilagePercent()
    {
        // Uses the same day total and shelf life as the spoilage checks: 10 of 20 days gives 0.5.
        int shelfLife = (fishState == FishState.InFridge_PostPackaging) ?
                        GetEffectivePostPackagingShelfLifeDays() :
                        GetEffectivePrePackagingShelfLifeDays();

        return Mathf.Clamp01((float)(daysInStorage + daysSinceFridgeEntry) / shelfLife);
    }

    public bool IsSpoiled() => isSpoiled;

    /// <summary>
    /// Whole days plus carried hours: 2 days and 12 h give 2.5, capped at the required days.
    /// </summary>
    public float GetPackagingProgressInDays()
    {
        if (selectedProduct == PackagingProductType.Whole_NoPackaging)
            return 0f;

        if (requiredPackagingDays <= 0)
            return 0f;

        if (packagingDaysProgress >= requiredPackagingDays)
            return requiredPackagingDays;

        float fractionalDay = Mathf.Clamp01(packagingWorkedHours / 24f);
        return Mathf.Clamp(packagingDaysProgress + fractionalDay, 0f, requiredPackagingDays);
    }

    // --------------------------------------
    // Public fish removal for scripted events (pack-level)
    // --------------------------------------
    public void KillPercentage(float pct)
    {
        // Removes a rounded share: 25 % of 1,000 leaves 750; the death breakdown is not updated.
        pct = Mathf.Clamp01(pct);
        aliveFish -= Mathf.RoundToInt(aliveFish * pct);
        aliveFish = Mathf.Max(0, aliveFish);
    }

    public void KillAll() => aliveFish = 0;

    /// <summary>
    /// Sets this pack's fish count down to newCount, updating initialFishCount
    /// so that the stock limit correctly reflects the removed fish.
    /// </summary>
    public void TrimToCount(int newCount)
    {
        // Can only lower the count, since it is clamped to the current alive fish.
        aliveFish = Mathf.Clamp(newCount, 0, aliveFish);
        // Keep initialFishCount in sync so GetCurrentStockFish() is accurate
        initialFishCount = aliveFish;
    }

    /// <summary>
    /// Removes takeAmount fish from this pack and returns a fully-initialised new pack
    /// with those fish.
    /// </summary>
    public FishPackSimulator SplitPack(int takeAmount)
    {
        // Removes at least one fish from this pack. The clone's count, averages, state and
        // spoilage counters are assigned explicitly, and its Start keeps them because
        // initializedManually is set.
        takeAmount = Mathf.Clamp(takeAmount, 1, aliveFish);
        aliveFish -= takeAmount;
        FishPackSimulator newPack = Instantiate(gameObject, transform.parent).GetComponent<FishPackSimulator>();
        newPack.initializedManually = true;
        newPack.aliveFish = takeAmount;
        newPack.initialFishCount = takeAmount;
        newPack.averageWeight = averageWeight;
        newPack.averageStress = averageStress;
        newPack.averageHunger = averageHunger;
        newPack.averageHealth = averageHealth;
        newPack.fishState = fishState;
        newPack.inRAS = inRAS;
        newPack.daysInStorage = daysInStorage;
        newPack.daysSinceFridgeEntry = daysSinceFridgeEntry;
        newPack.isSpoiled = isSpoiled;
        newPack.currentBuilding = currentBuilding;
        return newPack;
    }

    private void OnDestroy()
    {
        // Unregisters from the time manager only; FishPackManager registration is left untouched
        // here.
        GameTimeManager.Instance?.UnregisterSimulatable(this);
    }

    public void AddStressPercent(float pct)
    {
        // The absolute value is used, so negative input still raises stress.
        float stressToAdd = Mathf.Abs(pct);
        averageStress = Mathf.Clamp01(averageStress + stressToAdd);
    }

    // ------------------------------------------------------
    // GetPricePerKg – midpoint of market ranges
    // ------------------------------------------------------
    public float GetPricePerKg(PackagingProductType type)
    {
        // Midpoints of the market ranges
        float avg(float a, float b) => (a + b) / 2f;

        // Exact-match lookup on fishName; unknown names or product types price at 0, and each
        // price is a range midpoint, e.g. avg(14, 16) = 15.
        switch (fishName)
        {
            case "Corvina":
                return type switch
                {
                    PackagingProductType.Whole => avg(9, 11),
                    PackagingProductType.Whole_NoPackaging => avg(7, 9),
                    PackagingProductType.Fillets => avg(14, 16),
                    PackagingProductType.Canned => avg(11, 13),
                    _ => 0f
                };

            case "Red Drum":
                return type switch
                {
                    PackagingProductType.Whole => avg(7, 9),
                    PackagingProductType.Whole_NoPackaging => avg(5, 7),
                    PackagingProductType.Fillets => avg(11, 13),
                    PackagingProductType.Canned => avg(9, 11),
                    _ => 0f
                };

            case "Atlantic Salmon":
                return type switch
                {
                    PackagingProductType.Whole => avg(7, 9),
                    PackagingProductType.Whole_NoPackaging => avg(6, 8),
                    PackagingProductType.Fillets => avg(13, 15),
                    PackagingProductType.Canned => avg(10, 12),
                    _ => 0f
                };

            case "European Seabass":
                return type switch
                {
                    PackagingProductType.Whole => avg(6, 8),
                    PackagingProductType.Whole_NoPackaging => avg(4, 6),
                    PackagingProductType.Fillets => avg(10, 12),
                    PackagingProductType.Canned => avg(8, 10),
                    _ => 0f
                };

            case "Gilthead Seabream":
                return type switch
                {
                    PackagingProductType.Whole => avg(6, 8),
                    PackagingProductType.Whole_NoPackaging => avg(4, 6),
                    PackagingProductType.Fillets => avg(9, 11),
                    PackagingProductType.Canned => avg(8, 10),
                    _ => 0f
                };

            default:
                return 0f;
        }
    }

    /// <summary>
    /// 250 kg × 0.015 = 3.75 kg base; calm, fed fish get × 1.15 = 4.3125, falling to × 1.0 as
    /// stress plus hunger reaches 1, with a 1.1 floor while diseased.
    /// </summary>
    public float GetOptimalDailyFeedKg()
    {
        float totalBiomassKg = GetTotalBiomassKg();
        float baseDailyNeeds = totalBiomassKg * foodRequirementPerKg;

        // Apply a modifier when fish are hungry or stressed to prioritize wellness if possible
        float wellnessPriority = Mathf.Clamp01(averageStress + averageHunger);
        float optimalMultiplier = Mathf.Lerp(1.15f, 1.0f, wellnessPriority);

        if (diseaseTracker != null && diseaseTracker.activeDisease != DiseaseType.None)
        {
            optimalMultiplier = Mathf.Max(optimalMultiplier, 1.1f);
        }

        return baseDailyNeeds * optimalMultiplier;
    }

    public void MarkInRAS(bool value) => inRAS = value;

    public int GetDaysInStorage() => daysInStorage;

    /// <summary>
    /// Keeps daysInStorage, so the earlier storage days still count toward fridge spoilage.
    /// </summary>
    public void ResetFridgeTimer()
    {
        daysSinceFridgeEntry = 0;
        isSpoiled = false;
    }

    public void ResetPostHarvestSpoilage()
    {
        daysInStorage = 0;
        daysSinceFridgeEntry = 0;
        isSpoiled = false;
    }

    /// <summary>
    /// Default 10 days × 2 = 20, never below 1.
    /// </summary>
    public int GetEffectivePrePackagingShelfLifeDays()
    {
        float multiplier = spoilageTimeMultiplier > 0f ? spoilageTimeMultiplier : 2.0f;
        return Mathf.Max(1, Mathf.RoundToInt(shelfLifeDaysPrePackaging * multiplier));
    }

    public int GetEffectivePostPackagingShelfLifeDays()
    {
        float multiplier = spoilageTimeMultiplier > 0f ? spoilageTimeMultiplier : 2.0f;
        return Mathf.Max(1, Mathf.RoundToInt(shelfLifeDaysPostPackaging * multiplier));
    }

    /// <summary>
    /// Cage and RAS buildings supply their own capacity; otherwise the pack's cageCapacityKg is
    /// used.
    /// </summary>
    private float GetEffectiveCageCapacity()
    {
        if (currentBuilding != null && (currentBuilding.buildingType == BuildingCategory.Cage || currentBuilding.buildingType == BuildingCategory.RAS))
        {
            return currentBuilding.GetCageCapacityKg();
        }

        return cageCapacityKg;
    }

    /// <summary>
    /// Only InStorage returns true; the early returns produce the same false result as the final
    /// check.
    /// </summary>
    public bool CanBeAssignedToCage()
    {
        if (fishState == FishState.Harvested) return false;
        if (fishState == FishState.InMarket) return false;
        if (fishState == FishState.InFridge_PostPackaging) return false;

        // Fresh fish (InStorage) can be assigned to cages
        return fishState == FishState.InStorage;
    }

    /// <summary>
    /// Clears daysInStorage but leaves daysSinceFridgeEntry as it was.
    /// </summary>
    public void ResetAfterHarvest()
    {
        fishState = FishState.InStorage;
        daysInStorage = 0;
        isSpoiled = false;
    }

    public void ApplyDiseaseStress(float stress)
    {
        AddStressPercent(stress);
    }

    /// <summary>
    /// Losses compound permanently on the growth rate: two 10 % losses leave 0.81 of it.
    /// </summary>
    public void ApplyDiseaseGrowthLoss(float pct)
    {
        pct = Mathf.Clamp01(pct);
        dailyGrowthRate *= (1f - pct);
    }

    /// <summary>
    /// Rounded share of alive fish, added to today's disease death count.
    /// </summary>
    public void ApplyDiseaseMortality(float pct)
    {
        pct = Mathf.Clamp01(pct);
        int toKill = Mathf.RoundToInt(aliveFish * pct);
        lastDiseaseDeaths += Mathf.Max(0, toKill);
        aliveFish = Mathf.Max(0, aliveFish - toKill);
    }

    /// <summary>
    /// A non-zero configured percent wins: 7 gives 1.07. Otherwise a trimmed, case-insensitive
    /// match on the feed name picks the percent, and unknown names give 1.
    /// </summary>
    private static float ResolveFeedGrowthMultiplier(FeedAssignment activeFeed)
    {
        if (activeFeed == null || activeFeed.feedReference == null)
        {
            return 1f;
        }

        float configuredGrowthPercent = activeFeed.feedReference.growthModifierPercent;
        if (!Mathf.Approximately(configuredGrowthPercent, 0f))
        {
            return 1f + (configuredGrowthPercent * 0.01f);
        }

        // Fallback for assets that still carry notes-only feed type metadata.
        string feedName = activeFeed.feedReference.feedName;
        if (string.IsNullOrWhiteSpace(feedName))
        {
            return 1f;
        }

        float growthPercent = feedName.Trim().ToLowerInvariant() switch
        {
            "premium marine max" => 7f,
            "insectboost" => 5f,
            "hybrid pro" => 3f,
            "ecoveg" => -2f,
            "algae omega+" => 0f,
            _ => 0f
        };

        return 1f + (growthPercent * 0.01f);
    }
}

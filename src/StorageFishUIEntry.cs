using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Displays a fish item inside a StorageBuilding UI, with buttons to
/// move to Fridge, Waste, or Sell.
///
/// - Sets icon (from FishPackSimulator.logoSprite), name, quantity, description.
/// - Spoilage slider + "days stored" text using the pack's effective pre-packaging shelf life.
/// - Wasting a fish will now PERMANENTLY remove it by destroying its FishPackSimulator.
/// - Selling uses OUTSTANDING value based on spoilage at time of sale; player gets 50% of that outstanding
///   (at least 5% of base value), times the sell multipliers. Only fish below 90% spoiled can be sold.
/// </summary>
public class StorageFishUIEntry : MonoBehaviour, ISimulatable
{
    /// <summary>
    /// This is applied on top of the global sell multiplier from RewardBonusCalculator.
    /// </summary>
    private const float SELL_PRICE_MULTIPLIER = 1.2f;

    public Image fishImage;

    [Header("🔠 Text Fields")]
    public TextMeshProUGUI fishNameText;
    public TextMeshProUGUI fishQuantityText;
    public TextMeshProUGUI daysStoredText;
    public TextMeshProUGUI infoText;

    [Header("📊 Spoilage UI")]
    public Slider spoilageSlider;
    public TextMeshProUGUI spoilagePercentText;
    public GameObject wasteButton;
    public GameObject sellButton;

    private FishPackSimulator fish;
    private float targetSpoilageValue = 0f;
    private bool initialized = false;
    private float smoothSpeed = 10f;
    private bool alreadyWasted = false;

    public void Setup(FishPackSimulator assignedFish)
    {
        this.fish = assignedFish;
        initialized = true;

        fishImage.sprite = fish.logoSprite;
        fishNameText.text = fish.fishName;
        fishQuantityText.text = $"x{fish.GetAliveFishCount():N0}";
        infoText.text = fish.description;

        if (sellButton != null) sellButton.SetActive(true);

        GameTimeManager.Instance.RegisterSimulatable(this);
        UpdateSpoilageUI(true);
    }

    public void SimulateDay()
    {
        // this == null uses Unity's destroyed-object check, so a tick that arrives after Destroy
        // does nothing.
        if (!initialized || fish == null || this == null) return;
        UpdateSpoilageUI(false);
    }

    private void Update()
    {
        // The row removes itself once the pack is gone or has left storage by any route.
        if (fish == null || fish.fishState != FishState.InStorage)
        {
            Destroy(gameObject);
            return;
        }

        BuildingManager.Instance.HasBuildingOfType(BuildingCategory.Fridge);
        UpdateSpoilageUI(false);
    }

    private void OnDestroy()
    {
        if (GameTimeManager.Instance != null)
            GameTimeManager.Instance.UnregisterSimulatable(this);
    }

    private void UpdateSpoilageUI(bool forceInstant)
    {
        if (!initialized || fish == null || this == null || alreadyWasted) return;

        int storageDays = fish.GetDaysInStorage();
        daysStoredText.text = $"🧊 Stored: {storageDays} day{(storageDays == 1 ? "" : "s")}";

        // Linear model toward full consumption
        int shelfLifeDays = fish.GetEffectivePrePackagingShelfLifeDays();
        // Spoilage grows linearly: 3 of 10 shelf-life days gives 0.3. Values past the shelf life
        // clamp to 1.
        float consumed = Mathf.Clamp01((float)storageDays / shelfLifeDays);
        targetSpoilageValue = consumed;

        spoilageSlider.value = forceInstant
            ? targetSpoilageValue
            : Mathf.Lerp(spoilageSlider.value, targetSpoilageValue, Time.deltaTime * smoothSpeed);

        float remaining = 1f - targetSpoilageValue;
        spoilagePercentText.text = $"{remaining * 100f:F0}% Till Spoilage";

        // At full spoilage the pack is wasted automatically. alreadyWasted stops a second run,
        // because both Update and SimulateDay reach this point.
        if (targetSpoilageValue >= 1f && !alreadyWasted)
        {
            alreadyWasted = true;
            WasteThisFish();
            return;
        }

        // UI tint if <=30% remaining (i.e., ~70% consumed)
        spoilagePercentText.color = remaining <= 0.3f ? Color.red
                                  : remaining <= 0.6f ? new Color(1f, 0.5f, 0f)
                                  : Color.white;

        // Waste button once the shelf life has been reached
        if (wasteButton != null)
            wasteButton.SetActive(storageDays >= shelfLifeDays);

        // Sell if < 90% consumed
        if (sellButton != null)
        {
            // Selling stops at 90% consumed: with a 10-day shelf life, day 9 is no longer
            // sellable.
            bool canSell = targetSpoilageValue < 0.9f;
            sellButton.GetComponent<Button>().interactable = canSell;
        }
    }

    /// <summary>
    /// Permanently wastes this fish by destroying its FishPackSimulator
    /// and removing it from storage + queues. No money or bio-texture value.
    /// </summary>
    public void WasteThisFish()
    {
        if (fish == null) return;

        // Remove from building storage
        foreach (Building building in BuildingManager.Instance.GetStorageBuildings())
        {
            // The break means the pack is removed only from the first storage building that lists
            // it.
            if (building.storedFish.Contains(fish))
            {
                building.storedFish.Remove(fish);
                break;
            }
        }

        // Make sure it's not in any other queues
        FishPackManager.Instance.RemoveFishPack(fish);

        // YEET it into the void
        Destroy(fish.gameObject);

        // Unregister before Destroy so the daily tick doesn't reach this row again.
        GameTimeManager.Instance.UnregisterSimulatable(this);
        Destroy(gameObject);
    }

    // --- Actions ---

    public void MoveToFridge()
    {
        if (fish == null) return;

        // The fridge is found before the pack leaves storage, so a failed search leaves the pack
        // where it was.
        Building fridge = BuildingManager.Instance.FindAvailableFridgeFor(fish);
        if (fridge == null)
        {
            PromptsManager.Instance?.CreateNewPrompt("No fridge with enough space available.");
            return;
        }

        // Remove from storage
        foreach (Building building in BuildingManager.Instance.GetStorageBuildings())
        {
            if (building.storedFish.Contains(fish))
            {
                building.storedFish.Remove(fish);
                break;
            }
        }

        fish.fishState = FishState.InFridge_PrePackaging;
        fish.ResetFridgeTimer();
        fish.currentBuilding = fridge;

        GameTimeManager.Instance.UnregisterSimulatable(this);
        if (!fridge.storedFish.Contains(fish)) fridge.storedFish.Add(fish);

        Destroy(gameObject);
    }

    /// <summary>
    /// SELLS the entire pack. Pay = 50% of OUTSTANDING (not-yet-consumed) value (at least 5% of base)
    /// * sell price multiplier * global sell multiplier.
    /// </summary>
    public void SellThisFish()
    {
        if (fish == null) return;

        int population = fish.GetAliveFishCount();
        // An empty pack is not sold, and no money is paid.
        if (population <= 0) return;

        float biomassKg = Mathf.Max(0f, fish.GetTotalBiomassKg());

        // Full base value
        float baseTotalValue = fish.basePricePerFish * population;

        // Outstanding based on spoilage
        int storageDays = fish.GetDaysInStorage();
        int shelfLifeDays = fish.GetEffectivePrePackagingShelfLifeDays();
        float consumed = Mathf.Clamp01((float)storageDays / shelfLifeDays);
        float remaining = 1f - consumed;

        // 50% of outstanding, with a floor of 5% of the base value
        float outstanding = Mathf.Max(baseTotalValue * 0.50f * remaining, baseTotalValue * 0.05f);
        float globalSellMult = RewardBonusCalculator.GetSellPriceMultiplier();
        // Example: 10 fish at base 100 gives 1000. With 0.7 remaining that is 350, and 350 × 1.2 ×
        // a global multiplier of 1 gives 420. The 5% floor (50) applies once remaining falls below
        // 0.1.
        int finalAmount = Mathf.RoundToInt(outstanding * SELL_PRICE_MULTIPLIER * globalSellMult);

        PlayerManager.Instance.AddMoney(finalAmount);
        ChallengeManager.Instance?.AddProgress(ChallengeType.SellFish, finalAmount);
        // Biomass was clamped at zero above, so the scoreboard never gets a negative weight.
        ScoreboardSystem.GetOrCreate()?.RegisterFishSold(population, fish.fishName, biomassKg);

        // Remove from storage buildings
        foreach (Building building in BuildingManager.Instance.GetStorageBuildings())
        {
            if (building.storedFish.Contains(fish))
            {
                building.storedFish.Remove(fish);
                break;
            }
        }

        // Remove from any FishPackManager queue
        FishPackManager.Instance.RemoveFishPack(fish);

        Destroy(fish.gameObject);
        PromptsManager.Instance.CreateNewPrompt($"Sold {population:N0} {fish.fishName} for {finalAmount:N0} coins (freshness {remaining:P0}).");

        GameTimeManager.Instance.UnregisterSimulatable(this);
        Destroy(gameObject);
    }
}

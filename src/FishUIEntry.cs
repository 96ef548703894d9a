/*
 * Shows one fish pack as a row of UI and carries out the player's harvest and remove actions for
 * it. Setup binds the pack and runs Refresh, which reads the pack's averages, counts and last
 * death tallies, writes the texts and sets slider targets. UpdateInstant then snaps the sliders to
 * those targets, and after that Update eases them toward each new target every frame. Harvest and
 * remove take the pack out of its cage or RAS sub-cage, move it into a fridge or storage building,
 * refresh the storage panels and destroy this row. Limited-info mode hides the bars and shows a
 * hint in place of the detail text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FishUIEntry : MonoBehaviour
{
    [Header("🔠 Text Fields")]
    public Image fishImage;
    public TextMeshProUGUI fishNameText;
    public TextMeshProUGUI fishCountText;
    public TextMeshProUGUI fishStatsText;

    [Header("📊 Sliders + Texts")]
    public Slider statusSlider;
    public Slider stressSlider;
    public Slider hungerSlider;

    public TextMeshProUGUI statusText;
    public TextMeshProUGUI stressText;
    public TextMeshProUGUI hungerText;

    [Header("🎯 Buttons")]
    public Button harvestButton;
    public Button removeButton;

    /// <summary>
    /// Multiplied by Time.deltaTime to give the Lerp fraction in Update; at 5 and 60 fps each frame
    /// closes about 8% of the remaining gap (5 / 60 ≈ 0.083).
    /// </summary>
    public float smoothSpeed = 5f;
    /// <summary>
    /// Pack bound by Setup; while it is null, Refresh, Update and both button handlers return at
    /// once.
    /// </summary>
    private FishPackSimulator fish;

    /// <summary>
    /// Refresh fills these from the pack's averages, which the texts treat as fractions by
    /// multiplying them by 100; Update eases the sliders toward them.
    /// </summary>
    private float targetStatus;
    private float targetStress;
    private float targetHunger;
    /// <summary>
    /// Set by SetLimitedInfoMode; while true, Refresh leaves the detail text alone, so the camera
    /// hint stays in place.
    /// </summary>
    private bool limitedInfo;

    public void Setup(FishPackSimulator assignedFish)
    {
        fish = assignedFish;
        // Refresh must run before UpdateInstant so the targets already hold this pack's values
        // when they are copied; a new row then shows its real values instead of sliding from the
        // sliders' old ones.
        Refresh();
        UpdateInstant();

        if (harvestButton != null)
        {
            // Clearing first stops a row that gets Setup more than once from calling the handler
            // once per Setup.
            harvestButton.onClick.RemoveAllListeners();
            harvestButton.onClick.AddListener(HarvestFish);
        }

        if (removeButton != null)
        {
            removeButton.onClick.RemoveAllListeners();
            removeButton.onClick.AddListener(RemoveFish);
        }
    }

    // Hides the bars and status texts when no observation camera is installed.
    public void SetLimitedInfoMode(bool limited)
    {
        limitedInfo = limited;
        if (statusSlider) statusSlider.gameObject.SetActive(!limited);
        if (stressSlider) stressSlider.gameObject.SetActive(!limited);
        if (hungerSlider) hungerSlider.gameObject.SetActive(!limited);
        if (statusText) statusText.gameObject.SetActive(!limited);
        if (stressText) stressText.gameObject.SetActive(!limited);
        if (hungerText) hungerText.gameObject.SetActive(!limited);
        // Only the limited case writes this text; after limited mode is switched off, the hint
        // stays until the next Refresh writes the details again.
        if (fishStatsText && limited)
            fishStatsText.text = "Install an observation camera to view health, stress, hunger.";
    }

    public void Refresh()
    {
        if (fish == null) return;

        if (fishImage != null)
            fishImage.sprite = fish.logoSprite;

        if (fishNameText != null)
            fishNameText.text = fish.fishName;

        if (fishCountText != null)
            fishCountText.text = $"x{fish.GetAliveFishCount():N0}";

        targetStatus = fish.GetAverageHealth();
        targetStress = fish.GetAverageStress();
        targetHunger = fish.GetAverageHunger();

        // F0 rounds the percentage, so an average of 0.734 reads 73%.
        if (statusText != null)
            statusText.text = $"General Status: {targetStatus * 100f:F0}%";
        if (stressText != null)
            stressText.text = $"Stress: {targetStress * 100f:F0}%";
        if (hungerText != null)
            hungerText.text = $"Hunger: {targetHunger * 100f:F0}%";

        // Harvest needs the mean weight to reach the pack's threshold and a fridge that can take
        // it; with no BuildingManager the && short-circuits and the button is disabled rather than
        // throwing.
        bool canHarvest = fish.GetAverageWeight() >= fish.harvestThresholdKg &&
                          BuildingManager.Instance != null &&
                          BuildingManager.Instance.HasAvailableFridgeFor(fish);

        if (harvestButton != null)
            harvestButton.interactable = canHarvest;

        // The tutorial flag is set on every Refresh that finds harvest possible, and only when the
        // tutorial starts automatically.
        if (canHarvest && TutorialManager.Instance != null && TutorialManager.Instance.autoStartOnPlay)
        {
            TutorialFlags.Set("ReadyForHarvest");
        }

        if (!limitedInfo)
        {
            float bodyWeight = fish.GetAverageWeight();
            float totalBiomassKg = fish.GetTotalBiomassKg();
            // Daily feed scales with body weight: a 2 kg average at 0.01 kg per kg needs 0.020 kg
            // per fish, and 10,000 fish need 200 kg/day.
            float foodPerFishDailyKg = bodyWeight * fish.foodRequirementPerKg;
            float totalFoodDaily = foodPerFishDailyKg * fish.GetAliveFishCount();

            string detail =
                $"<b>Biomass:</b> {totalBiomassKg:N0} kg\n" +
                $"<b>Food/Fish:</b> {foodPerFishDailyKg:F3} kg\n" +
                $"<b>Total Food:</b> {totalFoodDaily:N0} kg/day";

            // Each tally is clamped at zero, so a negative counter neither lowers the total nor
            // gets a line; only causes above zero are listed under the total.
            int hungerDeaths = Mathf.Max(0, fish.lastStressHunger);
            int tempDeaths = Mathf.Max(0, fish.lastStressTemp);
            int crowdingDeaths = Mathf.Max(0, fish.lastStressCrowding);
            int otherStressDeaths = Mathf.Max(0, fish.lastStressOther);
            int diseaseDeaths = Mathf.Max(0, fish.lastDiseaseDeaths);
            int naturalDeaths = Mathf.Max(0, fish.lastNaturalDeaths);
            int ageDeaths = Mathf.Max(0, fish.lastAgeDeaths);
            int cannibalDeaths = Mathf.Max(0, fish.lastCannibalDeaths);

            int totalDeathsToday =
                hungerDeaths + tempDeaths + crowdingDeaths + otherStressDeaths +
                diseaseDeaths + naturalDeaths + ageDeaths + cannibalDeaths;

            detail += $"\n<b>Deaths Today:</b> {totalDeathsToday:N0}";
            if (hungerDeaths > 0) detail += $"\n- Hunger/Starvation: {hungerDeaths:N0}";
            if (tempDeaths > 0) detail += $"\n- Temperature Stress: {tempDeaths:N0}";
            if (crowdingDeaths > 0) detail += $"\n- Overcrowding Stress: {crowdingDeaths:N0}";
            if (otherStressDeaths > 0) detail += $"\n- Chronic Stress: {otherStressDeaths:N0}";
            if (diseaseDeaths > 0) detail += $"\n- Disease: {diseaseDeaths:N0}";
            if (naturalDeaths > 0) detail += $"\n- Natural: {naturalDeaths:N0}";
            if (ageDeaths > 0) detail += $"\n- Age: {ageDeaths:N0}";
            if (cannibalDeaths > 0) detail += $"\n- Cannibalism: {cannibalDeaths:N0}";

            if (fishStatsText != null)
                fishStatsText.text = detail;
        }
    }

    private void Update()
    {
        if (fish == null) return;

        // A Lerp with a frame-time fraction eases exponentially: the slider slows as it nears the
        // target and never overshoots, and since Mathf.Lerp clamps the fraction, a fraction of 1
        // or more jumps straight to the target.
        if (statusSlider != null)
            statusSlider.value = Mathf.Lerp(statusSlider.value, targetStatus, Time.deltaTime * smoothSpeed);
        if (stressSlider != null)
            stressSlider.value = Mathf.Lerp(stressSlider.value, targetStress, Time.deltaTime * smoothSpeed);
        if (hungerSlider != null)
            hungerSlider.value = Mathf.Lerp(hungerSlider.value, targetHunger, Time.deltaTime * smoothSpeed);
    }

    /// <summary>
    /// Skips the easing so the first frame after Setup already shows the final values.
    /// </summary>
    private void UpdateInstant()
    {
        if (statusSlider != null) statusSlider.value = targetStatus;
        if (stressSlider != null) stressSlider.value = targetStress;
        if (hungerSlider != null) hungerSlider.value = targetHunger;
    }

    /// <summary>
    /// Moves the pack out of whatever cage or RAS sub-cage holds it into a storage building as
    /// InStorage, then destroys this row; if no storage is found, nothing is changed.
    /// </summary>
    private void RemoveFish()
    {
        if (fish == null) return;

        // Find a storage FIRST, so the pack does not leave its cage with nowhere to go
        Building storage = BuildingManager.Instance.FindAvailableBuilding(BuildingCategory.Storage);
        if (storage == null)
        {
            Debug.LogWarning("⚠ No storage available!");
            return;
        }

        // Remove the fish from any cage
        foreach (Building cage in BuildingManager.Instance.GetCageBuildings())
        {
            if (cage.assignedFish == fish)
            {
                cage.assignedFish = null;
                break;
            }
        }

        // Remove the fish from any RAS
        foreach (Building ras in BuildingManager.Instance.GetRASBuildings())
        {
            foreach (RASSubCage rasCage in ras.rasSubCages)
            {
                // The break exits only this RAS's sub-cage loop; the outer loop still scans every
                // other RAS.
                if (rasCage.assignedFish == fish)
                {
                    rasCage.assignedFish = null;
                    break;
                }
            }
        }

        // Move the fish to storage
        fish.fishState = FishState.InStorage;
        fish.MarkInRAS(false);
        fish.ResetPostHarvestSpoilage();

        // The Contains check keeps a pack already listed in this storage from appearing twice.
        if (!storage.storedFish.Contains(fish))
            storage.storedFish.Add(fish);

        fish.currentBuilding = storage;


        // Refresh the UI panels
        FishUIPanelController.Instance?.RefreshStorageUI();

        if (FishUIPanelController.Instance.GetSelectedBuilding()?.buildingType == BuildingCategory.Cage)
        {
            FishUIPanelController.Instance.HideAllFishPanels();
            FishUIPanelController.Instance.ShowAddFishPanel();
        }

        // Finally, destroy this UI entry
        Destroy(gameObject);
    }

    /// <summary>
    /// Sends the pack to a fridge in the pre-packaging state, credits challenge progress and
    /// scoreboard biomass, refreshes the panels and destroys this row.
    /// </summary>
    private void HarvestFish()
    {
        if (fish == null) return;

        // Count and biomass are read before the pack is moved and reset, and are used afterward
        // for the challenge and scoreboard credit.
        int aliveCount = fish.GetAliveFishCount();
        float biomassKg = fish.GetTotalBiomassKg();

        // Find an available freezer/fridge FIRST
        Building fridge = BuildingManager.Instance.FindAvailableFridgeFor(fish);
        if (fridge == null)
        {
            PromptsManager.Instance.CreateNewPrompt("No fridge available. Build or upgrade a fridge first.");
            return;
        }

        // Remove from cage AFTER confirming we have somewhere to place it
        foreach (var cage in BuildingManager.Instance.GetCageBuildings())
        {
            if (cage.assignedFish == fish)
            {
                cage.assignedFish = null;
                break;
            }
        }

        // ...or from its RAS tank
        RASSubCage rasCage = fish.currentBuilding != null ? fish.currentBuilding.FindSubCageForFish(fish) : null;
        if (rasCage != null)
            rasCage.assignedFish = null;

        fish.fishState = FishState.InFridge_PrePackaging;
        fish.MarkInRAS(false);
        fish.ResetPostHarvestSpoilage();

        fish.currentBuilding = fridge;
        fridge.storedFish.Add(fish);

        // A zero count or zero biomass adds nothing to the challenge or the scoreboard.
        if (aliveCount > 0)
        {
            ChallengeManager.Instance?.AddProgress(ChallengeType.HarvestFish, aliveCount);
        }

        if (biomassKg > 0f)
        {
            ScoreboardSystem.GetOrCreate()?.RegisterHarvest(biomassKg);
        }

        FishUIPanelController.Instance?.RefreshStorageUI();

        if (FishUIPanelController.Instance.GetSelectedBuilding()?.buildingType == BuildingCategory.Cage)
        {
            FishUIPanelController.Instance.HideAllFishPanels();
            FishUIPanelController.Instance.ShowAddFishPanel();
        }

        Destroy(gameObject);
    }
}

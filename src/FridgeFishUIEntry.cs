using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Displays a fish currently stored in a fridge:
/// - Shows name, quantity (x#), spoilage %, and the fish's logo.
/// - 'Package' button moves this pack to a staffed packaging unit found via BuildingManager.
/// - 'Sell' button sends the fish to the market queue and removes it from storage.
/// 
/// Notes:
/// - Packaging target is chosen via FindStaffedPackagingUnit() when moving the pack.
/// - Description text comes from FishPackSimulator.description.
/// </summary>
public class FridgeFishUIEntry : MonoBehaviour, ISimulatable
{
    public Image fishImage;

    [Header("📝 Text Fields")]
    public TextMeshProUGUI fishNameText;
    public TextMeshProUGUI fishQuantityText;
    public TextMeshProUGUI spoilagePercentText;
    public TextMeshProUGUI description;

    [Header("📊 UI Elements")]
    public Slider spoilageSlider;
    public GameObject packageButton;
    public GameObject sellButton;

    private FishPackSimulator fish;
    private Building parentBuilding;
    private bool initialized = false;
    private Button packageBtn;

    /// <summary>
    /// Call once before the row does anything; until then Update and SimulateDay return early
    /// because initialized is false. Registration with GameTimeManager here is matched by the
    /// unregister in OnDestroy.
    /// </summary>
    public void Setup(FishPackSimulator assignedFish, Building building)
    {
        fish = assignedFish;
        parentBuilding = building;
        initialized = true;

        // ✅ Assign UI elements
        fishImage.sprite = fish.logoSprite;
        fishNameText.text = fish.fishName;

        description.text = fish.description;



        // N0 adds group separators, so a count of 12500 shows as "x12,500".
        fishQuantityText.text = $"x{fish.GetAliveFishCount():N0}";

        // The Button is cached so Update doesn't call GetComponent every frame. It stays null when
        // no package button object is assigned, which turns off UpdatePackageButtonState.
        packageBtn = packageButton != null ? packageButton.GetComponent<Button>() : null;
        // true snaps the slider to the current value, so a new row doesn't animate up from zero.
        UpdateSpoilageUI(true);

        GameTimeManager.Instance.RegisterSimulatable(this);

        // ✅ Show packaging/sell buttons depending on fish state
        if (fish.fishState == FishState.InFridge_PrePackaging)
        {
            // Only pre-packaging fish can be packaged; fish that were already packaged can only be
            // sold, and any other state hides both actions.
            if (packageButton != null) packageButton.SetActive(true);
            sellButton.SetActive(true);
            UpdatePackageButtonState();
        }
        else if (fish.fishState == FishState.InFridge_PostPackaging)
        {
            if (packageButton != null) packageButton.SetActive(false);
            sellButton.SetActive(true);
        }
        else
        {
            if (packageButton != null) packageButton.SetActive(false);
            sellButton.SetActive(false);
        }
    }

    // --------------------------
    // Simulation
    // --------------------------
    public void SimulateDay()
    {
        if (!initialized || fish == null) return;
        UpdateSpoilageUI(false);
    }

    private void Update()
    {
        if (initialized && fish != null)
        {
            UpdateSpoilageUI(false);
            UpdatePackageButtonState();
        }
    }

    private void UpdateSpoilageUI(bool forceInstant)
    {
        if (spoilageSlider == null || spoilagePercentText == null) return;
        if (fish == null) return;

        float spoilage = fish.GetSpoilagePercent(); // 0..1 consumed
        // Each frame closes a fraction of the gap of about deltaTime × 10. At 60 fps that is
        // roughly a sixth of the gap per frame.
        spoilageSlider.value = forceInstant ? spoilage : Mathf.Lerp(spoilageSlider.value, spoilage, Time.deltaTime * 10f);

        // The text shows what is left, not what is used: a spoilage of 0.25 reads "75% Till
        // Spoilage".
        float remaining = 1f - spoilage;
        spoilagePercentText.text = $"{remaining * 100f:F0}% Till Spoilage";
        // Red at 30% or less remaining, orange at 60% or less, white otherwise.
        spoilagePercentText.color = remaining <= 0.3f ? Color.red
                                : remaining <= 0.6f ? new Color(1f, 0.5f, 0f)
                                : Color.white;
    }

    // --------------------------
    // Actions
    // --------------------------

    /// <summary>
    /// Moves fish from fridge → packaging unit.
    /// Respects real staffing: if none present, shows prompt and does nothing.
    /// </summary>
    public void MoveToPackaging()
    {
        if (fish == null) return;

        // Choose a packaging line that has assigned personnel
        Building targetPackaging = FindStaffedPackagingUnit();
        if (targetPackaging == null)
        {
            PromptsManager.Instance?.CreateNewPrompt("No packaging unit with assigned worker available.");
            return;
        }

        // Remove from its current building (if known)
        Building parent = parentBuilding != null ? parentBuilding : BuildingManager.Instance.GetBuildingContainingFish(fish);
        if (parent != null) parent.storedFish.Remove(fish);

        // State, zeroed progress and the target unit's duration are set before the pack is listed
        // there, so packaging starts from zero at that unit's pace.
        fish.fishState = FishState.InPackaging;
        fish.packagingDaysProgress = 0;
        fish.requiredPackagingDays = targetPackaging.CalculateRequiredPackagingDays(fish);
        fish.currentBuilding = targetPackaging;

        // The Contains guard keeps the pack from being listed twice in the packaging unit.
        if (!targetPackaging.storedFish.Contains(fish))
            targetPackaging.storedFish.Add(fish);

        // Unregister before Destroy so no daily tick reaches this row after the move. OnDestroy
        // unregisters again as well.
        GameTimeManager.Instance.UnregisterSimulatable(this);
        Destroy(gameObject);
    }

    private void UpdatePackageButtonState()
    {
        if (packageBtn == null || fish == null) return;

        bool isMovable = fish.fishState == FishState.InFridge_PrePackaging;
        // This runs every frame from Update, so the packaging building list is scanned once per
        // frame.
        bool hasStaffedPackaging = FindStaffedPackagingUnit() != null;

        packageBtn.interactable = isMovable && hasStaffedPackaging;
    }

    /// <summary>
    /// Returns a packaging building that exists AND has real assigned personnel (not placeholders).
    /// </summary>
    private Building FindStaffedPackagingUnit()
    {
        if (BuildingManager.Instance == null) return null;

        // The first staffed unit in list order wins; null entries are skipped.
        var pkgs = BuildingManager.Instance.GetPackagingBuildings();
        foreach (var pkg in pkgs)
        {
            if (pkg == null) continue;
            if (pkg.HasRealAssignedPersonnel())
                return pkg; // ✅ must be real personnel
        }
        return null;
    }

    private void OnDestroy()
    {
        if (GameTimeManager.Instance != null)
            GameTimeManager.Instance.UnregisterSimulatable(this);
    }

    /// <summary>
    /// Sends the entire fish pack to the market queue.
    /// </summary>
    public void SellFish()
    {
        if (fish == null) return;

        // ✍ Remove from its parent building first (prefer cached)
        Building parent = parentBuilding != null ? parentBuilding : BuildingManager.Instance.GetBuildingContainingFish(fish);
        if (parent != null) parent.storedFish.Remove(fish);

        // ✅ Convert to a FishData entry
        fish.fishState = FishState.InMarket; // keep tracking if needed
        // The building link is cleared because the pack now belongs to the market queue, not a
        // building.
        fish.currentBuilding = null;

        // Average weight is multiplied by 1000 and rounded, so 1.2345 becomes 1235.
        FishData fishData = new FishData(
            fish.fishName,
            Mathf.RoundToInt(fish.GetAverageWeight() * 1000f),
            fish.GetAliveFishCount(),
            fish.selectedProduct,
            fish.GetAverageHealth(),
            fish.GetAverageStress(),
            fish.GetTotalBiomassKg()
        );


        MarketManager.Instance.QueueFishForMarket(fishData, fish);

        Destroy(gameObject);
    }
}

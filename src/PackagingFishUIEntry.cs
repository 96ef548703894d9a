/*
 * Shows a fish pack held in a packaging building, lets the player pick one product type, shows
 * packaging progress, and moves the finished pack into a fridge. Setup stores the pack and its
 * building, fills the labels, rewires the buttons and calls RefreshUI, which Update then repeats
 * every frame while a pack is set. The move button only appears once the pack's day counter
 * reaches its required days.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PackagingFishUIEntry : MonoBehaviour
{
    public Image fishImage;
    public TMP_Text fishNameText;
    public TMP_Text Description;
    public TMP_Text packagingProgressText;
    public Slider packagingProgressSlider;
    public Button moveToFridgeButton;

    [Header("Product Buttons")]
    public Button wholeButton;
    public Button filletsButton;
    public Button cannedButton;

    [Header("Whole Button Icon")]
    public Image wholeButtonFishIcon;

    private FishPackSimulator fish;
    private Building packagingBuilding;

    public void Setup(FishPackSimulator fish, Building building)
    {
        this.fish = fish;
        packagingBuilding = building;

        fishImage.sprite = fish.logoSprite;
        fishNameText.text = fish.fishName;
        Description.text = fish.description;

        // Clearing old listeners first means calling Setup again on this entry does not stack
        // handlers, so one click does not fire twice.
        wholeButton.onClick.RemoveAllListeners();
        filletsButton.onClick.RemoveAllListeners();
        cannedButton.onClick.RemoveAllListeners();
        moveToFridgeButton.onClick.RemoveAllListeners();

        wholeButton.onClick.AddListener(() => SelectProduct(PackagingProductType.Whole));
        filletsButton.onClick.AddListener(() => SelectProduct(PackagingProductType.Fillets));
        cannedButton.onClick.AddListener(() => SelectProduct(PackagingProductType.Canned));
        moveToFridgeButton.onClick.AddListener(MoveFishToFridge);

        if (wholeButtonFishIcon != null)
        {
            wholeButtonFishIcon.sprite = fish.logoSprite;
        }

        RefreshUI();
    }

    private void Update()
    {
        if (fish == null) return;
        RefreshUI();
    }

    private void SelectProduct(PackagingProductType type)
    {
        if (fish == null) return;

        fish.SelectProduct(type);

        wholeButton.interactable = false;
        filletsButton.interactable = false;
        cannedButton.interactable = false;

        RefreshUI();
    }

    private void RefreshUI()
    {
        // The product buttons lock once the pack has any product other than None, so the choice is
        // made only once.
        bool productSelected = fish.selectedProduct != PackagingProductType.None;

        wholeButton.interactable = !productSelected;
        filletsButton.interactable = !productSelected;
        cannedButton.interactable = !productSelected;

        if (!productSelected)
        {
            packagingProgressText.text = "Select packaging type to begin.";
            moveToFridgeButton.gameObject.SetActive(false);
            packagingProgressSlider.value = 0f;
            packagingProgressSlider.maxValue = 1f;
            return;
        }

        // The slider runs from 0 to requiredPackagingDays. For example, 2.5 of 4 days fills it to
        // 62.5% and reads "Packaging (Fillets): 2.5/4 days".
        float currentDays = fish.GetPackagingProgressInDays();
        packagingProgressSlider.maxValue = fish.requiredPackagingDays;
        packagingProgressSlider.value = currentDays;

        packagingProgressText.text = $"Packaging ({fish.selectedProduct}): {currentDays:F1}/{fish.requiredPackagingDays} days";

        // This tests the stored packagingDaysProgress, not the fractional currentDays shown above.
        bool doneForDisplay = fish.packagingDaysProgress >= fish.requiredPackagingDays;
        moveToFridgeButton.gameObject.SetActive(doneForDisplay);

        // While the tutorial runs and packaging is done, this sets the flag again on every frame.
        if (TutorialManager.Instance != null && TutorialManager.Instance.autoStartOnPlay)
        {
            if (doneForDisplay)
            {
                TutorialFlags.Set("PackagingDone");
            }
        }
    }

    private void MoveFishToFridge()
    {
        if (fish == null || packagingBuilding == null) return;
        // Nothing happens if this building no longer lists the pack.
        if (!packagingBuilding.storedFish.Contains(fish)) return;

        Building targetFridge = BuildingManager.Instance.FindAvailableFridgeFor(fish);
        // If no fridge is found or it has no room, only a warning is logged. The pack stays in
        // packaging and this entry stays on screen.
        if (targetFridge != null && targetFridge.HasCapacityFor(fish))
        {
            packagingBuilding.storedFish.Remove(fish);

            if (!targetFridge.storedFish.Contains(fish))
                targetFridge.storedFish.Add(fish);

            fish.fishState = FishState.InFridge_PostPackaging;
            fish.ResetFridgeTimer();
            fish.currentBuilding = targetFridge;

            Destroy(gameObject);
        }
        else
        {
            Debug.LogWarning("❌ No fridge found or space available.");
        }
    }
}

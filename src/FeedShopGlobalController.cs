using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Attach to the FeedShopPanel GameObject (or any parent).
/// Child prefabs get the same slider amount; each card shows its own calculated total price.
/// FeedShopCardUI is auto-assigned the controller reference on enable.
/// </summary>
public class FeedShopGlobalController : MonoBehaviour
{
    [Header("Global Amount")]
    public Slider   amountSlider;
    public TextMeshProUGUI amountText;
    public int sliderMin  = 0;
    public int sliderMax  = 100000;
    public int sliderStep = 100;

    private readonly System.Collections.Generic.List<FeedShopCardUI> cards
        = new System.Collections.Generic.List<FeedShopCardUI>();

    private void Awake()
    {
        if (amountSlider != null)
        {
            // These limits are applied once in Awake; changing the fields later does not update
            // the slider.
            amountSlider.minValue  = sliderMin;
            amountSlider.maxValue  = sliderMax;
            amountSlider.wholeNumbers = true;
            amountSlider.value     = 0;
            amountSlider.onValueChanged.AddListener(OnSliderChanged);
        }
    }

    private void OnEnable()
    {
        // Collect all card UI components in children each time the panel opens
        cards.Clear();
        // Includes inactive children, so cards hidden when the panel opens still receive the
        // controller and prices.
        GetComponentsInChildren(true, cards);

        foreach (FeedShopCardUI card in cards)
        {
            card.SetGlobalController(this);
            card.RefreshPriceDisplay(GetSelectedAmount());
        }

        RefreshAmountText();
    }

    private void OnSliderChanged(float raw)
    {
        // Snap to step
        int snapped = sliderStep > 1
            ? Mathf.RoundToInt(raw / sliderStep) * sliderStep
            : Mathf.RoundToInt(raw);

        // Writing the snapped value fires onValueChanged again with an already-snapped value,
        // which then falls through without another write.
        if (snapped != raw)
            amountSlider.value = snapped;

        RefreshAmountText();

        int amount = GetSelectedAmount();
        foreach (FeedShopCardUI card in cards)
            card.RefreshPriceDisplay(amount);
    }

    private void RefreshAmountText()
    {
        if (amountText != null)
            amountText.text = $"{GetSelectedAmount():N0}";
    }

    public int GetSelectedAmount()
    {
        if (amountSlider == null) return 0;
        return Mathf.RoundToInt(amountSlider.value);
    }
}

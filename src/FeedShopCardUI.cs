using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Attach on the card root (or any child) to bind UI elements for a feed prefab instance.
/// The global FeedShopGlobalController calls RefreshPriceDisplay() when the amount slider changes.
/// </summary>
public class FeedShopCardUI : MonoBehaviour
{
    [Header("Data Source")]
    public GameObject feedPrefabWithData;

    [Header("Card UI (optional bindings)")]
    public Image icon;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI descText;
    public TextMeshProUGUI unitPriceText;
    public TextMeshProUGUI totalPriceText;
    public Button buyButton;

    private FeedPrefabData data;
    private FeedShopGlobalController global;

    private void Awake()
    {
        // With no explicit data source, the card reads FeedPrefabData from its own GameObject.
        if (feedPrefabWithData == null)
            feedPrefabWithData = gameObject;

        data = feedPrefabWithData.GetComponent<FeedPrefabData>();
        if (data == null)
        {
            Debug.LogError("FeedShopCardUI: FeedPrefabData not found on feedPrefabWithData.");
            enabled = false;
            return;
        }

        if (nameText != null) nameText.text = data.feedName;
        if (descText != null) descText.text = data.description;
        if (unitPriceText != null)
            unitPriceText.text = $"{data.pricePerBatch:N0} / {data.batchSize:N0}";

        if (buyButton != null)
        {
            buyButton.onClick.RemoveAllListeners();
            buyButton.onClick.AddListener(OnBuyClicked);
            // Stays disabled until the controller pushes a positive amount through
            // RefreshPriceDisplay.
            buyButton.interactable = false;
        }
    }

    private void OnEnable()
    {
        // A card first activated after the panel opened had no data for the controller's refresh.
        if (global != null) RefreshPriceDisplay(global.GetSelectedAmount());
    }

    /// <summary>Called by FeedShopGlobalController on enable to wire the reference.</summary>
    public void SetGlobalController(FeedShopGlobalController controller)
    {
        global = controller;
    }

    /// <summary>
    /// Called by FeedShopGlobalController whenever the amount changes.
    /// Updates total price display and enables/disables the buy button.
    /// </summary>
    public void RefreshPriceDisplay(int amount)
    {
        if (data == null) return;

        float unitPrice = data.batchSize > 0
            ? (float)data.pricePerBatch / data.batchSize
            : 0f;
        // Same rounding as FeedManager.BuyFeedFromPrefab, so the shown total matches what is
        // charged.
        int totalCost = Mathf.CeilToInt(amount * unitPrice);

        if (totalPriceText != null)
            totalPriceText.text = $"{totalCost:N0} coins";

        if (buyButton != null)
            buyButton.interactable = amount > 0;
    }

    private void OnBuyClicked()
    {
        // Clicks before the controller wires itself in OnEnable are ignored.
        if (global == null) return;

        int amount = global.GetSelectedAmount();
        if (amount <= 0) return;

        bool success = FeedManager.Instance.BuyFeedFromPrefab(feedPrefabWithData, amount);
        if (success)
            RefreshPriceDisplay(global.GetSelectedAmount()); // refresh in case money changed
    }
}

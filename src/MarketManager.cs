using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lots sent from the fridge wait here for buyers. Each market day every lot gains new buyers,
/// and buyers whose lifetime is up leave. Accepting a buyer sells the lot, ends the fish pack and
/// leaves a payment with DelayedPaymentManager that arrives after the buyer's delay.
/// </summary>
public class MarketManager : MonoBehaviour, ISimulatable
{
    public static MarketManager Instance { get; private set; }

    [Header("Buyers")]
    [SerializeField] private string[] buyerNames = { "Local Fishmonger", "Restaurant Group", "Seafood Wholesaler", "Export Trader" };
    [SerializeField] private int minNewBuyersPerDay = 1;
    [SerializeField] private int maxNewBuyersPerDay = 2;
    [SerializeField] private float minPriceMultiplier = 0.8f;
    [SerializeField] private float maxPriceMultiplier = 1.2f;
    [SerializeField] private int minPaymentDelay = 1;
    [SerializeField] private int maxPaymentDelay = 5;
    [SerializeField] private int minLifetime = 1;
    [SerializeField] private int maxLifetime = 4;

    [Header("Market Panel")]
    // Each row prefab holds a Button and a TMP_Text somewhere in its children.
    [SerializeField] private Transform entryListContainer;
    [SerializeField] private GameObject entryRowPrefab;
    [SerializeField] private Transform buyerListContainer;
    [SerializeField] private GameObject buyerRowPrefab;

    // Read and written by name by MainGameSaveSystem.
    private List<MarketEntry> activeMarketEntries = new List<MarketEntry>();
    private int selectedMarketIndex;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        GameTimeManager.Instance.RegisterSimulatable(this);
        RefreshUI();
    }

    public void QueueFishForMarket(FishData fishData, FishPackSimulator fish)
    {
        activeMarketEntries.Add(new MarketEntry { fishData = fishData, fishRef = fish });
        RefreshUI();
    }

    public void SimulateDay()
    {
        foreach (MarketEntry entry in activeMarketEntries)
        {
            entry.marketDays++;

            foreach (MarketBuyerData buyer in entry.buyers)
            {
                buyer.daysAlive++;
            }
            entry.buyers.RemoveAll(b => b.daysAlive >= b.lifetime);

            int newBuyers = Random.Range(minNewBuyersPerDay, maxNewBuyersPerDay + 1);
            for (int i = 0; i < newBuyers; i++)
            {
                entry.buyers.Add(new MarketBuyerData
                {
                    buyerName = buyerNames[Random.Range(0, buyerNames.Length)],
                    priceMultiplier = Random.Range(minPriceMultiplier, maxPriceMultiplier),
                    paymentDelay = Random.Range(minPaymentDelay, maxPaymentDelay + 1),
                    lifetime = Random.Range(minLifetime, maxLifetime + 1)
                });
            }
        }

        RefreshUI();
    }

    public void SelectEntry(int index)
    {
        selectedMarketIndex = index;
        RefreshUI();
    }

    public void AcceptBuyer(int buyerIndex)
    {
        if (selectedMarketIndex >= activeMarketEntries.Count) return;

        MarketEntry entry = activeMarketEntries[selectedMarketIndex];
        MarketBuyerData buyer = entry.buyers[buyerIndex];
        int amount = GetOfferAmount(entry, buyer);

        ChallengeManager.Instance?.AddProgress(ChallengeType.SellFish, amount);
        ScoreboardSystem.GetOrCreate()?.RegisterFishSold(entry.fishData.fishCount, entry.fishData.fishName, entry.fishData.totalBiomassKg);

        if (entry.fishRef != null)
        {
            FishPackManager.Instance.RemoveFishPack(entry.fishRef);
        }

        DelayedPaymentManager.Instance.AddPayment(amount, buyer.paymentDelay, buyer.buyerName);
        PromptsManager.Instance?.CreateNewPrompt($"Sold {entry.fishData.fishCount:N0} {entry.fishData.fishName} to {buyer.buyerName} for {amount:N0} coins, paid in {buyer.paymentDelay} days.");

        activeMarketEntries.Remove(entry);
        selectedMarketIndex = Mathf.Clamp(selectedMarketIndex, 0, Mathf.Max(0, activeMarketEntries.Count - 1));
        RefreshUI();
    }

    /// <summary>
    /// Price per kg of the lot's product × biomass × the buyer's multiplier × the reward bonus.
    /// A lot sold before packaging (product None) is priced as whole fish without packaging.
    /// </summary>
    private int GetOfferAmount(MarketEntry entry, MarketBuyerData buyer)
    {
        if (entry.fishRef == null) return 0;

        PackagingProductType product = entry.fishData.productType == PackagingProductType.None
            ? PackagingProductType.Whole_NoPackaging
            : entry.fishData.productType;
        float value = entry.fishRef.GetPricePerKg(product) * entry.fishData.totalBiomassKg
            * buyer.priceMultiplier * RewardBonusCalculator.GetSellPriceMultiplier();
        return Mathf.RoundToInt(value);
    }

    /// <summary>
    /// Rebuilds the entry list and the selected entry's buyers. The scene's market button calls it
    /// too, so a restored market shows when the panel opens.
    /// </summary>
    public void RefreshUI()
    {
        if (entryListContainer == null || entryRowPrefab == null || buyerListContainer == null || buyerRowPrefab == null) return;

        foreach (Transform child in entryListContainer)
            Destroy(child.gameObject);
        foreach (Transform child in buyerListContainer)
            Destroy(child.gameObject);

        for (int i = 0; i < activeMarketEntries.Count; i++)
        {
            MarketEntry entry = activeMarketEntries[i];
            int index = i;
            GameObject row = Instantiate(entryRowPrefab, entryListContainer);
            row.GetComponentInChildren<TMP_Text>(true).text =
                $"{entry.fishData.fishName} x{entry.fishData.fishCount:N0} ({entry.fishData.totalBiomassKg:N0} kg) - day {entry.marketDays}, {entry.buyers.Count} buyers";
            row.GetComponentInChildren<Button>(true).onClick.AddListener(() => SelectEntry(index));
        }

        if (selectedMarketIndex >= activeMarketEntries.Count) return;

        MarketEntry selected = activeMarketEntries[selectedMarketIndex];
        for (int i = 0; i < selected.buyers.Count; i++)
        {
            MarketBuyerData buyer = selected.buyers[i];
            int index = i;
            GameObject row = Instantiate(buyerRowPrefab, buyerListContainer);
            row.GetComponentInChildren<TMP_Text>(true).text =
                $"{buyer.buyerName}: {GetOfferAmount(selected, buyer):N0} coins, paid in {buyer.paymentDelay} days, leaves in {buyer.lifetime - buyer.daysAlive} days";
            row.GetComponentInChildren<Button>(true).onClick.AddListener(() => AcceptBuyer(index));
        }
    }
}

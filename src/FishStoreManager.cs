/*
 * Sells packs of fish: a slider picks a quantity snapped to multiples of step between minCount and
 * maxCount, and the price is charged per started block of blockSize fish. Price, labels and buy
 * buttons are recomputed whenever the slider moves, and Update also polls coins and the
 * storage-building count so the UI reacts to changes made elsewhere. Buttons are enabled only when
 * a Storage building exists and the selected pack is affordable. A purchase instantiates one
 * prefab, sets up its FishPackSimulator with count, price per fish and name, adds it to an
 * available storage building's storedFish, then spends the money.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;  // use Text if you prefer UI.Text, TMP if you use TextMeshProUGUI
using TMPro;

public class FishStoreManager : MonoBehaviour
{
    [Header("⚖️ Quantity Rules")]
    public int minCount = 20000;
    public int maxCount = 900000;
    public int step = 20000;

    [Header("💰 Pricing")]
    public int pricePerBlock = 25000;
    public int blockSize = 50000;

    [Header("🐠 Fish Prefabs (1:1 with buttons)")]
    public GameObject[] fishPrefabs;

    [Header("📦 Parent for Fish Objects")]
    public Transform fishParent;

    [Header("🎯 Buy Buttons (match prefab order)")]
    public Button[] buyButtons;

    [Header("🛒 Quantity & Price UI")]
    public Slider quantitySlider;     // whole numbers only
    public TMP_Text quantityLabel;    // e.g., "Fish: 500x"
    public TMP_Text priceLabel;       // e.g., "Price: 625 coins"
    public TMP_Text notEnoughLabel;   // show if insufficient funds (optional)

    [Header("📝 Optional display names per prefab")]
    public string[] speciesNames;     // index-aligned with fishPrefabs; optional override

    [Header("🔎 Debug")]
    public bool debugLogs = false;

    /// <summary>
    /// Last values seen by Update; int.MinValue is a sentinel no real reading matches, so the first
    /// Update always refreshes, and ForceRefreshUI resets them to force that again.
    /// </summary>
    int _lastCoins = int.MinValue;
    int _lastStorageCount = int.MinValue;
    int _lastStepValue = int.MinValue;

    void OnEnable()
    {
        // Slider setup runs first so the refresh below reads the clamped range and the snapped
        // minimum.
        SetupQuantitySlider();
        ForceSliderToMin();
        ForceRefreshUI();
    }

    void Start()
    {
        // Add click listeners
        for (int i = 0; i < buyButtons.Length; i++)
        {
            // Copies the loop variable so each lambda captures its own index rather than the final
            // value of i.
            int index = i;
            if (buyButtons[i] != null)
            {
                // RemoveAllListeners drops only listeners added from code; listeners set up in the
                // inspector stay attached.
                buyButtons[i].onClick.RemoveAllListeners();
                buyButtons[i].onClick.AddListener(() => BuyFish(index));
            }
        }

        ForceSliderToMin();
        // Reapplies the minimum one frame later, overriding any slider value set after Start
        // within the first frame; the refresh is explicit because SetValueWithoutNotify fires no
        // change event.
        StartCoroutine(ForceSliderToMinNextFrame());
        ForceRefreshUI();
    }

    void Update()
    {
        // -1 marks a missing slider; it still differs from the int.MinValue sentinel, so one
        // refresh happens.
        int currentStep = quantitySlider ? Mathf.RoundToInt(quantitySlider.value) : -1;
        int coins = GetCoins();
        int storageCount = GetStorageCount();

        // Only refresh the price/buttons if coins, storage, or quantity changed
        if (currentStep != _lastStepValue || coins != _lastCoins || storageCount != _lastStorageCount)
        {
            _lastStepValue = currentStep;
            _lastCoins = coins;
            _lastStorageCount = storageCount;
            RefreshPriceAndButtons();
        }
    }

    void SetupQuantitySlider()
    {
        if (!quantitySlider) return;

        // Normalises inspector values at runtime: step at least 1, minCount at least one step,
        // maxCount not below minCount; e.g. step 0, min 0, max 0 becomes 1, 1, 1.
        step = Mathf.Max(1, step);
        minCount = Mathf.Max(step, minCount);
        maxCount = Mathf.Max(minCount, maxCount);

        quantitySlider.wholeNumbers = true;
        quantitySlider.minValue = minCount;
        quantitySlider.maxValue = maxCount;

        // Start at minimum
        quantitySlider.value = minCount;

        // Removing first keeps repeated OnEnable calls from attaching this handler more than once.
        quantitySlider.onValueChanged.RemoveAllListeners();
        quantitySlider.onValueChanged.AddListener(OnQuantitySliderChanged);
    }

    int GetSelectedCount()
    {
        if (!quantitySlider) return minCount;
        // The slider permits every whole number in its range, so the value still has to be snapped
        // to a multiple of step.
        int raw = Mathf.RoundToInt(quantitySlider.value);
        return SnapToStep(raw);
    }

    void OnQuantitySliderChanged(float rawValue)
    {
        int snapped = SnapToStep(Mathf.RoundToInt(rawValue));
        // Writes back only when snapping changed the value, and without notify so this handler is
        // not re-entered.
        if (Mathf.Abs(quantitySlider.value - snapped) > 0.01f)
        {
            quantitySlider.SetValueWithoutNotify(snapped);
        }
        RefreshPriceAndButtons();
    }

    int SnapToStep(int rawCount)
    {
        int clamped = Mathf.Clamp(rawCount, minCount, maxCount);
        // Rounds to the nearest multiple of step: with step 20000, 31000 gives 1.55, rounded to 2,
        // so 40000.
        int snapped = Mathf.RoundToInt((float)clamped / step) * step;
        // Rounding can leave the range when minCount or maxCount is not a multiple of step; e.g.
        // min 25000 gives 1.25, rounded to 1, so 20000, which this clamp lifts back to 25000.
        snapped = Mathf.Clamp(snapped, minCount, maxCount);
        return snapped;
    }

    void ForceSliderToMin()
    {
        if (!quantitySlider) return;
        // After setup minCount is already at least step, so this equals minCount; the Max also
        // covers a call before setup.
        int minimum = Mathf.Max(step, minCount);
        quantitySlider.SetValueWithoutNotify(minimum);
    }

    IEnumerator ForceSliderToMinNextFrame()
    {
        yield return null;
        ForceSliderToMin();
        RefreshPriceAndButtons();
    }

    public int ComputePrice(int fishCount)
    {
        // Charges per started block: with blockSize 50000 and pricePerBlock 25000, 20000 fish is
        // ceil(0.4) = 1 block = 25000 coins, and 60000 fish is ceil(1.2) = 2 blocks = 50000 coins.
        int blocks = Mathf.CeilToInt((float)fishCount / blockSize);
        return blocks * pricePerBlock;
    }

    int GetCoins()
    {
        // A missing player manager counts as zero coins, which blocks buying at any positive
        // price.
        if (PlayerManager.Instance == null) return 0;
        return PlayerManager.Instance.currentMoney;
    }

    bool HasStorage()
    {
        if (!BuildingManager.Instance) return false;
        return BuildingManager.Instance.HasBuildingOfType(BuildingCategory.Storage);
    }

    int GetStorageCount()
    {
        if (!BuildingManager.Instance) return 0;
        // The count serves only as a change signal for Update, so adding or removing a storage
        // building refreshes the buttons.
        var storages = BuildingManager.Instance.GetStorageBuildings();
        return storages != null ? storages.Count : 0;
    }

    void RefreshPriceAndButtons()
    {
        int count = GetSelectedCount();
        int price = ComputePrice(count);
        int coins = GetCoins();
        bool hasStorage = HasStorage();

        bool canAfford = coins >= price;
        // Buttons need both conditions, while notEnoughLabel reflects affordability alone.
        bool interactable = hasStorage && canAfford;

        if (quantityLabel) quantityLabel.text = $"Number of fish: {count:N0}";
        if (priceLabel)    priceLabel.text    = $"{price:N0} coins";
        if (notEnoughLabel) notEnoughLabel.gameObject.SetActive(!canAfford);

        foreach (var btn in buyButtons)
        {
            if (btn) btn.interactable = interactable;
        }

        if (debugLogs)
        {
            Debug.Log($"[FishStore] storage:{hasStorage} count:{count:N0} price:{price:N0} coins:{coins:N0} canBuy:{interactable}");
        }
    }

    public void RefreshBuyButtons()
    {
        ForceRefreshUI();
    }

    void ForceRefreshUI()
    {
        // Resetting the sentinels makes the next Update refresh as well, on top of the immediate
        // refresh below.
        _lastCoins = int.MinValue;
        _lastStorageCount = int.MinValue;
        _lastStepValue = int.MinValue;
        RefreshPriceAndButtons();
    }

    public void BuyFish(int index)
    {
        // The index must also be valid for fishPrefabs; a button beyond its length only logs a
        // warning.
        if (index < 0 || index >= fishPrefabs.Length)
        {
            Debug.LogWarning("❌ Invalid fish prefab index");
            return;
        }

        if (!HasStorage())
        {
            PromptsManager.Instance.CreateNewPrompt("You need a Storage building before buying fish.");
            return;
        }

        // Count and price are recomputed at click time rather than taken from the button state,
        // since coins may have changed after the last refresh.
        int fishCount = GetSelectedCount();
        int price = ComputePrice(fishCount);
        int coins = GetCoins();

        if (coins < price)
        {
            PromptsManager.Instance.CreateNewPrompt("Not enough coins to buy this fish pack.");
            RefreshPriceAndButtons();
            return;
        }

        // Instantiate fish
        GameObject fishObj = Instantiate(fishPrefabs[index], fishParent);
        FishPackSimulator fishPack = fishObj.GetComponent<FishPackSimulator>();

        // Destroys the new instance so a misconfigured prefab leaves nothing in the scene and
        // costs nothing.
        if (!fishPack)
        {
            Debug.LogError("❌ Fish prefab missing FishPackSimulator component.");
            Destroy(fishObj);
            return;
        }

        fishPack.initialFishCount = fishCount;
        // Spreads the pack price over its fish: 25000 coins for 20000 fish gives 1.25 per fish.
        fishPack.basePricePerFish = (float)price / fishCount;

        // Tutorial runs harvest almost immediately
        if (GameSession.Instance != null && GameSession.Instance.isTutorialRun)
        {
            fishPack.harvestThresholdKg = 0.1f;
        }

        // Name fallback: inspector override → prefab name
        if (speciesNames != null && index < speciesNames.Length && !string.IsNullOrWhiteSpace(speciesNames[index]))
        {
            // The inspector name wins; otherwise a fishName already set on the prefab is kept, and
            // the prefab asset name is the last fallback.
            fishPack.fishName = speciesNames[index];
        }
        else if (string.IsNullOrWhiteSpace(fishPack.fishName))
        {
            fishPack.fishName = fishPrefabs[index].name;
        }

        // Store in a storage building
        var building = BuildingManager.Instance.FindAvailableBuilding(BuildingCategory.Storage);
        // The pack is stored before payment, so money is spent only once it has a building.
        building.storedFish.Add(fishPack);

        // Pay
        PlayerManager.Instance.SpendMoney(price);

        PromptsManager.Instance.CreateNewPrompt($"Bought {fishPack.fishName} x{fishCount:N0} for {price:N0} coins. Stored in {building.buildingName}.");

        // Update UI after purchase
        RefreshPriceAndButtons();
    }

    // Optional: validate inspector values when changed
    void OnValidate()
    {
        // Applies the same bounds as SetupQuantitySlider in the editor, and also keeps blockSize
        // at least 1, which ComputePrice divides by, and pricePerBlock non-negative.
        step = Mathf.Max(1, step);
        minCount = Mathf.Max(step, minCount);
        maxCount = Mathf.Max(minCount, maxCount);
        blockSize = Mathf.Max(1, blockSize);
        pricePerBlock = Mathf.Max(0, pricePerBlock);
    }
}

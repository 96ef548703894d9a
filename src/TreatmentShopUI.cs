/*
 * A purchase dialog for treatment items. Open sets the slider range, step and price for the kind,
 * then wires the confirm button. Each slider change reruns UpdateUI. ConfirmPurchase checks money,
 * spends it, adds the amount to TreatmentInventory, refreshes the storage UI and closes. Bath
 * amounts are chosen in cubic meters but stored in millilitres via MlPerCubicMeter. The tarpaulin
 * skips the dialog: BuySimple charges a fixed 500 for one piece.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TreatmentShopUI : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recent instance to wake wins.
    /// </summary>
    public static TreatmentShopUI Instance;
    private const int MlPerCubicMeter = 1000000;

    [Header("📦 Panel")]
    [SerializeField] private GameObject panel;

    [Header("🧾 UI")]
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private Slider amountSlider;
    [SerializeField] private TMP_Text amountText;
    [SerializeField] private TMP_Text priceText;
    [SerializeField] private Button confirmButton;
    [SerializeField] private Button cancelButton;

    private ItemKind currentKind;
    private int unitPrice;
    private int stepSize = 1;

    private void Awake()
    {
        Instance = this;
        panel.SetActive(false);

        // Clearing before adding keeps Close registered a single time.
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(Close);
    }

    public void BuyTarpaulin()
    {
        BuySimple(ItemKind.Treatment_Tarpaulin, 500);
    }

    private void BuySimple(ItemKind kind, int price)
    {
        if (PlayerManager.Instance.currentMoney < price)
        {
            PromptsManager.Instance.CreateNewPrompt("Not enough money.");
            return;
        }

        PlayerManager.Instance.SpendMoney(price);
        TreatmentInventory.Instance.Add(kind, 1);
        PromptsManager.Instance.CreateNewPrompt(kind.ToDisplayName() + " purchased.");
    }

    public void Open(ItemKind kind)
    {
        currentKind = kind;
        panel.SetActive(true);

        Configure(kind);
        UpdateUI();

        // Reset on every Open, so one click runs ConfirmPurchase once even after the dialog has
        // been opened many times.
        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(ConfirmPurchase);
    }

    private void Close()
    {
        panel.SetActive(false);
    }

    private void Configure(ItemKind kind)
    {
        // Removed before the range and value change, so those writes don't fire UpdateUI with the
        // old kind's settings. The listener is re-added at the end.
        amountSlider.onValueChanged.RemoveAllListeners();

        var displayName = kind.ToDisplayName();

        switch (kind)
        {
            case ItemKind.Hydrogen_Peroxide_Bath:
                titleText.text = "Buy " + displayName;
                stepSize = 1;
                unitPrice = 5;
                amountSlider.minValue = 1;
                amountSlider.maxValue = 100;
                break;

            case ItemKind.Formalin_Bath:
                titleText.text = "Buy " + displayName;
                stepSize = 1;
                unitPrice = 3;   // price per m3
                amountSlider.minValue = 1;
                amountSlider.maxValue = 100;
                break;

            case ItemKind.Vaccines:
                titleText.text = "Buy " + displayName;
                stepSize = 5000;
                unitPrice = 5;
                amountSlider.minValue = 5000;
                amountSlider.maxValue = 100000;
                break;

            case ItemKind.Vaccination_Machine:
                titleText.text = "Hire " + displayName;
                stepSize = 1;
                unitPrice = 1500;
                amountSlider.minValue = 1;
                amountSlider.maxValue = 50;
                break;

            case ItemKind.Vaccination_Crew:
                titleText.text = "Hire " + displayName;
                stepSize = 1;
                unitPrice = 800;
                amountSlider.minValue = 1;
                amountSlider.maxValue = 50;
                break;

            // Unlisted kinds, such as the tarpaulin, close the panel and return before the slider
            // listener is re-added.
            default:
                Close();
                return;
        }

        amountSlider.wholeNumbers = true;
        // Every purchase starts at the minimum, for example 5,000 vaccines.
        amountSlider.value = amountSlider.minValue;

        amountSlider.onValueChanged.AddListener(_ => UpdateUI());
    }

    private void UpdateUI()
    {
        int amount = GetAmount();
        int cost = GetCost(amount);

        string unit = TreatmentUnits.GetUnit(currentKind);

        if (currentKind == ItemKind.Hydrogen_Peroxide_Bath)
        {
            amountText.text = $"Amount: {amount:N0} m3";
        }
        else if (currentKind == ItemKind.Formalin_Bath)
        {
            amountText.text = $"Amount: {amount:N0} m3";
        }
        else
        {
            amountText.text = $"Amount: {amount:N0} {unit}";
        }

        priceText.text = $"Cost: {cost:N0}";
    }

    private int GetAmount()
    {
        // Snaps the value to a multiple of stepSize. For vaccines, 12,340 / 5,000 = 2.468, which
        // rounds to 2 and gives 10,000.
        return Mathf.RoundToInt(amountSlider.value / stepSize) * stepSize;
    }

    private int GetCost(int amount)
    {
        // Priced per single unit, not per step: 10,000 vaccines cost 50,000.
        if (currentKind == ItemKind.Vaccines)
        {
            return amount * 5;
        }

        if (currentKind == ItemKind.Hydrogen_Peroxide_Bath)
        {
            return amount * 5;
        }

        if (currentKind == ItemKind.Formalin_Bath)
        {
            return amount * 3;
        }
        // Machines and crew use a step of 1, so 3 machines cost 3 × 1,500 = 4,500.
        return (amount / stepSize) * unitPrice;
    }

    private void ConfirmPurchase()
    {
        int amount = GetAmount();
        int cost = GetCost(amount);

        string unit = TreatmentUnits.GetUnit(currentKind);
        int addedAmount = amount;
        // At the 100 m3 maximum this stores 100,000,000 ml, which still fits in an int.
        if (currentKind == ItemKind.Formalin_Bath ||
            currentKind == ItemKind.Hydrogen_Peroxide_Bath)
        {
            unit = "m3";
            addedAmount = amount * MlPerCubicMeter; // convert m3 -> ml for storage
        }

        // Checked after the cost is known; nothing is spent or added when the money falls short.
        if (PlayerManager.Instance.currentMoney < cost)
        {
            PromptsManager.Instance.CreateNewPrompt("Not enough money.");
            return;
        }

        PlayerManager.Instance.SpendMoney(cost);

        if (currentKind == ItemKind.Vaccination_Machine ||
            currentKind == ItemKind.Vaccination_Crew)
        {
            // Machines and crew are stored as plain counts, with no unit conversion.
            TreatmentInventory.Instance.Add(currentKind, amount);
            PromptsManager.Instance.CreateNewPrompt(
                $"{amount:N0} {currentKind.ToDisplayName()} added to storage."
            );
        }
        else
        {
            TreatmentInventory.Instance.Add(currentKind, addedAmount);
            PromptsManager.Instance.CreateNewPrompt(
                $"{amount:N0} {unit} of {currentKind.ToDisplayName()} added."
            );
        }

        // Runs only when a FishUIPanelController instance is set.
        FishUIPanelController.Instance?.RefreshStorageUI();
        Close();
    }

    // -------- Hook these to your UI buttons ----------
    public void BuyHydrogenPeroxide() => Open(ItemKind.Hydrogen_Peroxide_Bath);
    public void BuyFormalin() => Open(ItemKind.Formalin_Bath);
    public void BuyVaccines() => Open(ItemKind.Vaccines);
    public void RentVaccinationMachine() => Open(ItemKind.Vaccination_Machine);
    public void RentVaccinationCrew() => Open(ItemKind.Vaccination_Crew);
}

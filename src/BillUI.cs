/*
 * Shows one bill as a row with its label, amount, icon, countdown text and colored progress bar.
 * The row is refreshed every frame from the bill's state and the current game day. Setup must run
 * before the first Update, because every read goes through the stored bill. The pay button asks
 * BillingManager to pay by id, and the row removes itself only when payment succeeds, so a bill
 * the player can't afford stays listed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BillUI : MonoBehaviour
{
    public TextMeshProUGUI labelText;
    public TextMeshProUGUI amountText;
    public TextMeshProUGUI timeLeftLabel;
    public Slider timeBar;
    public Button payButton;

    /// <summary>
    /// Set by Setup and read on every frame by UpdateVisuals.
    /// </summary>
    private Bill bill;

    public Image billIcon;

    public void Setup(Bill b)
    {
        bill = b;

        labelText.text = b.label;
        amountText.text = b.amount.ToString() + " coins";

        // ✅ Assign Icon
        AssignIcon();

        UpdateVisuals();

        payButton.onClick.RemoveAllListeners(); // 🔥 Prevent stacking multiple listeners

        // The lambda captures b, so a click always pays the bill this row was last set up with.
        payButton.onClick.AddListener(() =>
        {
            bool success = BillingManager.Instance.PayBill(b.id);

            if (success)
            {
                Destroy(gameObject); // Only destroy when payment succeeds
            }
        });
    }

    private void AssignIcon()
    {
        // If this bill has a custom icon, use it and skip type-based icons.
        if (bill.customIcon != null)
        {
            billIcon.sprite = bill.customIcon;
            return;
        }

        // Other, and any type not listed here, falls to defaultIcon; all of these sprites come
        // from BillingManager's inspector fields.
        switch (bill.type)
        {
            case BillType.Personnel:
                billIcon.sprite = BillingManager.Instance.personnelIcon;
                break;
            case BillType.Energy:
                billIcon.sprite = BillingManager.Instance.energyIcon;
                break;
            case BillType.Taxes:
                billIcon.sprite = BillingManager.Instance.taxIcon;
                break;
            case BillType.Maintenance:
                billIcon.sprite = BillingManager.Instance.maintenanceIcon;
                break;
            default:
                billIcon.sprite = BillingManager.Instance.defaultIcon;
                break;
        }
    }

    void Update()
    {
        UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        // Uses the same stage-based fraction as GetProgress, so the bar and the text below
        // describe the same window.
        float progress = bill.GetProgress();
        timeBar.value = progress;

        int today = GameTimeManager.Instance.AbsoluteDay;
        int lateDays = today - bill.dueDay;

        // Salary rows show days elapsed rather than a countdown, matching the separate 30-day
        // salary scale in GetProgress.
        if (bill.label.Contains("Salary"))
        {
            timeLeftLabel.text = $"{lateDays} days unpaid";
        }
        else
        {
            switch (bill.stage)
            {
                case BillStage.Normal:
                    // 30 days late shows "60 days until +24%"; the percentage is fixed text and
                    // does not read billIncreasePercent.
                    int daysTo3Months = 90 - lateDays;
                    timeLeftLabel.text = $"{daysTo3Months} days until +24%";
                    break;

                case BillStage.Increased:
                    // 100 late days shows 265, counting toward the 365-day step in
                    // CheckBillsDaily.
                    int daysToFinalWarning = 365 - lateDays;
                    timeLeftLabel.text = $"{daysToFinalWarning} days until Final Warning";
                    break;

                case BillStage.FinalWarning:
                    // On entering the final warning, dueDay was moved to the deadline, so this
                    // counts down to it.
                    int daysLeft = bill.dueDay - today;
                    timeLeftLabel.text = $"{daysLeft} days until GAME OVER";
                    break;
            }
        }

        // Thresholds split the bar into thirds: 0.2 is green, 0.5 yellow and 0.8 red.
        if (progress < 0.33f)
            timeBar.fillRect.GetComponent<Image>().color = Color.green;
        else if (progress < 0.66f)
            timeBar.fillRect.GetComponent<Image>().color = Color.yellow;
        else
            timeBar.fillRect.GetComponent<Image>().color = Color.red;

        // This runs after the threshold colors, so in the final warning this brighter red always
        // replaces them.
        if (bill.stage == BillStage.FinalWarning)
            timeBar.fillRect.GetComponent<Image>().color = new Color(1, 0.2f, 0.2f);
    }
}

/*
 * Owns the game's bill list and the rules that age it. CreateMonthlyBills appends a salary bill
 * per paid person, one energy bill from accumulated use (then zeroes that tracker), a flat tax
 * bill and one maintenance bill per building, all due that day. It then tells the player and
 * refreshes the alert and the list panel. CheckBillsDaily walks the unpaid bills to lower the
 * general score, apply salary mood penalties and move each bill from Normal to Increased at 90
 * late days and to FinalWarning at 365. Entering FinalWarning resets the bill's due day to a short
 * deadline. PayBill marks a bill paid once the player can afford it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class BillingManager : MonoBehaviour
{
    public static BillingManager Instance;

    [System.Serializable]
    public class BuildingMaintenanceRate
    {
        public BuildingCategory category;
        [Tooltip("Monthly maintenance as a percent of building purchase cost. Example: 2.5 = 2.5% per month.")]
        public float monthlyPercent = 2f;
    }

    [Header("📄 Active Bills")]
    public List<Bill> activeBills = new List<Bill>();

    [Header("📊 General Score")]
    public float generalScore = 100;

    [Header("⚠ Penalties & Rules")]
    public float dailyUnpaidPenalty = 0.2f;
    public int salaryMoodPenalty = 5;

    /// <summary>
    /// A 1000-coin bill raised at 0.24 becomes 1240.
    /// </summary>
    public float billIncreasePercent = 0.24f;
    public int warningAfterMonths = 12; // 12 months
    /// <summary>
    /// Days from entering FinalWarning to the deadline; Bill.GetProgress also divides by this
    /// value.
    /// </summary>
    public int finalWarningDuration = 25;

    [Header("🔰 Bill Icons")]
    public Sprite personnelIcon;
    public Sprite energyIcon;
    public Sprite taxIcon;
    public Sprite maintenanceIcon;
    public Sprite defaultIcon;

    [Header("Building Maintenance")]
    [Tooltip("Maintenance bill scales with level. L1 = 1.0, L2 = 1 + this value, L3 = 1 + this value * 2.")]
    [Range(0f, 1f)]
    public float levelMaintenanceStep = 0.35f;
    [Tooltip("Minimum monthly maintenance cost for any building.")]
    public int minimumMaintenanceCoins = 25;
    /// <summary>
    /// Default rates; a category missing from this list falls back to 1% in GetMaintenancePercent.
    /// </summary>
    public List<BuildingMaintenanceRate> maintenanceRates = new List<BuildingMaintenanceRate>
    {
        new BuildingMaintenanceRate { category = BuildingCategory.Cage, monthlyPercent = 2.0f },
        new BuildingMaintenanceRate { category = BuildingCategory.RAS, monthlyPercent = 3.50f },
        new BuildingMaintenanceRate { category = BuildingCategory.PackagingUnit, monthlyPercent = 2.5f },
        new BuildingMaintenanceRate { category = BuildingCategory.Fridge, monthlyPercent = 2.0f },
        new BuildingMaintenanceRate { category = BuildingCategory.Storage, monthlyPercent = 1.5f },
        new BuildingMaintenanceRate { category = BuildingCategory.Office, monthlyPercent = 1.2f },
        new BuildingMaintenanceRate { category = BuildingCategory.Laboratory, monthlyPercent = 2.8f },
        new BuildingMaintenanceRate { category = BuildingCategory.Other, monthlyPercent = 1.0f }
    };

    private void Awake()
    {
        // A second instance destroys its own object, leaving the first as Instance.
        if (Instance == null) { Instance = this; }
        else Destroy(gameObject);
    }

    // ----------------------------------------
    // CREATE NEW BILLS (MONTHLY)
    // ----------------------------------------
    public void CreateMonthlyBills()
    {
        int today = GameTimeManager.Instance.AbsoluteDay;
        int createdCount = 0;

        // ---- PERSONNEL SALARIES ----
        if (PersonnelManager.Instance != null && PersonnelManager.Instance.allPersonnel != null)
        {
            foreach (var person in PersonnelManager.Instance.allPersonnel)
            {
                if (person == null) continue;
                if (person.salary <= 0) continue;

                // Salary bills are due on the day they are created, so they count as late from the
                // next day onward.
                Bill b = new Bill(
                    person.name + " Salary",
                    person.salary,
                    today,
                    dueDay: today,
                    type: BillType.Personnel
                )
                {
                    linkedPerson = person
                };

                activeBills.Add(b);
                createdCount++;
            }
        }

        // ---- ENERGY ----
        float energy = PlayerManager.Instance != null
            ? PlayerManager.Instance.totalEnergyConsumed
            : 0f;
        if (energy > 0)
        {
            // Costs 0.12 coin per unit consumed, rounded: 1250 units gives a 150-coin bill.
            int eCost = Mathf.RoundToInt(energy * 0.12f);
            activeBills.Add(new Bill("Energy Bill", eCost, today, today, BillType.Energy));
            createdCount++;
        }

        // Reset energy tracker after total usage is billed.
        if (PlayerManager.Instance != null)
        {
            // Zeroed even when nothing was billed, so each monthly bill covers only the use since
            // the last run.
            PlayerManager.Instance.totalEnergyConsumed = 0f;
        }

        // ---- TAXES ----
        int tax = 500;
        if (tax > 0)
        {
            // Taxes are a flat 500 coins every month, whatever the player's state.
            activeBills.Add(new Bill("Taxes", tax, today, today, BillType.Taxes));
            createdCount++;
        }

        // Maintenance bills are added after taxes and counted into the same total for the popup.
        createdCount += CreateBuildingMaintenanceBills(today);

        Debug.Log("Monthly bills created.");

        // ✅ SHOW POPUP IF ANY BILLS WERE CREATED
        if (createdCount > 0)
        {
            // A count of 1 gives "1 new bill" and a count of 3 gives "3 new bills".
            PromptsManager.Instance.CreateNewPrompt(
                $"You received {createdCount} new bill{(createdCount > 1 ? "s" : "")}. Check your Billing Panel!"
            );
        }

        // Notify UI system to update left buttons
        GameUIManager.Instance?.RefreshBillsAlert();
        // Passing true lets FindObjectOfType find inactive objects, so a closed billing panel is
        // rebuilt as well.
        FindObjectOfType<BillingListUI>(true)?.RefreshBills();
    }

    private int CreateBuildingMaintenanceBills(int today)
    {
        if (BuildingManager.Instance == null || BuildingManager.Instance.allBuildings == null)
            return 0;

        int count = 0;
        foreach (var building in BuildingManager.Instance.allBuildings)
        {
            if (building == null) continue;

            int monthlyMaintenance = CalculateMaintenanceCost(building);
            // A cost of 0 only comes from a building with no purchase cost; such a building gets
            // no bill.
            if (monthlyMaintenance <= 0) continue;

            var bill = new Bill(
                building.buildingName + " Maintenance",
                monthlyMaintenance,
                today,
                today,
                BillType.Maintenance
            )
            {
                customIcon = maintenanceIcon
            };

            activeBills.Add(bill);
            count++;
        }

        return count;
    }

    private int CalculateMaintenanceCost(Building building)
    {
        if (building == null) return 0;

        int baseCost = Mathf.Max(0, building.buildingCost);
        if (baseCost <= 0) return 0;

        float categoryPercent = GetMaintenancePercent(building.buildingType);
        // Level 1 or below gives 1; a negative step is treated as 0, so the cost never falls below
        // the level 1 amount.
        float levelMultiplier = 1f + ((Mathf.Max(0, building.level - 1)) * Mathf.Max(0f, levelMaintenanceStep));

        // A level 3 cage costing 8000 at 2% gives 8000 × 0.02 × 1.7 = 272.
        int finalCost = Mathf.RoundToInt(baseCost * (categoryPercent / 100f) * levelMultiplier);
        // Small results are raised to the minimum: a level 1 office costing 1000 at 1.2% comes to
        // 12, which is billed as 25.
        return Mathf.Max(minimumMaintenanceCoins, finalCost);
    }

    private float GetMaintenancePercent(BuildingCategory category)
    {
        if (maintenanceRates != null)
        {
            foreach (var rate in maintenanceRates)
            {
                if (rate != null && rate.category == category)
                {
                    // A negative percent becomes 0, which still ends in a bill at
                    // minimumMaintenanceCoins.
                    return Mathf.Max(0f, rate.monthlyPercent);
                }
            }
        }

        return 1f; // Safe default if setting is missing.
    }

    // ----------------------------------------
    // CLOSE BILL MANUALLY
    // ----------------------------------------
    public bool PayBill(string billId)
    {
        // Lookup by id; an unknown id and a bill already paid both return false with no change.
        Bill bill = activeBills.Find(b => b.id == billId);
        if (bill == null || bill.isPaid) return false;

        // There is no partial payment: the bill stays unpaid and in full, and BillUI keeps its
        // row.
        if (PlayerManager.Instance.currentMoney < bill.amount)
        {
            // NOT ENOUGH MONEY — DO NOT CREATE BILLING BAR
            Debug.LogWarning("⛔ Not enough money to pay bill!");

            return false;
        }

        // SUFFICIENT FUNDS → DEDUCT MONEY
        PlayerManager.Instance.SpendMoney(bill.amount);
        // Marked paid only after the money is spent; returning true is what makes BillUI destroy
        // its row.
        bill.isPaid = true;

        GameUIManager.Instance?.RefreshBillsAlert();

        Debug.Log($"💸 Paid bill: {bill.label} ({bill.amount} coins)");

        return true;
    }


    public void CheckBillsDaily()
    {
        int today = GameTimeManager.Instance.AbsoluteDay;

        foreach (var bill in activeBills)
        {
            if (bill.isPaid) continue;

            // Negative while the bill is before its due day, and again after a final warning moves
            // dueDay forward.
            int lateDays = today - bill.dueDay;

            // ❗ GENERAL SCORE PENALTY EVERY DAY
            generalScore -= dailyUnpaidPenalty;
            generalScore = Mathf.Max(0, generalScore);

            // ❗ SALARY MOOD PENALTY
            if (bill.label.Contains("Salary"))
            {
                // The bill's own person is used; stripping " Salary" from the label is the fallback
                // for a bill without one.
                string personName = bill.label.Replace(" Salary", "");
                // Find returns the first person whose name matches, so duplicate names resolve to
                // the earliest in the list.
                var p = bill.linkedPerson ?? PersonnelManager.Instance.allPersonnel.Find(x => x.name == personName);

                if (p != null)
                    PersonnelMoodSystem.Instance.ApplyUnpaidSalaryToPerson(p, salaryMoodPenalty);
            }

            // ❗ 3-MONTH PRICE INCREASE
            if (lateDays >= 90 && bill.stage == BillStage.Normal)
            {
                bill.amount = Mathf.RoundToInt(bill.amount * (1 + billIncreasePercent));
                bill.stage = BillStage.Increased;
                Debug.Log($"⚠ Bill increased +24% for being unpaid 3 months.");
            }

            // ❗ 12-MONTH FINAL WARNING
            if (lateDays >= 365 * 1 && bill.stage == BillStage.Increased)
            {
                bill.stage = BillStage.FinalWarning;
                // From here on dueDay is the deadline, which is why GetProgress and BillUI count
                // the warning from dueDay minus today.
                bill.dueDay = today + finalWarningDuration;

                Debug.Log("🛑 FINAL WARNING ISSUED — 25 days left!");
            }

            // ❗ GAME OVER
            if (bill.stage == BillStage.FinalWarning && today >= bill.dueDay)
            {
                Debug.LogError("💀 GAME OVER: Unpaid bills after final warning.");
            }
        }
    }

    private void TriggerFinalWarning(Bill bill)
    {
        int today = GameTimeManager.Instance.AbsoluteDay;

        if (!bill.warnedFinal)
        {
            bill.warnedFinal = true;
            bill.dueDay = today + finalWarningDuration;

            Debug.Log("🛑 FINAL WARNING — 25 days left!");
        }
        else
        {
            if (today >= bill.dueDay)
            {
                Debug.LogError("💀 GAME OVER — Unpaid bills.");
            }
        }
    }

    /// <summary>
    /// Stops at the first unpaid bill; an empty list returns false.
    /// </summary>
    public bool HasUnpaidBills()
    {
        foreach (var b in activeBills)
        {
            if (!b.isPaid)
                return true;
        }
        return false;
    }
}

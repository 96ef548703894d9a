/*
 * Holds the data for one payable bill and turns its lateness into a 0–1 fraction for a progress
 * bar. The window that fraction covers depends on the stage BillingManager has moved the bill
 * into. Salary bills use their own 30-day scale whatever their stage. Today's day is read from
 * GameTimeManager.
 */
using System;
using UnityEngine;

public enum BillType
{
    Personnel,
    Energy,
    Taxes,
    Maintenance,
    Other
}

[Serializable]
public class Bill
{
    public string id;
    public string label;
    public int amount;
    public int createdDay;
    public int dueDay;
    public bool isPaid;
    public bool increasedOnce = false;
    public bool warnedFinal = false;
    public BillStage stage = BillStage.Normal;
    public PersonnelData linkedPerson;
    public BillType type = BillType.Other;
    public Sprite customIcon;

    public Bill(string label, int amount, int createdDay, int dueDay, BillType type = BillType.Other)
    {
        // A fresh GUID per bill lets PayBill find the right bill even when several share a label.
        id = Guid.NewGuid().ToString();
        this.label = label;
        this.amount = amount;
        this.createdDay = createdDay;
        this.dueDay = dueDay;
        this.type = type;
    }

    public float GetProgress()
    {
        int today = GameTimeManager.Instance.AbsoluteDay;
        int lateDays = today - dueDay;

        // ✅ Salary bar should move daily until 30 missed days.
        // Use a fixed cap of 30 so the bar starts filling right after salary day.
        if (label.Contains("Salary"))
        {
            // 15 days late gives 0.5; on or before the due day lateDays is 0 or less, which clamps
            // to 0.
            return Mathf.Clamp01(lateDays / 30f);
        }

        if (stage == BillStage.Normal)
        {
            // 45 days late gives 0.5, and the bar is full at day 90, when the daily check raises
            // the bill.
            return Mathf.Clamp01(lateDays / 90f);
        }

        if (stage == BillStage.Increased)
        {
            // Counts from day 90 up to day 365, so 227 late days gives 137/275, about 0.5.
            return Mathf.Clamp01((lateDays - 90) / (float)(365 - 90));
        }

        // FINAL WARNING
        if (stage == BillStage.FinalWarning)
        {
            // In this stage dueDay is the deadline set when the warning began; with 25 days and 10
            // left, (25-10)/25 = 0.6. This divides by finalWarningDuration, so it must stay above
            // zero.
            int warningDuration = BillingManager.Instance.finalWarningDuration;
            return Mathf.Clamp01(
                (warningDuration - (dueDay - today)) / (float)warningDuration
            );
        }

        return 0f;
    }
}

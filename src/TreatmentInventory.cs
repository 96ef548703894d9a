/*
 * Keeps the stock of treatment supplies and rented vaccination service days behind one static
 * Instance, which the first copy claims and later copies destroy themselves against. Add and Rent
 * raise stock, Consume lowers it only when enough is held, and GetAmount and CanVaccinateToday
 * read it. Separately, a per-cage flag marks whether a cage's tarpaulin is busy, without touching
 * tarpaulinCount. It is registered for daily simulation, but its SimulateDay does nothing, so
 * rented days only fall through Consume.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreatmentInventory : MonoBehaviour, ISimulatable
{
    public static TreatmentInventory Instance;

    [Header("🧪 CONSUMABLES")]
    public int tarpaulinCount;
    public int hydrogenPeroxideMl;
    public int formalinMl;
    public int vaccines;

    [Header("🏗 RENTED SERVICES (DAYS LEFT)")]
    public int vaccinationMachineDays;
    public int vaccinationCrewDays;

    void Awake()
    {
        if (Instance == null) Instance = this;
        else Destroy(gameObject);
    }

    void Start()
    {
        GameTimeManager.Instance.RegisterSimulatable(this);
    }

    // ============================================================
    // 🔥 ADD (BOUGHT ITEM)
    // ============================================================
    public void Add(ItemKind kind, int amount)
    {
        // Kinds outside these six are ignored, and bought machine or crew units add days.
        switch (kind)
        {
            case ItemKind.Treatment_Tarpaulin:
                tarpaulinCount += amount;
                break;

            case ItemKind.Hydrogen_Peroxide_Bath:
                hydrogenPeroxideMl += amount;
                break;

            case ItemKind.Formalin_Bath:
                formalinMl += amount;
                break;

            case ItemKind.Vaccines:
                vaccines += amount;
                break;

            case ItemKind.Vaccination_Machine:
                vaccinationMachineDays += amount;
                break;

            case ItemKind.Vaccination_Crew:
                vaccinationCrewDays += amount;
                break;
        }
    }

    // ============================================================
    // 🔥 RENT (TIME-BASED)
    // ============================================================
    public void Rent(ItemKind kind, int days)
    {
        // At least one day, so Rent(kind, 0) still adds 1; only the two service kinds are
        // affected.
        int safeDays = Mathf.Max(1, days);

        switch (kind)
        {
            case ItemKind.Vaccination_Machine:
                vaccinationMachineDays += safeDays;
                break;

            case ItemKind.Vaccination_Crew:
                vaccinationCrewDays += safeDays;
                break;
        }
    }

    // ============================================================
    // 🔥 CONSUME
    // ============================================================
    public bool Consume(ItemKind kind, int amount)
    {
        // All or nothing: with 100 ml of formalin, Consume(Formalin_Bath, 150) returns false and
        // leaves 100.
        switch (kind)
        {
            case ItemKind.Treatment_Tarpaulin:
                if (tarpaulinCount < amount) return false;
                tarpaulinCount -= amount;
                return true;

            case ItemKind.Hydrogen_Peroxide_Bath:
                if (hydrogenPeroxideMl < amount) return false;
                hydrogenPeroxideMl -= amount;
                return true;

            case ItemKind.Formalin_Bath:
                if (formalinMl < amount) return false;
                formalinMl -= amount;
                return true;

            case ItemKind.Vaccines:
                if (vaccines < amount) return false;
                vaccines -= amount;
                return true;

            case ItemKind.Vaccination_Machine:
                if (vaccinationMachineDays < amount) return false;
                vaccinationMachineDays -= amount;
                return true;

            case ItemKind.Vaccination_Crew:
                if (vaccinationCrewDays < amount) return false;
                vaccinationCrewDays -= amount;
                return true;
        }

        // Unlisted kinds consume nothing and report failure.
        return false;
    }

    // ============================================================
    // 🔥 QUERY (UI + PREVIEW)
    // ============================================================
    public int GetAmount(ItemKind kind)
    {
        switch (kind)
        {
            case ItemKind.Treatment_Tarpaulin: return tarpaulinCount;
            case ItemKind.Hydrogen_Peroxide_Bath: return hydrogenPeroxideMl;
            case ItemKind.Formalin_Bath: return formalinMl;
            case ItemKind.Vaccines: return vaccines;
            case ItemKind.Vaccination_Machine: return vaccinationMachineDays;
            case ItemKind.Vaccination_Crew: return vaccinationCrewDays;
        }

        // Unlisted kinds read as 0.
        return 0;
    }

    /// <summary>
    /// Only checks and takes nothing; each rented service needs at least one day left.
    /// </summary>
    public bool CanVaccinateToday(int requiredVaccines)
    {
        return vaccines >= requiredVaccines &&
               vaccinationMachineDays > 0 &&
               vaccinationCrewDays > 0;
    }

    /// <summary>
    /// An entry is added on a cage's first reservation and never removed; a release only sets it to
    /// false.
    /// </summary>
    private Dictionary<Building,bool> tarpaulinInUse =
        new Dictionary<Building,bool>();

    public bool IsTarpaulinBusy(Building cage)
    {
        // A cage that was never reserved reads as free.
        return tarpaulinInUse.TryGetValue(cage, out bool busy) && busy;
    }

    public void ReserveTarpaulin(Building cage)
    {
        // Reserving twice is harmless, and this neither checks nor changes tarpaulinCount.
        tarpaulinInUse[cage] = true;
    }

    public void ReleaseTarpaulin(Building cage)
    {
        if (tarpaulinInUse.ContainsKey(cage))
            tarpaulinInUse[cage] = false;
    }

    public void SimulateDay()
    {
        // Inventory doesn't need daily simulation
    }
}

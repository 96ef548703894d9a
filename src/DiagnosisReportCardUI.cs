/*
 * Shows one diagnosis report as a card and lets the player spend inventory on treatment or
 * vaccination for the diagnosed cage. Setup registers the card in a static dictionary keyed by lab
 * and cage, replacing any older card for that pair. It then looks up the treatment and fills in
 * the text. Refresh rebuilds the requirement slots and rechecks both buttons against
 * TreatmentInventory, and RefreshAll does this for every registered card. Applying treatment or
 * vaccination uses up items, adds stress or immunity to each target's fish, and adds a
 * greenhouse-gas cost to PlayerManager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class DiagnosisReportCardUI : MonoBehaviour
{
    /// <summary>
    /// Bath amounts are divided by this for display and GHG. For example, 2,500,000 becomes 2.5 m3.
    /// </summary>
    private const float MlPerCubicMeter = 1000000f;

    [Header("🧾 Report Text")]
    public TMP_Text cageText;
    public TMP_Text diagnosisText;
    public TMP_Text severityText;
    public TMP_Text recommendationText;
    public TMP_Text dateText;

    [Header("🧪 Treatment UI")]
    public Transform treatmentSlotsContainer;
    public GameObject treatmentSlotPrefab;
    public Button applyTreatmentButton;
    public Button vaccinateButton;
    public Button discardButton;

    [Header("🖼 Treatment Icons")]
    public Sprite tarpaulinSprite;
    public Sprite hydrogenSprite;
    public Sprite formalinSprite;

    private DiagnosisResult result;
    /// <summary>
    /// This can be null, which leaves the slots empty and hides the apply button.
    /// </summary>
    private TreatmentDefinition treatment;
    /// <summary>
    /// This is the key the card is registered under. It stays empty until Setup runs, and Discard
    /// and OnDestroy check it before touching the registry.
    /// </summary>
    private string reportKey;

    // Treatment impact tuning
    private const float STRESS_TARPAULIN = 0.10f;
    /// <summary>
    /// Stress values are fractions that add up per requirement. The prompt multiplies by 100, so
    /// tarpaulin plus hydrogen shows as +18%.
    /// </summary>
    private const float STRESS_HYDROGEN = 0.08f;
    private const float STRESS_FORMALIN = 0.05f;

    // GHG tuning
    // Tarpaulin/net deployment: physical material use per cage.
    private const float GHG_TARPAULIN_DEPLOY = 2f;
    // Chemicals are counted by liquid volume poured into the bath.
    private const float GHG_HYDROGEN_PER_M3 = 0.35f;
    /// <summary>
    /// These are per-cubic-metre factors. For example, a 500,000 ml hydrogen bath adds 0.5 × 0.35 =
    /// 0.175.
    /// </summary>
    private const float GHG_FORMALIN_PER_M3 = 0.55f;
    // Vaccination adds a direct per-dose material/process cost.
    private const float GHG_VACCINE_PER_DOSE = 0.0002f;
    // Use machines and crew when vaccinating fish
    private const float GHG_VACCINATION_MACHINE_PER_USE = 1.5f;
    /// <summary>
    /// Machine and crew costs are flat per vaccination and are added once, whatever the dose count.
    /// </summary>
    private const float GHG_VACCINATION_CREW_PER_USE = 0.6f;

    public void Setup(DiagnosisResult r)
    {
        reportKey = BuildReportKey(r.lab, r.cage);

        // Keep only the newest report for this lab + cage pair.
        if (activeReports.TryGetValue(reportKey, out DiagnosisReportCardUI existing))
        {
            // Destroy is deferred, so the replaced card's OnDestroy runs after this card has taken
            // the key. Its identity check then stops it from removing this card's entry.
            Destroy(existing.gameObject);
        }

        activeReports[reportKey] = this;

        result = r;
        treatment = TreatmentResolver.GetTreatment(r.type, r.cage);

        dateText.text = "Report created: Day " + GameTimeManager.Instance.Day + " / " + GameTimeManager.Instance.Month + " / " + GameTimeManager.Instance.Year;
        cageText.text = r.cage.buildingName;
        diagnosisText.text = r.type.ToString();
        severityText.text = r.severity.ToString();
        recommendationText.text = r.recommendation;

        discardButton.onClick.RemoveAllListeners();
        discardButton.onClick.AddListener(Discard);

        
        // The vaccinate button is wired here, while the apply button is rewired on every
        // UpdateApplyButton call.
        vaccinateButton.onClick.RemoveAllListeners();
        vaccinateButton.onClick.AddListener(ApplyVaccination);

        // This runs last because slots and buttons depend on result and treatment being set.
        Refresh();
    }

    public void Refresh()
    {
        BuildTreatmentSlots();
        UpdateApplyButton();
        UpdateVaccinateButton();
    }

    void BuildTreatmentSlots()
    {
        // Always wipe
        foreach (Transform child in treatmentSlotsContainer)
        {
            Destroy(child.gameObject);
        }

        // If no treatment, show nothing
        if (treatment == null)
        {
            return;
        }

        // Build slots WITHOUT showing anything else
        foreach (var req in treatment.requirements)
        {
            Sprite icon = null;

            switch (req.kind)
            {
                case ItemKind.Treatment_Tarpaulin: icon = tarpaulinSprite; break;
                case ItemKind.Hydrogen_Peroxide_Bath: icon = hydrogenSprite; break;
                case ItemKind.Formalin_Bath: icon = formalinSprite; break;
            }

            // Requirements of any other kind get no slot, though CanApplyTreatment still counts
            // them.
            if (icon == null)
            {
                continue;
            }

            GameObject slotObj = Instantiate(treatmentSlotPrefab, treatmentSlotsContainer);
            TreatmentSlotUI slot = slotObj.GetComponent<TreatmentSlotUI>();

            int have = TreatmentInventory.Instance.GetAmount(req.kind);
            bool fulfilled = have >= req.amount;

            if (req.kind == ItemKind.Hydrogen_Peroxide_Bath || req.kind == ItemKind.Formalin_Bath)
            {
                // The float division keeps fractions. For example, 1,500,000 of 2,000,000 ml shows
                // as "1.5 / 2 m3".
                float haveM3 = have / MlPerCubicMeter;
                float reqM3 = req.amount / MlPerCubicMeter;
                string formatted = haveM3.ToString("0.##") + " / " + reqM3.ToString("0.##") + " m3";

                slot.SetupFormatted(
                    icon,
                    EnumDisplayUtils.ToDisplayName(req.kind),
                    formatted,
                    fulfilled
                );
            }
            else
            {
                slot.Setup(
                    icon,
                    EnumDisplayUtils.ToDisplayName(req.kind),
                    have,
                    req.amount
                );
            }
        }
    }

    void UpdateApplyButton()
    {
        if (applyTreatmentButton == null) return;

        // Hide button entirely for nutritional issues
        bool showButton = !(result != null && result.type == DiagnosisType.Nutritional)
                          && treatment != null;

        // Hiding the button rather than just disabling it removes it from view for nutritional
        // reports and reports with no treatment.
        applyTreatmentButton.gameObject.SetActive(showButton);

        if (!showButton) return;

        // Listeners are reset on each call, so repeated refreshes never stack handlers.
        applyTreatmentButton.onClick.RemoveAllListeners();
        applyTreatmentButton.interactable = CanApplyTreatment();
        applyTreatmentButton.onClick.AddListener(ApplyTreatment);
    }

    bool CanApplyTreatment()
    {
        // Nutritional issues cannot be treated
        if (result != null && result.type == DiagnosisType.Nutritional)
        {
            return false;
        }

        if (treatment == null)
        {
            return false;
        }

        // This returns false at the first requirement that is short in stock. For a tarpaulin
        // requirement, it also fails when a tarpaulin is already reserved for this cage.
        foreach (var req in treatment.requirements)
        {
            if (req.kind == ItemKind.Treatment_Tarpaulin &&
                TreatmentInventory.Instance.IsTarpaulinBusy(result.cage))
            {
                return false;
            }

            int have = TreatmentInventory.Instance.GetAmount(req.kind);

            if (have < req.amount)
            {
                return false;
            }
        }

        return true;
    }

    void ApplyTreatment()
    {
        // Guard: never allow treatment for nutritional issues
        if (result != null && result.type == DiagnosisType.Nutritional)
        {
            return;
        }

        // This is checked again because inventory may have changed since the button was last
        // evaluated.
        if (!CanApplyTreatment())
        {
            return;
        }

        float totalStressPercent = 0f;
        float totalGhg = 0f;

        foreach (var req in treatment.requirements)
        {
            // Non-consumable items are not deducted. A tarpaulin is reserved for the cage below
            // instead.
            if (req.consumable)
            {
                TreatmentInventory.Instance.Consume(req.kind, req.amount);
            }

            // Apply stress per treatment type
            if (req.kind == ItemKind.Treatment_Tarpaulin)
            {
                TreatmentInventory.Instance.ReserveTarpaulin(result.cage);
                totalStressPercent += STRESS_TARPAULIN;
                totalGhg += GHG_TARPAULIN_DEPLOY;
            }

            if (req.kind == ItemKind.Hydrogen_Peroxide_Bath)
            {
                totalStressPercent += STRESS_HYDROGEN;
                totalGhg += (req.amount / MlPerCubicMeter) * GHG_HYDROGEN_PER_M3;
            }

            if (req.kind == ItemKind.Formalin_Bath)
            {
                totalStressPercent += STRESS_FORMALIN;
                totalGhg += (req.amount / MlPerCubicMeter) * GHG_FORMALIN_PER_M3;
            }
        }

        if (totalGhg > 0f)
        {
            PlayerManager.Instance?.AddGHG(totalGhg);
        }

        foreach (var tracker in result.targets)
        {
            if (tracker == null) continue;

            // Every non-null target starts treatment, but stress is added only where a
            // FishPackSimulator is present.
            tracker.BeginTreatment(treatment.durationDays);

            FishPackSimulator fish = tracker.GetComponent<FishPackSimulator>();
            if (fish != null && totalStressPercent > 0f)
            {
                fish.AddStressPercent(totalStressPercent);
            }
        }

        PromptsManager.Instance.CreateNewPrompt(
            "Treatment started on " + result.cage.buildingName +
            " (+" + (totalStressPercent * 100f).ToString("0") + "% stress)."
        );

        // This rechecks the button against the spent stock and the new tarpaulin reservation.
        UpdateApplyButton();
    }

    void UpdateVaccinateButton()
    {
        vaccinateButton.interactable = CanVaccinate();
    }

    /// <summary>
    /// Vaccination needs one vaccine per live fish in each unvaccinated pack, plus at least one
    /// machine and one crew. A zero dose count disables the button, for example when everyone is
    /// already vaccinated.
    /// </summary>
    bool CanVaccinate()
    {
        if (result == null || result.targets == null)
        {
            return false;
        }

        int requiredDoses = GetRequiredVaccineDoses();
        if (requiredDoses <= 0)
        {
            return false;
        }

        if (TreatmentInventory.Instance.GetAmount(ItemKind.Vaccines) < requiredDoses)
        {
            return false;
        }

        // Vaccination cost: one machine and crew required
        if (TreatmentInventory.Instance.GetAmount(ItemKind.Vaccination_Machine) <= 0)
        {
            return false;
        }
        if (TreatmentInventory.Instance.GetAmount(ItemKind.Vaccination_Crew) <= 0)
        {
            return false;
        }

        return true;
    }

    void ApplyVaccination()
    {
        if (!CanVaccinate())
        {
            return;
        }

        int requiredDoses = GetRequiredVaccineDoses();
        if (requiredDoses <= 0)
        {
            PromptsManager.Instance.CreateNewPrompt("All fish in this report are already vaccinated.");
            vaccinateButton.interactable = false;
            return;
        }

        // Consume vaccines, machine, and crew
        bool vaccinesConsumed = TreatmentInventory.Instance.Consume(ItemKind.Vaccines, requiredDoses);
        bool machineConsumed = TreatmentInventory.Instance.Consume(ItemKind.Vaccination_Machine, 1);
        bool crewConsumed = TreatmentInventory.Instance.Consume(ItemKind.Vaccination_Crew, 1);

        // If any Consume fails, the method stops before immunity or GHG is applied, and Refresh
        // redraws the card.
        if (!vaccinesConsumed || !machineConsumed || !crewConsumed)
        {
            PromptsManager.Instance.CreateNewPrompt("Vaccination failed: missing vaccines, machine, or crew.");
            Refresh();
            return;
        }

        // Apply immunity to all fish
        foreach (var tracker in result.targets)
        {
            // This uses the same skip rules as GetRequiredVaccineDoses, so immunity goes exactly
            // to the packs whose doses were paid for.
            if (tracker == null || tracker.isVaccinated)
            {
                continue;
            }

            FishPackSimulator fish = tracker.GetComponent<FishPackSimulator>();
            if (fish == null)
            {
                continue;
            }

            if (fish.GetAliveFishCount() <= 0)
            {
                continue;
            }

            // The 365 matches the duration given in the prompt below.
            tracker.Vaccinate(365);
        }

        // Example: 1,200 doses give 0.24 + 1.5 + 0.6 = 2.34.
        float ghgUsed = (requiredDoses * GHG_VACCINE_PER_DOSE)
                        + GHG_VACCINATION_MACHINE_PER_USE
                        + GHG_VACCINATION_CREW_PER_USE;
        if (ghgUsed > 0f)
        {
            PlayerManager.Instance?.AddGHG(ghgUsed);
        }

        PromptsManager.Instance.CreateNewPrompt(
            "Fish are vaccinated for 365 days"
        );

        vaccinateButton.interactable = false;
    }

    /// <summary>
    /// The total counts live fish in unvaccinated packs that have a FishPackSimulator. For example,
    /// packs with 300 and 0 alive plus a vaccinated pack of 500 give 300.
    /// </summary>
    int GetRequiredVaccineDoses()
    {
        if (result == null || result.targets == null)
        {
            return 0;
        }

        int doses = 0;

        foreach (var tracker in result.targets)
        {
            if (tracker == null || tracker.isVaccinated)
            {
                continue;
            }

            FishPackSimulator fish = tracker.GetComponent<FishPackSimulator>();
            if (fish == null)
            {
                continue;
            }

            int aliveCount = fish.GetAliveFishCount();
            if (aliveCount > 0)
            {
                doses += aliveCount;
            }
        }

        return doses;
    }

    void Discard()
    {
        if (!string.IsNullOrEmpty(reportKey))
        {
            activeReports.Remove(reportKey);
        }

        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // The identity check leaves the entry alone when a newer card has taken over the key.
        if (!string.IsNullOrEmpty(reportKey) &&
            activeReports.TryGetValue(reportKey, out DiagnosisReportCardUI current) &&
            current == this)
        {
            activeReports.Remove(reportKey);
        }
    }

    public static void RemoveReportForCage(Building cage)
    {
        if (cage == null)
        {
            return;
        }

        // Keys are gathered first and removed after the loop, because a Dictionary cannot change
        // while it is being enumerated. This clears the cage's reports from every lab.
        List<string> keysToRemove = new List<string>();

        foreach (KeyValuePair<string, DiagnosisReportCardUI> pair in activeReports)
        {
            DiagnosisReportCardUI report = pair.Value;
            if (report == null)
            {
                continue;
            }

            if (report.result != null && report.result.cage == cage)
            {
                Destroy(report.gameObject);
                keysToRemove.Add(pair.Key);
            }
        }

        for (int i = 0; i < keysToRemove.Count; i++)
        {
            activeReports.Remove(keysToRemove[i]);
        }
    }

    public static void RefreshAll()
    {
        foreach (DiagnosisReportCardUI report in activeReports.Values)
        {
            // The null check also skips cards Unity has destroyed but that are still in the
            // registry.
            if (report != null)
            {
                report.Refresh();
            }
        }
    }

    public bool IsForLab(Building lab)
    {
        if (result == null) return false;
        return result.lab == lab;
    }

    /// <summary>
    /// This produces keys such as "12:34", with 0 standing in for a missing lab or cage.
    /// </summary>
    private static string BuildReportKey(Building lab, Building cage)
    {
        int labId = lab != null ? lab.GetInstanceID() : 0;
        int cageId = cage != null ? cage.GetInstanceID() : 0;
        return labId + ":" + cageId;
    }

    /// <summary>
    /// This registry is shared by all report cards and holds at most one card per lab and cage
    /// pair.
    /// </summary>
    private static Dictionary<string, DiagnosisReportCardUI> activeReports = new Dictionary<string, DiagnosisReportCardUI>();
}

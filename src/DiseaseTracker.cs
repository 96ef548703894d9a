/*
 * Runs one fish pack's disease cycle through one EvaluateDay call per simulated day, acting on the
 * FishPackSimulator on the same GameObject. Each day takes one branch in priority order: RAS
 * clears any disease or treatment, treatment only counts down, sickness advances, and health runs
 * the risk checks. Those checks keep streaks of bad temperature, overcrowding and hunger days, and
 * each streak starts its own disease type. A sick pack becomes diagnosable on day 2, steps up in
 * severity, and takes the DiseaseBalance row's stress, growth loss and mortality each day until
 * Cure or a finished treatment resets it.
 */
using UnityEngine;

public class DiseaseTracker : MonoBehaviour
{
    // ============================================================
    // DISEASE STATE
    // ============================================================

    [Header("🦠 Current Disease")]
    public DiseaseType activeDisease = DiseaseType.None;

    public DiseaseSeverity severity = DiseaseSeverity.Mild;

    public int diseaseDays = 0;

    // ============================================================
    // VACCINATION STATE
    // ============================================================

    [Header("💉 Vaccination")]
    public bool isVaccinated;
    /// <summary>
    /// Counts down on RAS days and on healthy days elsewhere; sick or treated days outside RAS
    /// leave it untouched.
    /// </summary>
    public int vaccinationDaysRemaining;

    [Header("⚠️ State")]
    public bool alertPhase;
    public bool diagnosable;
    public bool diagnosisReported;

    /// <summary>
    /// Streaks of consecutive days: a good day (for recoveredFeedingDays, an underfed day) resets
    /// one to 0, and Cure clears all four.
    /// </summary>
    private int tempBadDays;
    private int overcrowdedDays;
    private int underfedDays;
    private int recoveredFeedingDays;
    /// <summary>
    /// While this is true the disease is frozen: there are no daily effects and no progression
    /// until the treatment countdown ends. Serialized, so a pack split off a treated one (Instantiate
    /// copies serialized fields) keeps the treatment and the cage it began in.
    /// </summary>
    [SerializeField] private bool underTreatment = false;
    [SerializeField] private int treatmentDaysRemaining = 0;
    /// <summary>
    /// Set from currentBuilding in BeginTreatment, so it may be null; FinishTreatment uses it to
    /// release the tarpaulin and drop the report.
    /// </summary>
    [SerializeField] private Building treatedCage;

    private FishPackSimulator fish;

    // ============================================================
    // CONSTANTS (Balance Tables)
    // ============================================================

    const float VACCINATION_STRESS = 0.06f; // +6% stress


    // ============================================================
    // LIFECYCLE
    // ============================================================

    void Awake()
    {
        // Found once here; the risk checks and daily effects use it without a null check, so the
        // pack must carry a FishPackSimulator.
        fish = GetComponent<FishPackSimulator>();
    }

    // ============================================================
    // DAILY VETERINARY LOGIC
    // ============================================================

    public void EvaluateDay()
    {
        // 🔥 RAS ROOM: global suppression
        if (IsInRAS())
        {
            AdvanceVaccination();

            if (activeDisease != DiseaseType.None || underTreatment)
            {
                // FinishTreatment and Cure leave the countdown as it is, so it is zeroed here.
                treatmentDaysRemaining = 0;
                // A treatment ends through FinishTreatment, which also releases the tarpaulin and
                // removes the report.
                if (underTreatment)
                    FinishTreatment();
                else
                    Cure();
            }

            // Returning here skips the risk checks, so a healthy pack's bad-day streaks neither
            // grow nor reset while it is in RAS.
            return;
        }

        // 🩺 TREATMENT SUPPRESSION (CAGES)
        if (underTreatment)
        {
            AdvanceTreatment();
            // The disease is frozen: diseaseDays, severity and the vaccination countdown all wait
            // until the treatment ends.
            return;
        }

        // 🔥 ALWAYS advance disease FIRST
        if (activeDisease != DiseaseType.None)
        {
            AdvanceDisease();
            return;
        }

        // 🟡 Vaccination only counts down for healthy fish
        AdvanceVaccination();

        // Healthy fish can still become sick
        EvaluateTemperature();
        EvaluateOvercrowding();
        EvaluateFeeding();
    }

    // ============================================================
    // VACCINATION
    // ============================================================

    void AdvanceVaccination()
    {
        if (!isVaccinated) return;

        // Vaccinate(3) on a healthy pack: the next three days leave 2, 1 and 0, so it expires on
        // the third day, before that day's risk checks run unprotected.
        vaccinationDaysRemaining--;

        if (vaccinationDaysRemaining <= 0)
        {
            isVaccinated = false;
            vaccinationDaysRemaining = 0;
            Debug.Log("💉 Vaccination expired");
        }
    }

    public void Vaccinate(int days)
    {
        isVaccinated = true;
        // Replaces any days left instead of adding to them; a value of 0 or less lapses at the
        // next countdown.
        vaccinationDaysRemaining = days;

        if (fish != null)
            fish.AddStressPercent(VACCINATION_STRESS);

        Debug.Log($"Fish vaccinated for {days} days (+6% stress)");
    }

    // ============================================================
    // RISK EVALUATORS
    // ============================================================

    void EvaluateTemperature()
    {
        if (isVaccinated) return;

        float temp = GameTimeManager.Instance.CurrentTemperature;

        // A temperature exactly at the minimum or maximum counts as a good day.
        bool bad = temp < fish.optimalTemperatureMin ||
                   temp > fish.optimalTemperatureMax;

        tempBadDays = bad ? tempBadDays + 1 : 0;

        // Three bad days in a row start Bacterial on the third; one good day in between restarts
        // the count.
        if (tempBadDays >= 3)
            StartDisease(DiseaseType.Bacterial);
    }

    void EvaluateOvercrowding()
    {
        if (isVaccinated) return;

        float biomass = fish.GetTotalBiomassKg();

        // fallback
        float capacity = fish.cageCapacityKg;

        // 🔥 USE BUILDING CAPACITY IF AVAILABLE
        if (fish.currentBuilding != null)
        {
            capacity = fish.currentBuilding.GetCageCapacityKg();
        }

        bool over = biomass > capacity;

        overcrowdedDays = over ? overcrowdedDays + 1 : 0;

        // Biomass must strictly exceed capacity for four days in a row to start Parasitic; a
        // building's capacity overrides the pack's own cageCapacityKg.
        if (overcrowdedDays >= 4)
            StartDisease(DiseaseType.Parasitic);
    }

    void EvaluateFeeding()
    {
        // There is no vaccination check here: average hunger above 0.65 for three days starts
        // Nutritional even in a vaccinated pack, which StartDisease allows.
        bool hungry = fish.GetAverageHunger() > 0.65f;

        underfedDays = hungry ? underfedDays + 1 : 0;

        if (underfedDays >= 3)
            StartDisease(DiseaseType.Nutritional);
    }

    // ============================================================
    // DISEASE LOGIC
    // ============================================================

    void StartDisease(DiseaseType type)
    {
        if (IsInRAS()) return;
        if (isVaccinated && type != DiseaseType.Nutritional) return;
        if (activeDisease != DiseaseType.None) return;

        activeDisease = type;
        // The onset day counts as day 1 but gets no effects; AdvanceDisease starts with the next
        // day.
        diseaseDays = 1;
        severity = DiseaseSeverity.Mild;
        alertPhase = false;
        diagnosable = false;
        diagnosisReported = false;
        recoveredFeedingDays = 0;

        Debug.Log($"🦠 Disease started: {type}");
    }

    void AdvanceDisease()
    {
        if (activeDisease == DiseaseType.Nutritional)
        {
            // Recovery needs hunger at or below 0.45, lower than the 0.65 onset line, so a pack at
            // 0.5 makes no recovery progress; with no simulator the day counts as fed.
            bool stillUnderfed = fish != null && fish.GetAverageHunger() > 0.45f;
            recoveredFeedingDays = stillUnderfed ? 0 : recoveredFeedingDays + 1;

            // Two fed days in a row cure before diseaseDays moves, so the curing day applies no
            // effects.
            if (recoveredFeedingDays >= 2)
            {
                Cure();
                return;
            }
        }

        diseaseDays++;

        // Enter alert phase at day 2
        if (diseaseDays == 2)
        {
            alertPhase = true;
            diagnosable = true;
        }

        // Optional severity escalation
        if (diseaseDays > 6 && severity == DiseaseSeverity.Mild)
            severity = DiseaseSeverity.Moderate;

        // These day checks run before the table lookup, so a severity set here applies the same
        // day, while the table step at the end of ApplyDailyDiseaseEffects applies from the next
        // day. Nutritional example: day 6 ends Moderate (6 >= 6), and day 8 ends Severe (8 >= 8).
        if (diseaseDays > 10)
            severity = DiseaseSeverity.Severe;


        ApplyDailyDiseaseEffects(); // per-cage simulation
    }



    void ApplyDiseasePressure()
    {
        if (severity == DiseaseSeverity.Mild)
            return;

        float pressure =
            severity == DiseaseSeverity.Moderate ? 0.03f :
            0.07f;

        fish.AddStressPercent(pressure);
    }

    public void BeginTreatment(int days)
    {
        if (activeDisease == DiseaseType.None) return;

        underTreatment = true;
        // A countdown of 2 reaches 0 on the second EvaluateDay after this call, where
        // FinishTreatment cures the pack; 0 or less ends it on the first.
        treatmentDaysRemaining = days;
        treatedCage = fish.currentBuilding;

        Debug.Log("🧪 Treatment started");
    }

    void AdvanceTreatment()
    {
        treatmentDaysRemaining--;

        if (treatmentDaysRemaining <= 0)
        {
            FinishTreatment();
        }
    }

    void FinishTreatment()
    {
        underTreatment = false;
        // Cure resets only the disease state, so underTreatment must be cleared here or the pack
        // stays frozen.
        Cure();

        // ------------------------------------------------------------
        // CLEANUP: release tarpaulin + remove diagnosis report
        // ------------------------------------------------------------
        if (treatedCage != null)
        {
            // Releases the tarpaulin for the cage the treatment began in, even if the group has
            // moved since.
            TreatmentInventory.Instance?.ReleaseTarpaulin(treatedCage);
            DiagnosisReportCardUI.RemoveReportForCage(treatedCage);
        }

        Debug.Log("✅ Treatment finished");
    }


    public bool CanBeDiagnosed()
    {
        return diagnosable && activeDisease != DiseaseType.None;
    }


    /// <summary>
    /// Leaves the vaccination and treatment fields alone; a treated pack should end through
    /// FinishTreatment so its tarpaulin and report are handled.
    /// </summary>
    public void Cure()
    {
        activeDisease = DiseaseType.None;
        diseaseDays = 0;
        severity = DiseaseSeverity.Mild;
        alertPhase = false;
        diagnosable = false;
        diagnosisReported = false;

        // ✅ RESET CAUSAL ACCUMULATORS
        tempBadDays = 0;
        overcrowdedDays = 0;
        underfedDays = 0;
        recoveredFeedingDays = 0;

        Debug.Log("🧬 Disease cured");
    }

    void ApplyDailyDiseaseEffects()
    {
        // Table has no None row, so a healthy pack must stop here.
        if (activeDisease == DiseaseType.None) return;

        var stats = DiseaseBalance.Table[activeDisease][severity];

        // Apply stress
        fish.ApplyDiseaseStress(stats.stressPerDay);

        // Apply growth loss
        fish.ApplyDiseaseGrowthLoss(stats.growthLossPerDay);

        // Apply mortality once per biological day
        fish.ApplyDiseaseMortality(stats.mortalityRate);

        // ---------------------------
        // CHECK FOR SEVERITY ESCALATION
        // ---------------------------
        if (diseaseDays >= stats.daysToNextStage)
        {
            ProgressSeverity();
        }
    }

    void ProgressSeverity()
    {
        // Mild → Moderate → Severe

        if (severity == DiseaseSeverity.Mild)
        {
            severity = DiseaseSeverity.Moderate;
            return;
        }

        if (severity == DiseaseSeverity.Moderate)
        {
            severity = DiseaseSeverity.Severe;
            return;
        }

        // When already Severe → nothing changes
    }

    public void TryStartDiseaseFromEvent(DiseaseType type)
    {
        // RAS always blocks new disease
        if (IsInRAS())
            return;

        // Already sick → no double infection
        if (activeDisease != DiseaseType.None)
            return;

        // 🔥 VACCINE RULE (but nutritional cases are exempt)
        if (isVaccinated && type != DiseaseType.Nutritional)
            return;

        activeDisease = type;
        diseaseDays = 1;
        severity = DiseaseSeverity.Mild;

        alertPhase = false;
        diagnosable = false;
        diagnosisReported = false;

        Debug.Log($"🦠 Disease started from event: {type}");
    }


    // ============================================================
    // PUBLIC QUERY
    // ============================================================
    bool IsInRAS()
    {
        // Both the pack's inRAS flag and an RAS-category building are needed; either one alone
        // counts as outside RAS.
        return fish != null &&
               fish.inRAS &&
               fish.currentBuilding != null &&
               fish.currentBuilding.buildingType == BuildingCategory.RAS;
    }

    public bool IsUnderTreatment => underTreatment;
}

/*
 * Exercises the fish disease cycle in the main scene: a caged pack falling ill and worsening by
 * the day, DiagnosisResolver and TreatmentResolver turning trackers and a cage into a diagnosis
 * and a treatment need, and a lab scientist's report driving the purchase and use of treatments.
 * The static helpers build the lab, run a diagnosis, buy from the shop's treatment tab and make
 * bare trackers. The facts chain them in a fixed order: a sick pack, then a lab, then a three-day
 * diagnosis, then stock, then the report's buttons. Most facts drive the game through UI paths
 * passed to Run.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Disease in a pack, the lab's diagnosis and the treatments, in the main scene.</summary>
public class DiseaseTests : FarmTest
{
    /// <summary>
    /// Path of the first report card a finished diagnosis leaves in the lab. Facts test Host.Find
    /// on it for null to tell whether a report stands.
    /// </summary>
    const string Report = "Canvas/Reports/Content/ReportCard(Clone)";
    /// <summary>
    /// Shop path for the treatment items. BuyTreatment appends an item button name or its BuyPanel
    /// to it.
    /// </summary>
    const string Treatments = "Canvas/ShopPanel/Items/Treatments";

    /// <summary>A laboratory as its unlock asks (an office at level 2 and a large cage), with an ichthyologist.</summary>
    static Building Lab()
    {
        // Order matters here. The office is built and raised to level 2, and the large cage is
        // built, before the laboratory, as the lab's unlock asks.
        Build("Office");
        Run("click World/Grid/Office(Clone)", $"click {Panel}/UpgradeButton");
        Build("LargeCage");
        var lab = Build("Laboratory");
        // The single ichthyologist shows as "Ichthyologist 1" on the lab's scientist card in the
        // facts below.
        Staff(PersonnelType.Ichthyologist, 1);
        return lab;
    }

    /// <summary>The lab's scientist diagnoses the first cage; the report stands after three days.</summary>
    static void Diagnose()
    {
        // The cage dropdown is left at its default, which the diagnosis fact shows is the Small
        // Cage.
        Run("click World/Grid/Laboratory(Clone)", $"click {Panel}/Tabs/DiagnosisTab",
            $"click {Panel}/Diagnosis/Content/ScientistCard(Clone)/MakeReportButton");
        // Three days are needed for a report. After two, only the queue card stands and the report
        // path is still null.
        Days(3);
    }

    /// <summary>
    /// With amount left at 0 only the item is clicked and no amount is confirmed. The tarpaulin is
    /// bought this way and ends with a count of 1. With a positive amount it is set on the BuyPanel
    /// and confirmed, and the shop is always closed afterwards.
    /// </summary>
    static void BuyTreatment(string button, int amount = 0)
    {
        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/ItemsTab", $"click {Treatments}/{button}");
        if (amount > 0) Run($"set {Treatments}/BuyPanel/Amount {amount}", $"click {Treatments}/BuyPanel/ConfirmButton");
        Run("click Canvas/ShopPanel/CloseButton");
    }

    /// <summary>
    /// Builds a bare tracker on a new GameObject with its fields set directly and no days passing.
    /// This lets DiagnosisResolver be fed exact diseases, severities and vaccination states.
    /// </summary>
    static DiseaseTracker Tracker(DiseaseType disease, DiseaseSeverity severity = DiseaseSeverity.Mild, bool vaccinated = false)
    {
        var tracker = new GameObject("Pack").AddComponent<DiseaseTracker>();
        (tracker.activeDisease, tracker.severity, tracker.isVaccinated) = (disease, severity, vaccinated);
        return tracker;
    }

    [Fact]
    public void ColdWaterSickensACagedPackWhichWorsensByTheDaysAndTheCageShowsIt()
    {
        var pack = InCage(20000);
        var tracker = pack.diseaseTracker;
        // Two days of cold water are not enough: no disease yet and no icon over the cage.
        Days(2);
        Assert.Equal(DiseaseType.None, tracker.activeDisease);
        Assert.False(Active("World/Grid/SmallCage(Clone)/DiseaseIcon"));

        // Reno's January water (-1 to 7 °C) is below the pack's 18 to 25 °C for a third day.
        Days(1);
        // On the day it falls ill the pack is Mild and cannot yet be diagnosed.
        Assert.Equal((DiseaseType.Bacterial, DiseaseSeverity.Mild, false), (tracker.activeDisease, tracker.severity, tracker.CanBeDiagnosed()));
        Assert.True(Active("World/Grid/SmallCage(Clone)/DiseaseIcon"));
        // One more day makes the illness diagnosable. This is why the diagnosis fact waits four
        // days.
        Days(1);
        Assert.True(tracker.CanBeDiagnosed());
        // Four more days bring diseaseDays to 6 and the severity to Moderate, and the seventh day
        // makes it Severe.
        Days(4);
        Assert.Equal((6, DiseaseSeverity.Moderate), (tracker.diseaseDays, tracker.severity));
        Days(1);
        Assert.Equal(DiseaseSeverity.Severe, tracker.severity);
        // The first Severe day's deaths lie between 1 and a twentieth of the fish still alive.
        Assert.InRange(pack.lastDiseaseDeaths, 1, pack.GetAliveFishCount() / 20);
        // From then on a Severe day kills 3 % of the pack, not a Moderate day's 1 %.
        int alive = pack.GetAliveFishCount();
        Days(1);
        // alive / 50 is 2 %, so the check passes only if more than a Moderate day's share dies.
        // For example, 19,000 alive sets the bar at 380.
        Assert.True(pack.lastDiseaseDeaths > alive / 50);
        NoErrors();
    }

    [Fact]
    public void AViralOutbreakWorsensFasterAndAVaccinatedPackOnlyFallsIllFromHunger()
    {
        var pack = InCage(20000);
        var tracker = pack.diseaseTracker;
        // An outbreak started by an event is already at diseaseDays 2 after one day, with
        // alertPhase raised.
        tracker.TryStartDiseaseFromEvent(DiseaseType.Viral);
        Days(1);
        Assert.Equal((2, DiseaseSeverity.Mild, true), (tracker.diseaseDays, tracker.severity, tracker.alertPhase));
        Days(1);
        // Viral goes Mild to Moderate to Severe on consecutive days, against the bacterial pack's
        // six days at Mild and Moderate.
        Assert.Equal(DiseaseSeverity.Moderate, tracker.severity);
        Days(1);
        Assert.Equal(DiseaseSeverity.Severe, tracker.severity);

        // Vaccinated, it shrugs off an outbreak and the cold water, but not hunger: unfed, its hunger passes
        // 0.65 on its sixth day and three such days bring the nutritional disease.
        tracker.Cure();
        // A 365-day vaccine counts down one per day: five days later 360 remain.
        tracker.Vaccinate(365);
        tracker.TryStartDiseaseFromEvent(DiseaseType.Viral);
        // Four days pass with no disease despite the outbreak and the cold water.
        Days(4);
        Assert.Equal(DiseaseType.None, tracker.activeDisease);
        // The fifth day brings the nutritional disease, which the vaccine does not block.
        Days(1);
        Assert.Equal((DiseaseType.Nutritional, 360), (tracker.activeDisease, tracker.vaccinationDaysRemaining));
        NoErrors();
    }

    [Fact]
    public void TheDiagnosisNamesEachDiseaseAtItsWorstSeverityAndAHealthyOrVaccinatedCageIsOk()
    {
        var cage = Build("LargeCage");
        // Each disease is paired with the diagnosis type the resolver must name for it.
        foreach (var (disease, diagnosis) in new[] { (DiseaseType.Bacterial, DiagnosisType.Bacterial), (DiseaseType.Parasitic, DiagnosisType.Parasitic),
            (DiseaseType.Viral, DiagnosisType.Viral), (DiseaseType.Nutritional, DiagnosisType.Nutritional) })
        {
            // One Moderate and one Mild tracker give a Moderate diagnosis, so the worse severity
            // in the list wins.
            var result = DiagnosisResolver.Generate(cage, new List<DiseaseTracker> { Tracker(disease, DiseaseSeverity.Moderate), Tracker(disease) });
            Assert.Equal((diagnosis, DiagnosisSeverity.Moderate), (result.type, result.severity));
        }
        // Parasitic recommends the peroxide bath and viral the formalin bath, matching the
        // requirements in the treatment fact.
        Assert.Contains("Hydrogen Peroxide Bath", DiagnosisResolver.Generate(cage, new List<DiseaseTracker> { Tracker(DiseaseType.Parasitic) }).recommendation);
        Assert.Contains("Formalin Bath", DiagnosisResolver.Generate(cage, new List<DiseaseTracker> { Tracker(DiseaseType.Viral) }).recommendation);

        // A healthy unvaccinated pack beside a vaccinated one gets the plain healthy message. Only
        // a cage whose sole pack is vaccinated gets the vaccinated message.
        var healthy = DiagnosisResolver.Generate(cage, new List<DiseaseTracker> { Tracker(DiseaseType.None), Tracker(DiseaseType.None, vaccinated: true) });
        Assert.Equal((DiagnosisType.AllOk, "No issues detected. Fish are healthy."), (healthy.type, healthy.recommendation));
        var vaccinated = DiagnosisResolver.Generate(cage, new List<DiseaseTracker> { Tracker(DiseaseType.None, vaccinated: true) });
        Assert.Equal((DiagnosisType.AllOk, "Fish are vaccinated and protected against diseases."), (vaccinated.type, vaccinated.recommendation));
        // A vaccine given to a sick pack does not cure it.
        Assert.Equal(DiagnosisType.Bacterial, DiagnosisResolver.Generate(cage, new List<DiseaseTracker> { Tracker(DiseaseType.Bacterial, vaccinated: true) }).type);
    }

    [Fact]
    public void EachDiagnosisNeedsItsTreatmentSizedToTheCage()
    {
        var cage = Build("LargeCage");
        // Formats a treatment as "days: kind amount". Non-consumable requirements get " kept", so
        // a mismatch shows as a string difference.
        string Needs(DiagnosisType type)
        {
            var t = TreatmentResolver.GetTreatment(type, cage);
            return t.durationDays + ": " + string.Join(", ", t.requirements.Select(r => $"{r.kind} {r.amount}{(r.consumable ? "" : " kept")}"));
        }

        Assert.Equal(1150, cage.GetCageVolumeM3());
        // 230,000 ml for 1150 m3 is 200 ml per m3 of peroxide. The small cage's 90 m3 later needs
        // 18,000 ml at the same rate.
        Assert.Equal("2: Treatment_Tarpaulin 1 kept, Hydrogen_Peroxide_Bath 230000", Needs(DiagnosisType.Bacterial));
        Assert.Equal("2: Treatment_Tarpaulin 1 kept, Hydrogen_Peroxide_Bath 230000", Needs(DiagnosisType.Parasitic));
        // Formalin for viral is 150 ml per m3: 1150 × 150 = 172,500.
        Assert.Equal("2: Treatment_Tarpaulin 1 kept, Formalin_Bath 172500", Needs(DiagnosisType.Viral));
        // Nutritional takes one day and needs nothing from stock.
        Assert.Equal("1: ", Needs(DiagnosisType.Nutritional));
        // A healthy diagnosis has no treatment at all, not an empty one.
        Assert.Null(TreatmentResolver.GetTreatment(DiagnosisType.AllOk, cage));
    }

    [Fact]
    public void AScientistsDiagnosisTakesThreeDaysAndLeavesAReport()
    {
        InCage(20000);
        var lab = Lab();
        // Four days make the caged pack sick and diagnosable before the scientist is sent.
        Days(4);
        Run("click World/Grid/Laboratory(Clone)", $"click {Panel}/Tabs/DiagnosisTab");
        Assert.Equal("Scientist: Ichthyologist 1", Text($"{Panel}/Diagnosis/Content/ScientistCard(Clone)/ScientistName"));
        Assert.Equal("Small Cage", Text($"{Panel}/Diagnosis/Content/ScientistCard(Clone)/CageDropdown/Label"));

        Run($"click {Panel}/Diagnosis/Content/ScientistCard(Clone)/MakeReportButton");
        Assert.Equal("Ichthyologist 1 is diagnosing Small Cage", Text("Canvas/DiagnosisQueue/Content/QueueCard(Clone)/Description"));
        Days(2);
        // The queue card's slider counts elapsed days, reading 2 after two of the three.
        Assert.Equal(2f, Host.Find("Canvas/DiagnosisQueue/Content/QueueCard(Clone)/Progress").GetComponent<Slider>().value);
        Assert.Null(Host.Find(Report));
        Days(1);
        // On the third day the queue card goes and the report card appears with the cage, disease
        // and severity.
        Assert.Null(Host.Find("Canvas/DiagnosisQueue/Content/QueueCard(Clone)"));
        Assert.Equal(("Small Cage", "Bacterial", "Mild"), (Text(Report + "/Cage"), Text(Report + "/Diagnosis"), Text(Report + "/Severity")));
        Assert.StartsWith("Recommended treatment:", Text(Report + "/Recommendation"));
        // IsForLab ties the card to the lab that made it.
        Assert.True(Host.Find(Report).GetComponent<DiagnosisReportCardUI>().IsForLab(lab));
        NoErrors();
    }

    [Fact]
    public void TreatmentsBoughtAndAppliedFromAReportEndTheDiseaseAfterTheTreatmentsDays()
    {
        var pack = InCage(20000);
        Lab();
        Days(3);
        Diagnose();
        PlayerManager.Instance.currentMoney = 200000;
        BuyTreatment("TarpaulinButton");
        BuyTreatment("HydrogenPeroxideButton", 1);
        BuyTreatment("VaccinesButton", 20000);
        BuyTreatment("VaccinationMachineButton", 1);
        BuyTreatment("VaccinationCrewButton", 1);
        // Purchases in order: tarpaulin 500, one unit of peroxide 5, 20,000 vaccines 100,000,
        // machine 1,500, crew 800.
        Assert.Equal(200000 - 500 - 5 - 100000 - 1500 - 800, Money);
        var stock = TreatmentInventory.Instance;
        // One unit of peroxide is 1,000,000 ml in stock.
        Assert.Equal((1, 1000000, 20000), (stock.tarpaulinCount, stock.hydrogenPeroxideMl, stock.vaccines));

        // Opening the lab refreshes its reports: a small cage (90 m3) needs 18,000 ml of peroxide.
        Run("click World/Grid/Laboratory(Clone)");
        // Slot 1 is the peroxide slot. It shows stock of 1 m3 against the 0.018 m3 need, rounded
        // to two decimals.
        Assert.Equal("1 / 0.02 m3", Host.Find(Report + "/Slots").transform.GetChild(1).Find("Amount").GetComponent<TMP_Text>().text);
        Run($"click {Report}/ApplyTreatmentButton", $"click {Report}/VaccinateButton");
        var tracker = pack.diseaseTracker;
        Assert.True(tracker.IsUnderTreatment && tracker.isVaccinated);
        Assert.True(stock.IsTarpaulinBusy(pack.currentBuilding));
        // Peroxide falls by the small cage's 18,000 ml to 982,000. Vaccines fall by one per living
        // fish, and the machine and crew day counters read 0.
        Assert.Equal((982000, 20000 - pack.GetAliveFishCount(), 0, 0), (stock.hydrogenPeroxideMl, stock.vaccines, stock.vaccinationMachineDays, stock.vaccinationCrewDays));

        // Bacterial treatment lasts two days: the disease is still there after the first and gone
        // after the second.
        Days(1);
        Assert.Equal(DiseaseType.Bacterial, tracker.activeDisease);
        Days(1);
        Assert.Equal(DiseaseType.None, tracker.activeDisease);
        // Ending the treatment removes the report and frees the tarpaulin, which stays in stock as
        // a kept item. The vaccination is kept too.
        Assert.Null(Host.Find(Report));
        Assert.False(stock.IsTarpaulinBusy(pack.currentBuilding));
        Assert.Equal((1, true), (stock.tarpaulinCount, tracker.isVaccinated));
        NoErrors();
    }

    [Fact]
    public void APackMovedIntoARASDuringItsTreatmentEndsItThereAndFreesTheCagesTarpaulin()
    {
        var pack = InCage(20000);
        var cage = pack.currentBuilding;
        Lab();
        Days(3);
        Diagnose();
        PlayerManager.Instance.currentMoney = 500000;
        BuyTreatment("TarpaulinButton");
        BuyTreatment("HydrogenPeroxideButton", 1);
        Run("click World/Grid/Laboratory(Clone)", $"click {Report}/ApplyTreatmentButton");
        Build("Fridge");
        // Storage and fridge are upgraded before the RAS is built, and the five RAS items are
        // bought and installed into it.
        foreach (var name in new[] { "Storage", "Fridge" }) Run($"click World/Grid/{name}(Clone)", $"click {Panel}/UpgradeButton");
        var ras = Build("RAS");
        BuyItems("RAS_DrumFilter", "RAS_BeadFilter", "RAS_MBBR", "RAS_Ozone", "RAS_OxygenSystem");
        Install("RAS", 5);

        // The pack is removed from the cage and the same number of fish is added to the RAS.
        Run("click World/Grid/SmallCage(Clone)", $"click {FishList}/FishCard(Clone)/RemoveButton", "click World/Grid/RAS(Clone)");
        AddFish(pack.GetAliveFishCount());
        Days(1);
        // The pack in the RAS's first sub-cage ends the day healthy, and the cage's tarpaulin and
        // the report are released.
        Assert.Equal(DiseaseType.None, ras.rasSubCages[0].assignedFish.diseaseTracker.activeDisease);
        Assert.False(TreatmentInventory.Instance.IsTarpaulinBusy(cage));
        Assert.Null(Host.Find(Report));
        NoErrors();
    }

    [Fact]
    public void ATreatmentWithoutStockCannotBeApplied()
    {
        var pack = InCage(20000);
        Lab();
        Days(3);
        Diagnose();
        // With nothing bought, the slots read no stock against one tarpaulin and 0.02 m3 of
        // peroxide.
        Assert.Equal(("0 / 1", "0 / 0.02 m3"), (Text(Report + "/Slots/TreatmentSlot(Clone)/Amount"),
            Host.Find(Report + "/Slots").transform.GetChild(1).Find("Amount").GetComponent<TMP_Text>().text));
        // Run reports a disabled button with a string starting "not clickable", so both buttons
        // are refused and no treatment starts.
        Assert.StartsWith("not clickable", Run($"click {Report}/ApplyTreatmentButton"));
        Assert.StartsWith("not clickable", Run($"click {Report}/VaccinateButton"));
        Assert.False(pack.diseaseTracker.IsUnderTreatment);
        NoErrors();
    }
}

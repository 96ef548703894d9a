using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Disease in a pack, the lab's diagnosis and the treatments, in the main scene.</summary>
public class DiseaseTests : GameTest
{
    public DiseaseTests()
    {
        PlayerPrefs.SetString("Backend.ApiBaseUrl", "http://127.0.0.1:9/api");
        GameSession.Instance.SetLocation("Reno");
        GameSession.Instance.SetFish("Corvina");
        SceneManager.LoadScene("MainGame_Scene");
        Run("wait 0.1");
    }

    static string Text(string path)
    {
        return Host.Find(path).GetComponent<TMP_Text>().text;
    }

    static Building Build(string name)
    {
        Run("click Canvas/HUD/ShopButton", $"click Canvas/ShopPanel/Buildings/{name}/ChooseButton",
            "click Canvas/BuildConfirm/Buttons/ConfirmButton");
        return BuildingManager.Instance.allBuildings.Last();
    }

    static DiseaseTracker Tracker(DiseaseType disease, DiseaseSeverity severity = DiseaseSeverity.Mild, bool vaccinated = false)
    {
        var tracker = new GameObject("Pack").AddComponent<DiseaseTracker>();
        (tracker.activeDisease, tracker.severity, tracker.isVaccinated) = (disease, severity, vaccinated);
        return tracker;
    }

    [Fact]
    public void TheDiagnosisNamesEachDiseaseAtItsWorstSeverityAndAHealthyOrVaccinatedCageIsOk()
    {
        var cage = Build("LargeCage");
        foreach (var (disease, diagnosis) in new[] { (DiseaseType.Bacterial, DiagnosisType.Bacterial), (DiseaseType.Parasitic, DiagnosisType.Parasitic),
            (DiseaseType.Viral, DiagnosisType.Viral), (DiseaseType.Nutritional, DiagnosisType.Nutritional) })
        {
            var result = DiagnosisResolver.Generate(cage, new List<DiseaseTracker> { Tracker(disease, DiseaseSeverity.Moderate), Tracker(disease) });
            Assert.Equal((diagnosis, DiagnosisSeverity.Moderate), (result.type, result.severity));
        }
        Assert.Contains("Hydrogen Peroxide Bath", DiagnosisResolver.Generate(cage, new List<DiseaseTracker> { Tracker(DiseaseType.Parasitic) }).recommendation);
        Assert.Contains("Formalin Bath", DiagnosisResolver.Generate(cage, new List<DiseaseTracker> { Tracker(DiseaseType.Viral) }).recommendation);

        var healthy = DiagnosisResolver.Generate(cage, new List<DiseaseTracker> { Tracker(DiseaseType.None), Tracker(DiseaseType.None, vaccinated: true) });
        Assert.Equal((DiagnosisType.AllOk, "No issues detected. Fish are healthy."), (healthy.type, healthy.recommendation));
        var vaccinated = DiagnosisResolver.Generate(cage, new List<DiseaseTracker> { Tracker(DiseaseType.None, vaccinated: true) });
        Assert.Equal((DiagnosisType.AllOk, "Fish are vaccinated and protected against diseases."), (vaccinated.type, vaccinated.recommendation));
    }

    [Fact]
    public void EachDiagnosisNeedsItsTreatmentSizedToTheCage()
    {
        var cage = Build("LargeCage");
        string Needs(DiagnosisType type)
        {
            var t = TreatmentResolver.GetTreatment(type, cage);
            return t.durationDays + ": " + string.Join(", ", t.requirements.Select(r => $"{r.kind} {r.amount}{(r.consumable ? "" : " kept")}"));
        }

        Assert.Equal(1150, cage.GetCageVolumeM3());
        Assert.Equal("2: Treatment_Tarpaulin 1 kept, Hydrogen_Peroxide_Bath 230000", Needs(DiagnosisType.Bacterial));
        Assert.Equal("2: Treatment_Tarpaulin 1 kept, Hydrogen_Peroxide_Bath 230000", Needs(DiagnosisType.Parasitic));
        Assert.Equal("2: Treatment_Tarpaulin 1 kept, Formalin_Bath 172500", Needs(DiagnosisType.Viral));
        Assert.Equal("1: ", Needs(DiagnosisType.Nutritional));
        Assert.Null(TreatmentResolver.GetTreatment(DiagnosisType.AllOk, cage));
    }
}

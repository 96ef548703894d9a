/*
 * Shows one info panel at a time out of a fixed set of serialized GameObjects, choosing it by
 * comparing a string against each object's name. ActivatePanel and CloseAllPanels both set the
 * active state of every referenced object. ActivatePanel turns an object on only when its name
 * matches, and CloseAllPanels turns all of them off. Both depend on every field being assigned in
 * the Inspector, since each line reads its field.
 */
using UnityEngine;

public class UI_Info : MonoBehaviour
{
    //references to the panels
    [SerializeField] GameObject AyaPanel;
    /// <summary>
    /// For this and every other field, ActivatePanel matches against the GameObject's name in the
    /// scene, not the field name.
    /// </summary>
    [SerializeField] GameObject GabrielPanel;
    [SerializeField] GameObject JabariPanel;
    [SerializeField] GameObject AnastasiaPanel;
    [SerializeField] GameObject ConorPanel;
    [SerializeField] GameObject ValentinaPanel;
    [SerializeField] GameObject CabriPanel;
    /// <summary>
    /// The cage, building and equipment entries are handled exactly like the character panels; none
    /// of them is treated specially.
    /// </summary>
    [SerializeField] GameObject FishCageSM;
    [SerializeField] GameObject FishCageMD;
    [SerializeField] GameObject FishCageLG;
    [SerializeField] GameObject FishCageXL;
    [SerializeField] GameObject RAS;
    [SerializeField] GameObject LAB;
    [SerializeField] GameObject Office;
    [SerializeField] GameObject PackagingUnit;
    [SerializeField] GameObject Fridge;
    [SerializeField] GameObject Storage;
    [SerializeField] GameObject Meagre;
    [SerializeField] GameObject RedDrum;
    [SerializeField] GameObject Salmon;
    [SerializeField] GameObject SeaBass;
    [SerializeField] GameObject Seabream;
    /// <summary>
    /// Food1 to Food5 are matched by their own object names, so their numbering plays no part in
    /// which one opens.
    /// </summary>
    [SerializeField] GameObject Food1;
    [SerializeField] GameObject Food2;
    [SerializeField] GameObject Food3;
    [SerializeField] GameObject Food4;
    [SerializeField] GameObject Food5;
    [SerializeField] GameObject Fishnet;
    [SerializeField] GameObject AutomatedFeeder;
    [SerializeField] GameObject ObservationCamera;
    [SerializeField] GameObject Thermometer;
    [SerializeField] GameObject Oxyguard;
    [SerializeField] GameObject AntipredatorySystem;
    [SerializeField] GameObject DrumFilter;
    [SerializeField] GameObject BeadFilter;
    [SerializeField] GameObject MovingBeadBiofilter;
    [SerializeField] GameObject OzoneSystems;
    [SerializeField] GameObject OxygenSystem;
    [SerializeField] GameObject OilBoom;
    [SerializeField] GameObject Generator;
    [SerializeField] GameObject FarmLights;
    [SerializeField] GameObject TreatmentTarpaulin;
    [SerializeField] GameObject HydrogenPeroxideBath;
    [SerializeField] GameObject FormalinBath;
    [SerializeField] GameObject Vaccine;
    [SerializeField] GameObject VaccinationMachine;
    [SerializeField] GameObject VaccinationCrew;

    /// <summary>
    /// Sets each object active exactly when its name equals the argument, so one call opens the
    /// match and closes all the others. For example, passing the Office object's name turns it on
    /// and every other entry off. A string that matches nothing leaves every panel closed, and two
    /// objects with the same name would both open.
    /// </summary>
    public void ActivatePanel(string panelToBeActivated)
    {
        // string.Equals here is ordinal and case-sensitive, so "office" does not match an object
        // named "Office"; a null argument throws here, before any panel changes.
        AyaPanel.SetActive(panelToBeActivated.Equals(AyaPanel.name));
        GabrielPanel.SetActive(panelToBeActivated.Equals(GabrielPanel.name));
        JabariPanel.SetActive(panelToBeActivated.Equals(JabariPanel.name));
        AnastasiaPanel.SetActive(panelToBeActivated.Equals(AnastasiaPanel.name));
        ConorPanel.SetActive(panelToBeActivated.Equals(ConorPanel.name));
        ValentinaPanel.SetActive(panelToBeActivated.Equals(ValentinaPanel.name));
        CabriPanel.SetActive(panelToBeActivated.Equals(CabriPanel.name));
        FishCageSM.SetActive(panelToBeActivated.Equals(FishCageSM.name));
        FishCageMD.SetActive(panelToBeActivated.Equals(FishCageMD.name));
        FishCageLG.SetActive(panelToBeActivated.Equals(FishCageLG.name));
        FishCageXL.SetActive(panelToBeActivated.Equals(FishCageXL.name));
        RAS.SetActive(panelToBeActivated.Equals(RAS.name));
        LAB.SetActive(panelToBeActivated.Equals(LAB.name));
        Office.SetActive(panelToBeActivated.Equals(Office.name));
        PackagingUnit.SetActive(panelToBeActivated.Equals(PackagingUnit.name));
        Fridge.SetActive(panelToBeActivated.Equals(Fridge.name));
        Storage.SetActive(panelToBeActivated.Equals(Storage.name));
        Meagre.SetActive(panelToBeActivated.Equals(Meagre.name));
        RedDrum.SetActive(panelToBeActivated.Equals(RedDrum.name));
        // The order of these calls does not change the result, since each object is set from its
        // own comparison alone.
        SeaBass.SetActive(panelToBeActivated.Equals(SeaBass.name));
        Salmon.SetActive(panelToBeActivated.Equals(Salmon.name));
        Seabream.SetActive(panelToBeActivated.Equals(Seabream.name));
        // If any field is unassigned, the call throws at its line, and the entries after it keep
        // their earlier state.
        Food1.SetActive(panelToBeActivated.Equals(Food1.name));
        Food2.SetActive(panelToBeActivated.Equals(Food2.name));
        Food3.SetActive(panelToBeActivated.Equals(Food3.name));
        Food4.SetActive(panelToBeActivated.Equals(Food4.name));
        Food5.SetActive(panelToBeActivated.Equals(Food5.name));
        Fishnet.SetActive(panelToBeActivated.Equals(Fishnet.name));
        AutomatedFeeder.SetActive(panelToBeActivated.Equals(AutomatedFeeder.name));
        ObservationCamera.SetActive(panelToBeActivated.Equals(ObservationCamera.name));
        Thermometer.SetActive(panelToBeActivated.Equals(Thermometer.name));
        Oxyguard.SetActive(panelToBeActivated.Equals(Oxyguard.name));
        AntipredatorySystem.SetActive(panelToBeActivated.Equals(AntipredatorySystem.name));
        DrumFilter.SetActive(panelToBeActivated.Equals(DrumFilter.name));
        BeadFilter.SetActive(panelToBeActivated.Equals(BeadFilter.name));
        MovingBeadBiofilter.SetActive(panelToBeActivated.Equals(MovingBeadBiofilter.name));
        OzoneSystems.SetActive(panelToBeActivated.Equals(OzoneSystems.name));
        OxygenSystem.SetActive(panelToBeActivated.Equals(OxygenSystem.name));
        OilBoom.SetActive(panelToBeActivated.Equals(OilBoom.name));
        Generator.SetActive(panelToBeActivated.Equals(Generator.name));
        FarmLights.SetActive(panelToBeActivated.Equals(FarmLights.name));
        TreatmentTarpaulin.SetActive(panelToBeActivated.Equals(TreatmentTarpaulin.name));
        HydrogenPeroxideBath.SetActive(panelToBeActivated.Equals(HydrogenPeroxideBath.name));
        FormalinBath.SetActive(panelToBeActivated.Equals(FormalinBath.name));
        Vaccine.SetActive(panelToBeActivated.Equals(Vaccine.name));
        VaccinationMachine.SetActive(panelToBeActivated.Equals(VaccinationMachine.name));
        // A new panel needs a line here and one in CloseAllPanels, or neither method will open or
        // close it.
        VaccinationCrew.SetActive(panelToBeActivated.Equals(VaccinationCrew.name));
    }

    /// <summary>
    /// Turns every entry off without comparing names, giving the same end state as ActivatePanel
    /// with a string that matches no object.
    /// </summary>
    public void CloseAllPanels()
    {
        // With no argument to compare, this can fail only on an unassigned field, never on a null
        // string.
        AyaPanel.SetActive(false);
        GabrielPanel.SetActive(false);
        JabariPanel.SetActive(false);
        AnastasiaPanel.SetActive(false);
        ConorPanel.SetActive(false);
        ValentinaPanel.SetActive(false);
        CabriPanel.SetActive(false);
        FishCageSM.SetActive(false);
        FishCageMD.SetActive(false);
        FishCageLG.SetActive(false);
        FishCageXL.SetActive(false);
        RAS.SetActive(false);
        LAB.SetActive(false);
        Office.SetActive(false);
        PackagingUnit.SetActive(false);
        Fridge.SetActive(false);
        Storage.SetActive(false);
        Meagre.SetActive(false);
        RedDrum.SetActive(false);
        SeaBass.SetActive(false);
        Salmon.SetActive(false);
        Seabream.SetActive(false);
        Food1.SetActive(false);
        Food2.SetActive(false);
        Food3.SetActive(false);
        Food4.SetActive(false);
        Food5.SetActive(false);
        Fishnet.SetActive(false);
        AutomatedFeeder.SetActive(false);
        ObservationCamera.SetActive(false);
        Thermometer.SetActive(false);
        Oxyguard.SetActive(false);
        AntipredatorySystem.SetActive(false);
        DrumFilter.SetActive(false);
        BeadFilter.SetActive(false);
        MovingBeadBiofilter.SetActive(false);
        OzoneSystems.SetActive(false);
        OxygenSystem.SetActive(false);
        OilBoom.SetActive(false);
        Generator.SetActive(false);
        FarmLights.SetActive(false);
        TreatmentTarpaulin.SetActive(false);
        HydrogenPeroxideBath.SetActive(false);
        FormalinBath.SetActive(false);
        Vaccine.SetActive(false);
        VaccinationMachine.SetActive(false);
        VaccinationCrew.SetActive(false);
    }
}

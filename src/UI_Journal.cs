/*
 * Runs an in-game journal window whose root object, _elements, is hidden in Awake and later shown
 * or hidden through SetStatus. Start wires the close button and the serialized tab list. Each
 * activation method shows the child objects whose GameObject name, or tab name, equals the
 * requested string and hides every other object in its set. While the root is visible, Update
 * counts real seconds and reports each whole second to ChallengeManager as WikiReading progress.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_Journal : MonoBehaviour
{
    
    /// <summary>
    /// Set in Awake and read through instance. It stays null until some UI_Journal has run Awake,
    /// and if several exist the last one to wake wins.
    /// </summary>
    private static UI_Journal _instance;
    /// <summary>
    /// Root of the whole window. Its active state both shows the journal and gates the reading
    /// timer in Update.
    /// </summary>
    [SerializeField] public GameObject _elements;
    [SerializeField] private Button _closeButton;

    /// <summary>
    /// Label tint for the selected tab in ActivateMainTab. inactiveColor is used for every other
    /// tab.
    /// </summary>
    public Color activeColor = Color.white;
    public Color inactiveColor = new Color(0.7f, 0.7f, 0.7f); // light gray    

    
    [Header("📘 Tabs System")]
    public List<JournalSimpleTab> tabs;

    public GameObject FeedPanel;
    public GameObject FishPanel;
    public GameObject BuildingsPanel;
    public GameObject ItemsPanel;
    public GameObject GeneralPanel;
    public GameObject HealthPanel;

    public GameObject FCR;
    public GameObject FIFO;
    public GameObject Diet;
    public GameObject Impact;
    public GameObject Meagre;
    public GameObject Reddrum;
    public GameObject Salmon;
    public GameObject Seabass;
    public GameObject Seabreem;
    

    public GameObject Cages;
    public GameObject CageSM;
    public GameObject CageMD;
    public GameObject CageLG;
    public GameObject CageXL;
    public GameObject Ras;
    public GameObject Lab;
    public GameObject Office;
    public GameObject Package;
    public GameObject Fridge;
    public GameObject Storage;
    public GameObject Feeds;
    public GameObject Generator;
    public GameObject SpotLights;
    public GameObject AutomatedFeeder;
    public GameObject Camera;
    public GameObject Thermometer;
    public GameObject Oxyguard;
    public GameObject Antipredatory;
    public GameObject CageNets;        
    public GameObject DrumFilter;
    public GameObject BedFilter;
    public GameObject MovingBedBiofilter;
    public GameObject OzoneSystem;
    public GameObject OxygenSystem;
    public GameObject HealthManagement;
    public GameObject Treatments;
    public GameObject Vaccination;
    public GameObject DiseaseAlert;
    public GameObject LaboratorySystem;
    public GameObject VaccinationSystem;
    public GameObject DiseaseSystem;
    public GameObject DiseaseProgressionSystem;
    public GameObject TreatmentEffects;
    public GameObject FishFarmStuff;
    public GameObject StaffSystemOverview;
    public GameObject StaffCategoriesAndAssignmentRoles;
    public GameObject ShiftsAndWorkload;
    public GameObject StaffMood;
    public GameObject HiringFiringAndAssignment;
    public GameObject BillingSystem;
    public GameObject FishPackagingProducts;
    public GameObject Traders;
    public GameObject Scoreboard;
    public GameObject WinLoose;    

    public GameObject General;
    public GameObject Selecting;
    public GameObject Maintenance;
    public GameObject Transfering;
    public GameObject Density;
    /// <summary>
    /// Holds the fraction of a second left between frames. It is zeroed whenever the journal is
    /// hidden, so a partial second read before closing is dropped.
    /// </summary>
    private float wikiReadSecondsAccumulator;    
    public static UI_Journal instance
    {
        get 
        { 
            return _instance; 
        }
    }
    
    
    /// <summary>
    /// Ordinal, case-sensitive match on tabName. Every entry with that name is shown and all others
    /// are hidden, so an unknown name hides every tab panel. The null checks let a tab leave out
    /// its panel, underline or label.
    /// </summary>
    public void ActivateMainTab(string tabName)
    {
        foreach (var tab in tabs)
        {
            bool active = tab.tabName == tabName;
            
            if (tab.panel != null)
                tab.panel.SetActive(active);

            if (tab.underline != null)
                tab.underline.SetActive(active);

            if (tab.label != null)
                tab.label.color = active ? activeColor : inactiveColor;
        }
    }
    
    private void Awake()
    {
        _instance = this;
        // Hiding here, before any Start, makes the journal begin closed regardless of how the
        // scene was saved.
        _elements.SetActive(false);
    }

    private void Start()
    {
        // Close button hook-up
        _closeButton.onClick.AddListener(CloseJournal);

        // Main tabs hook-up
        foreach (var tab in tabs)
        {
            string nameToPass = tab.tabName; // capture local copy for closure
            // Each tab must have a button. A null one throws here, which stops Start, so later
            // tabs stay unwired and no default tab is applied.
            tab.button.onClick.AddListener(() => ActivateMainTab(nameToPass));
        }

        // Default tab at openin
        if (tabs.Count > 0)
        {
            // The first list entry is the default tab. With an empty list, the panels keep
            // whatever state they were authored with.
            ActivateMainTab(tabs[0].tabName);
        }
    }

    private void Update()
    {
        // A missing or hidden root resets the count, so only continuous open time adds up.
        if (_elements == null || !_elements.activeSelf)
        {
            wikiReadSecondsAccumulator = 0f;
            return;
        }

        // Unscaled time keeps counting while Time.timeScale is zero, for example when the game is
        // paused behind the journal.
        wikiReadSecondsAccumulator += Time.unscaledDeltaTime;
        if (wikiReadSecondsAccumulator < 1f)
        {
            return;
        }

        // Only whole seconds are reported and the rest is carried over. For example, an
        // accumulator of 2.3 reports 2 and keeps 0.3 for later frames.
        int wholeSeconds = Mathf.FloorToInt(wikiReadSecondsAccumulator);
        wikiReadSecondsAccumulator -= wholeSeconds;
        if (wholeSeconds > 0)
        {
            // When no ChallengeManager instance exists, these seconds are still subtracted above
            // and are lost.
            ChallengeManager.Instance?.AddProgress(ChallengeType.WikiReading, wholeSeconds);
        }
    }

    private void CloseJournal()
    {
        SetStatus(false);
    }

    /// <summary>
    /// Showing or hiding goes only through the root, so each child keeps its own active state
    /// between openings.
    /// </summary>
    public void SetStatus(bool status)
    {
        _elements.SetActive(status);
    }
    
    /// <summary>
    /// Matching uses each GameObject's scene name, so renaming an object changes which string
    /// selects it. A string matching none of the six objects hides all of them, and every field
    /// here must be assigned or SetActive throws.
    /// </summary>
    public void ActivatePanel(string panelToBeActivated)
    {
        FishPanel.SetActive(panelToBeActivated.Equals(FishPanel.name));
        FeedPanel.SetActive(panelToBeActivated.Equals(FeedPanel.name));

        ItemsPanel.SetActive(panelToBeActivated.Equals(ItemsPanel.name));
        BuildingsPanel.SetActive(panelToBeActivated.Equals(BuildingsPanel.name));
        GeneralPanel.SetActive(panelToBeActivated.Equals(GeneralPanel.name));
        HealthPanel.SetActive(panelToBeActivated.Equals(HealthPanel.name));

    }

    /// <summary>
    /// Same name-matching rule for the info pages. Cages and the fish/feed objects such as FCR and
    /// Salmon are not in this set and keep their state. Feeds is in it and is also toggled directly
    /// by OpenFeeds.
    /// </summary>
    public void ActivateInfo(string panelToBeActivated)
    {
        CageSM.SetActive(panelToBeActivated.Equals(CageSM.name));
        CageMD.SetActive(panelToBeActivated.Equals(CageMD.name));
        CageLG.SetActive(panelToBeActivated.Equals(CageLG.name));
        CageXL.SetActive(panelToBeActivated.Equals(CageXL.name));
        Ras.SetActive(panelToBeActivated.Equals(Ras.name));
        Lab.SetActive(panelToBeActivated.Equals(Lab.name));
        Office.SetActive(panelToBeActivated.Equals(Office.name));
        Package.SetActive(panelToBeActivated.Equals(Package.name));
        Fridge.SetActive(panelToBeActivated.Equals(Fridge.name));
        Storage.SetActive(panelToBeActivated.Equals(Storage.name));
        Generator.SetActive(panelToBeActivated.Equals(Generator.name));
        SpotLights.SetActive(panelToBeActivated.Equals(SpotLights.name));
        AutomatedFeeder.SetActive(panelToBeActivated.Equals(AutomatedFeeder.name));
        Camera.SetActive(panelToBeActivated.Equals(Camera.name));
        Thermometer.SetActive(panelToBeActivated.Equals(Thermometer.name));
        Oxyguard.SetActive(panelToBeActivated.Equals(Oxyguard.name));
        Antipredatory.SetActive(panelToBeActivated.Equals(Antipredatory.name));
        CageNets.SetActive(panelToBeActivated.Equals(CageNets.name));
        DrumFilter .SetActive(panelToBeActivated.Equals(DrumFilter.name));
        BedFilter.SetActive(panelToBeActivated.Equals(BedFilter.name));
        MovingBedBiofilter.SetActive(panelToBeActivated.Equals(MovingBedBiofilter.name));
        OzoneSystem.SetActive(panelToBeActivated.Equals(OzoneSystem.name));
        OxygenSystem.SetActive(panelToBeActivated.Equals(OxygenSystem.name));
        HealthManagement.SetActive(panelToBeActivated.Equals(HealthManagement.name));
        Treatments.SetActive(panelToBeActivated.Equals(Treatments.name));
        Vaccination.SetActive(panelToBeActivated.Equals(Vaccination.name));
        DiseaseAlert.SetActive(panelToBeActivated.Equals(DiseaseAlert.name));
        LaboratorySystem.SetActive(panelToBeActivated.Equals(LaboratorySystem.name));
        VaccinationSystem.SetActive(panelToBeActivated.Equals(VaccinationSystem.name));
        DiseaseSystem.SetActive(panelToBeActivated.Equals(DiseaseSystem.name));
        DiseaseProgressionSystem.SetActive(panelToBeActivated.Equals(DiseaseProgressionSystem.name));
        TreatmentEffects.SetActive(panelToBeActivated.Equals(TreatmentEffects.name));
        FishFarmStuff.SetActive(panelToBeActivated.Equals(FishFarmStuff.name));
        StaffSystemOverview.SetActive(panelToBeActivated.Equals(StaffSystemOverview.name));
        StaffCategoriesAndAssignmentRoles.SetActive(panelToBeActivated.Equals(StaffCategoriesAndAssignmentRoles.name));
        StaffMood.SetActive(panelToBeActivated.Equals(StaffMood.name));
        HiringFiringAndAssignment.SetActive(panelToBeActivated.Equals(HiringFiringAndAssignment.name));
        BillingSystem.SetActive(panelToBeActivated.Equals(BillingSystem.name));
        FishPackagingProducts.SetActive(panelToBeActivated.Equals(FishPackagingProducts.name));
        Traders.SetActive(panelToBeActivated.Equals(Traders.name));
        Scoreboard.SetActive(panelToBeActivated.Equals(Scoreboard.name));
        WinLoose.SetActive(panelToBeActivated.Equals(WinLoose.name));
        ShiftsAndWorkload.SetActive(panelToBeActivated.Equals(ShiftsAndWorkload.name));
        Feeds.SetActive(panelToBeActivated.Equals(Feeds.name));
    }

    /// <summary>
    /// Same rule for the cage sub-pages. A request for any name outside these five objects hides
    /// all of them.
    /// </summary>
    public void ActivateCagesPanel(string panelToBeActivated)
    {
        General.SetActive(panelToBeActivated.Equals(General.name));
        Selecting.SetActive(panelToBeActivated.Equals(Selecting.name));
        Maintenance.SetActive(panelToBeActivated.Equals(Maintenance.name));
        Transfering.SetActive(panelToBeActivated.Equals(Transfering.name));
        Density.SetActive(panelToBeActivated.Equals(Density.name));
    }


    /// <summary>
    /// The Open methods set one object without touching its siblings, so several of these pages can
    /// be visible at the same time.
    /// </summary>
    public void OpenFCR(bool status)
     {
        FCR.SetActive(status);

    }

    public void OpenFeeds(bool status)
    {
        Feeds.SetActive(status);

    }

    public void OpenFIFO(bool status)
    {
        FIFO.SetActive(status);
    }

    public void OpenMeagre(bool status)
    {
        Meagre.SetActive(status);
    }

    public void OpenReddrum(bool status)
    {
        Reddrum.SetActive(status);
    }
    
    public void OpenSalmon(bool status)
    {
        Salmon.SetActive(status);
    }
    public void OpenSeabass(bool status)
    {
        Seabass.SetActive(status);
    }
    public void OpenSeabreem(bool status)
    {
        Seabreem.SetActive(status);
    }

    public void OpenImpact(bool status)
    {
        Impact.SetActive(status);
    }

    public void OpenDiet(bool status)
    {
        Diet.SetActive(status);
    }

    public void OpenCages(bool status)
    {
        // Only the Cages object itself is toggled. Which of its sub-pages is showing is left to
        // ActivateCagesPanel.
        Cages.SetActive(status);
    }

    /// <summary>
    /// Hides whatever object is passed in. A null argument throws.
    /// </summary>
    public void CloseObject(GameObject panel)
    {
        panel.SetActive(false);
    }
}

/// <summary>
/// Serializable, so tab entries are filled in the Inspector. tabName is the key that
/// ActivateMainTab and the button listeners match on.
/// </summary>
[System.Serializable]
public class JournalSimpleTab
{
    public string tabName;
    public Button button;
    public GameObject underline;
    public TMP_Text label;
    public GameObject panel;
}

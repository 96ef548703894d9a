// MainGame_Scene's staff, lab and treatments: a personnel prefab for each PersonnelType, the personnel
// panel with its tabs and hire cards, the building panel's staff and lab views, the lab's queue and report
// cards, the treatment shop, and the lab's and cages' parts of the building prefabs.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // Each role's salary (one bill a month), in PersonnelType order: Admin, AdminSales, Diver,
    // Ichthyologist, IchthyologistGeneticist, SimpleWorker, Electrician.
    static readonly int[] PersonnelSalaries = { 1200, 1500, 1000, 1600, 2000, 800, 1100 };

    // The two senior roles are one person each: they keep their own name, and their hire card locks
    // once hired (DisableAfterHire).
    static readonly string[] PersonnelNames = { "Admin", "Sales Admin", "Diver", "Ichthyologist", "Geneticist", "SimpleWorker", "Electrician" };

    /// <summary>
    /// Indexed by the numeric value of PersonnelType, so personnelPrefabs[(int)type] is that role's
    /// prefab.
    /// </summary>
    static GameObject[] personnelPrefabs;
    /// <summary>
    /// Templates built on first request by their factory methods and reused afterwards.
    /// </summary>
    static GameObject workerCardPrefab, personnelEntryPrefab, personnelButtonPrefab;
    static GameObject scientistCardPrefab, queueCardPrefab, reportCardPrefab, treatmentSlotPrefab;

    /// <summary>
    /// BuildPersonnelPanel builds the personnel prefabs and the worker card. The later steps build
    /// the building-panel rows, the lab cards and the treatment shop.
    /// </summary>
    static partial void BuildStaffArea()
    {
        BuildPersonnelPanel();
        BuildBuildingStaffViews();
        BuildLabViews();
        BuildTreatmentShop();
    }

    /// <summary>
    /// Returns the cached array when its first prefab still exists. Otherwise it builds one prefab
    /// per enum value and takes the name and salary at the same index from the two tables.
    /// </summary>
    static GameObject[] PersonnelPrefabs()
    {
        if (personnelPrefabs != null && personnelPrefabs[0] != null) return personnelPrefabs;
        // Enum.GetValues returns the values in numeric order. Each value indexes PersonnelNames
        // and PersonnelSalaries, so the tables must follow the same order. For example, Diver,
        // third in the list, gets the name "Diver" and a salary of 1000.
        var types = (PersonnelType[])System.Enum.GetValues(typeof(PersonnelType));
        personnelPrefabs = new GameObject[types.Length];
        foreach (var type in types)
        {
            var prefab = Engine.CreatePrefab(type.ToString());
            var data = prefab.AddComponent<PersonnelPrefabData>();
            data.type = type;
            data.workerName = PersonnelNames[(int)type];
            data.salary = PersonnelSalaries[(int)type];
            // Each portrait comes from Blank, keyed by the type name plus "Portrait".
            data.portrait = Blank(type + "Portrait");
            personnelPrefabs[(int)type] = prefab;
        }
        return personnelPrefabs;
    }

    /// <summary>The HUD's Personnel panel: hire cards, and the staff and buildings tabs.</summary>
    static void BuildPersonnelPanel()
    {
        var p = personnelPanel.transform;
        var manager = mainManagers.GetComponentInChildren<PersonnelManager>();

        var hire = Ui.Obj("Hire", p).transform;
        // One hire card per role. The card's GameObject is named after the type.
        foreach (var prefab in PersonnelPrefabs())
        {
            var data = prefab.GetComponent<PersonnelPrefabData>();
            var card = Ui.Obj(data.type.ToString(), hire).transform;
            Ui.Text(card, "Name", data.workerName);
            Ui.Text(card, "Salary", "Salary: " + data.salary);
            // Each button's lambda captures that iteration's prefab, so it hires its own role
            // through the manager.
            var button = Ui.Button(card, "HireButton", () => manager.HireFromPrefab(prefab));
            // Only roles whose display name differs from the enum name get a lock. That is
            // AdminSales ("Sales Admin") and IchthyologistGeneticist ("Geneticist"). Admin equals
            // its name and gets none.
            if (data.workerName != data.type.ToString())
            {
                var once = Ui.Add<DisableAfterHire>(card.gameObject);
                once.buyButton = button;
                // Disable is added after the hire listener, so on a click the hire runs first and
                // the button locks afterwards.
                button.onClick.AddListener(once.Disable);
            }
        }

        // PersonelTabs switches between the personnel list and the building list using the buttons
        // and panels bound here.
        var tabs = Ui.Add<PersonelTabs>(personnelPanel);
        tabs.personnelButton = Ui.Button(p, "PersonnelTab");
        tabs.personnelButtonText = Ui.Text(tabs.personnelButton.transform, "Label", "Personnel");
        tabs.buildingsButton = Ui.Button(p, "BuildingsTab");
        tabs.buildingsButtonText = Ui.Text(tabs.buildingsButton.transform, "Label", "Buildings");

        tabs.personnelPanel = Ui.Obj("Personnel", p);
        tabs.personnelListUI = Ui.Add<PersonnelListUI>(tabs.personnelPanel);
        tabs.personnelListUI.contentParent = Ui.Obj("Content", tabs.personnelPanel.transform).transform;
        // WorkerCardPrefab caches its result, so every card in the list comes from one template.
        tabs.personnelListUI.workerCardPrefab = WorkerCardPrefab();

        // The buildings tab is the building list that the buildings area puts in this panel.
        tabs.buildingListUI = p.Find("Buildings").GetComponent<BuildingListUI>();
        // The buildings tab's panel is the building list's own GameObject, not a new object.
        tabs.buildingsPanel = tabs.buildingListUI.gameObject;
    }

    /// <summary>A staff member's card in the personnel list: building, shift, rest, apply, fire and mood.</summary>
    static GameObject WorkerCardPrefab()
    {
        // Built once and then returned from the cache.
        if (workerCardPrefab != null) return workerCardPrefab;
        workerCardPrefab = Engine.CreatePrefab("WorkerCard");
        var card = Ui.Add<WorkerCardUI>(workerCardPrefab);
        var c = workerCardPrefab.transform;
        card.nameText = Ui.Text(c, "Name");
        card.salaryText = Ui.Text(c, "Salary");
        card.portraitImage = Ui.Child<Image>(c, "Portrait");

        var dropdown = Dropdown(c, "BuildingDropdown");
        // BuildingDropdownUI sits on the dropdown's GameObject and gets a reference to that
        // dropdown.
        card.buildingDropdown = Ui.Add<BuildingDropdownUI>(dropdown.gameObject);
        card.buildingDropdown.dropdown = dropdown;
        card.buildingDropdown.selectedBuildingIcon = Ui.Child<Image>(dropdown.transform, "Icon");
        // The selected building's label is a child of its icon.
        card.buildingDropdown.selectedBuildingLabel = Ui.Text(card.buildingDropdown.selectedBuildingIcon.transform, "Label");

        card.shiftPanel = Ui.Obj("ShiftPanel", c);
        card.shiftDurationDropdown = Dropdown(card.shiftPanel.transform, "ShiftDuration");
        card.shiftStartDropdown = Dropdown(card.shiftPanel.transform, "ShiftStart");
        card.restToggle = Ui.Child<Toggle>(c, "RestToggle");
        card.applyButton = Ui.Button(c, "ApplyButton");
        card.fireButton = Ui.Button(c, "FireButton");
        card.moodSlider = Ui.Child<Slider>(c, "Mood");
        card.moodText = Ui.Text(c, "MoodText");
        return workerCardPrefab;
    }

    /// <summary>A dropdown with the option template (Template/Viewport/Content/Item with a Toggle) that TMP needs.</summary>
    static TMP_Dropdown Dropdown(Transform parent, string name)
    {
        // The caption label sits directly on the dropdown. The option label sits on the template
        // item.
        var dropdown = Ui.Child<TMP_Dropdown>(parent, name);
        dropdown.captionText = Ui.Text(dropdown.transform, "Label");
        var template = Ui.Obj("Template", dropdown.transform);
        // Builds the chain Template/Viewport/Content/Item, with each object parented to the one
        // before it.
        var item = Ui.Obj("Item", Ui.Obj("Content", Ui.Obj("Viewport", template.transform).transform).transform);
        Ui.Add<Toggle>(item);
        dropdown.itemText = Ui.Text(item.transform, "ItemLabel");
        dropdown.template = (RectTransform)template.transform;
        // The template is a hidden prototype. TMP_Dropdown copies it when it opens the list.
        template.SetActive(false);
        return dropdown;
    }

    /// <summary>The rows of the building panel's Staff tab, and the no-staff message.</summary>
    static void BuildBuildingStaffViews()
    {
        var panel = mainBuildingPanel;
        // The building's no-staff panel gets its fixed message here.
        Ui.Text(panel.noPersonnelPanel.transform, "Message", "No staff assigned. Assign staff from the Personnel panel.");
        panel.assignedPersonnelInfoPrefab = PersonnelEntryPrefab();
        panel.availablePersonnelButtonPrefab = PersonnelButtonPrefab();
    }

    /// <summary>An assigned staff member's row in a building: name, salary, shift, energy, mood and remove.</summary>
    static GameObject PersonnelEntryPrefab()
    {
        // Cached after the first call, like the other templates.
        if (personnelEntryPrefab != null) return personnelEntryPrefab;
        personnelEntryPrefab = Engine.CreatePrefab("PersonnelEntry");
        var entry = Ui.Add<PersonnelUIEntry>(personnelEntryPrefab);
        var e = personnelEntryPrefab.transform;
        entry.nameText = Ui.Child<TextMeshProUGUI>(e, "Name");
        entry.salaryText = Ui.Child<TextMeshProUGUI>(e, "Salary");
        entry.infoText = Ui.Child<TextMeshProUGUI>(e, "Info");
        // Energy and mood use Percent sliders, so they read on a 0 to 100 scale.
        entry.energySlider = Percent(e, "Energy");
        entry.energyLabelText = Ui.Child<TextMeshProUGUI>(e, "EnergyLabel");
        entry.moodSlider = Percent(e, "Mood");
        entry.moodLabelText = Ui.Child<TextMeshProUGUI>(e, "MoodLabel");
        entry.portraitImage = Ui.Child<Image>(e, "Portrait");
        entry.removeButton = Ui.Button(e, "RemoveButton");
        return personnelEntryPrefab;
    }

    /// <summary>
    /// Only maxValue is raised to 100; minValue keeps the slider default of 0. A mood of 75 fills
    /// three quarters of the bar.
    /// </summary>
    static Slider Percent(Transform parent, string name)
    {
        var slider = Ui.Child<Slider>(parent, name);
        slider.maxValue = 100f;
        return slider;
    }

    static GameObject PersonnelButtonPrefab()
    {
        if (personnelButtonPrefab != null) return personnelButtonPrefab;
        personnelButtonPrefab = Engine.CreatePrefab("PersonnelButton");
        Ui.Add<Button>(personnelButtonPrefab);
        // The button and BuildingPersonnelEntryUI are on the same root GameObject.
        var entry = Ui.Add<BuildingPersonnelEntryUI>(personnelButtonPrefab);
        entry.nameText = Ui.Text(personnelButtonPrefab.transform, "Name");
        entry.portraitImage = Ui.Child<Image>(personnelButtonPrefab.transform, "Portrait");
        return personnelButtonPrefab;
    }

    /// <summary>
    /// The lab's cards: the scientist's card in the building panel's Diagnosis tab, which queues a
    /// diagnosis, and the cards of the lab's queue and reports, whose panels the frame keeps awake.
    /// </summary>
    static void BuildLabViews()
    {
        // Two fields of the building panel are set through Ui.Set by name.
        Ui.Set(mainBuildingPanel, "scientistCardPrefab", ScientistCardPrefab());
        // ReportCardPrefab is cached, so the building panel and the Reports panel share one report
        // template.
        Ui.Set(mainBuildingPanel, "reportCardPrefab", ReportCardPrefab());
        // Both panels are found by name under mainCanvas and must already carry these components.
        mainCanvas.Find("DiagnosisQueue").GetComponent<DiagnosisQueuePanelUI>().queueCardPrefab = QueueCardPrefab();
        mainCanvas.Find("Reports").GetComponent<ReportsPanelUI>().reportCardPrefab = ReportCardPrefab();
    }

    static GameObject ScientistCardPrefab()
    {
        if (scientistCardPrefab != null) return scientistCardPrefab;
        scientistCardPrefab = Engine.CreatePrefab("ScientistCard");
        var card = Ui.Add<DiagnosisPersonnelCardUI>(scientistCardPrefab);
        // The scientist card's fields are also set by name through Ui.Set, and the cage choice
        // uses the shared Dropdown layout.
        Ui.Set(card, "scientistNameText", Ui.Text(scientistCardPrefab.transform, "ScientistName"));
        Ui.Set(card, "cageDropdown", Dropdown(scientistCardPrefab.transform, "CageDropdown"));
        Ui.Set(card, "makeReportButton", Ui.Button(scientistCardPrefab.transform, "MakeReportButton"));
        return scientistCardPrefab;
    }

    static GameObject QueueCardPrefab()
    {
        if (queueCardPrefab != null) return queueCardPrefab;
        queueCardPrefab = Engine.CreatePrefab("QueueCard");
        var card = Ui.Add<DiagnosisQueueCardUI>(queueCardPrefab);
        card.descriptionText = Ui.Text(queueCardPrefab.transform, "Description");
        card.progressSlider = Ui.Child<Slider>(queueCardPrefab.transform, "Progress");
        card.discardButton = Ui.Button(queueCardPrefab.transform, "DiscardButton");
        return queueCardPrefab;
    }

    static GameObject ReportCardPrefab()
    {
        if (reportCardPrefab != null) return reportCardPrefab;
        reportCardPrefab = Engine.CreatePrefab("ReportCard");
        var card = Ui.Add<DiagnosisReportCardUI>(reportCardPrefab);
        var r = reportCardPrefab.transform;
        card.cageText = Ui.Text(r, "Cage");
        card.diagnosisText = Ui.Text(r, "Diagnosis");
        card.severityText = Ui.Text(r, "Severity");
        card.recommendationText = Ui.Text(r, "Recommendation");
        card.dateText = Ui.Text(r, "Date");
        // Treatment slots are instantiated into Slots from the shared TreatmentSlot template.
        card.treatmentSlotsContainer = Ui.Obj("Slots", r).transform;
        card.treatmentSlotPrefab = TreatmentSlotPrefab();
        card.applyTreatmentButton = Ui.Button(r, "ApplyTreatmentButton");
        card.vaccinateButton = Ui.Button(r, "VaccinateButton");
        card.discardButton = Ui.Button(r, "DiscardButton");
        // The three treatment sprites come from Blank, keyed by each treatment's name.
        card.tarpaulinSprite = Blank("Tarpaulin");
        card.hydrogenSprite = Blank("HydrogenPeroxide");
        card.formalinSprite = Blank("Formalin");
        return reportCardPrefab;
    }

    static GameObject TreatmentSlotPrefab()
    {
        // Built once and shared by every report card.
        if (treatmentSlotPrefab != null) return treatmentSlotPrefab;
        treatmentSlotPrefab = Engine.CreatePrefab("TreatmentSlot");
        var slot = Ui.Add<TreatmentSlotUI>(treatmentSlotPrefab);
        slot.icon = Ui.Child<Image>(treatmentSlotPrefab.transform, "Icon");
        slot.nameText = Ui.Text(treatmentSlotPrefab.transform, "Name");
        slot.amountText = Ui.Text(treatmentSlotPrefab.transform, "Amount");
        return treatmentSlotPrefab;
    }

    /// <summary>The Items tab's treatments: the tarpaulin at a flat price, the rest through the amount popup.</summary>
    static void BuildTreatmentShop()
    {
        // The treatment shop is a child named Treatments under the shop's Items panel.
        var shop = Ui.Child<TreatmentShopUI>(shopPanel.transform.Find("Items"), "Treatments");
        var t = shop.transform;
        // Each item button calls its matching TreatmentShopUI method directly.
        Ui.Button(t, "TarpaulinButton", shop.BuyTarpaulin);
        Ui.Button(t, "HydrogenPeroxideButton", shop.BuyHydrogenPeroxide);
        Ui.Button(t, "FormalinButton", shop.BuyFormalin);
        Ui.Button(t, "VaccinesButton", shop.BuyVaccines);
        Ui.Button(t, "VaccinationMachineButton", shop.RentVaccinationMachine);
        Ui.Button(t, "VaccinationCrewButton", shop.RentVaccinationCrew);

        // The amount popup's panel, slider, texts and buttons are handed to the shop by field name
        // through Ui.Set.
        var popup = Ui.Obj("BuyPanel", t);
        var b = popup.transform;
        Ui.Set(shop, "panel", popup);
        Ui.Set(shop, "titleText", Ui.Text(b, "Title"));
        Ui.Set(shop, "amountSlider", Ui.Child<Slider>(b, "Amount"));
        Ui.Set(shop, "amountText", Ui.Text(b, "AmountText"));
        Ui.Set(shop, "priceText", Ui.Text(b, "PriceText"));
        Ui.Set(shop, "confirmButton", Ui.Button(b, "ConfirmButton"));
        Ui.Set(shop, "cancelButton", Ui.Button(b, "CancelButton"));
    }
}

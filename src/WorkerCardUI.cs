/*
 * Shows one worker's name, salary, portrait and mood. It lets the player pick a building (or
 * several cages for a diver), a shift length, a start hour and a rest state, then apply the
 * assignment or fire the worker. The shift controls write into the PersonnelData as soon as they
 * change and only mark the card dirty. Apply validates the choices, checks for overlap, removes
 * every old building link and then creates the new ones. Start hours are rebuilt whenever the
 * building or duration changes, since the free hours depend on both.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using System.Collections.Generic;

public class WorkerCardUI : MonoBehaviour
{
    [Header("Main UI")]
    public TMP_Text nameText;
    public TMP_Text salaryText;
    public Image portraitImage;

    /// <summary>
    /// A value of -1 means the card is not tied to a cage slot; the slot only changes the name
    /// label.
    /// </summary>
    private int slotIndex = -1; // For divers, each card can map to one cage slot

    [Header("Assignment UI")]
    public BuildingDropdownUI buildingDropdown;

    [Header("Shift UI")]
    public GameObject shiftPanel;              // Panel that holds shift dropdowns
    public TMP_Dropdown shiftDurationDropdown; // (None / 6h / 8h / 10h)
    public TMP_Dropdown shiftStartDropdown;    // Start hour
    public Toggle restToggle;
    public Button applyButton;                 // Used to Assign

    [Header("🔥 Fire UI")]
    public Button fireButton;

    [Header("Mood UI")]
    public Slider moodSlider;
    public TMP_Text moodText;

    private PersonnelData worker;
    private bool isDirty = false;   // track changes since last Apply

    /// <summary>
    /// Shared by every card and filled once from loaded PersonnelPrefabData; it is a separate
    /// dictionary from the one in PersonnelUIEntry.
    /// </summary>
    private static Dictionary<PersonnelType, Sprite> portraitByRoleCache;

    /* ------------------------------------------------------
     * SETUP
     * ---------------------------------------------------- */
    public void Setup(PersonnelData data)
    {
        Setup(data, -1);
    }

    public void Setup(PersonnelData data, int diverSlotIndex)
    {
        // Both dropdown templates are checked before any options are filled, since TMP_Dropdown
        // builds its list from the template's item Toggle.
        EnsureDropdownTemplateValid(shiftDurationDropdown);
        EnsureDropdownTemplateValid(shiftStartDropdown);

        worker = data;
        slotIndex = diverSlotIndex;
        nameText.text = worker.name;
        salaryText.text = worker.salary + "/day";
        if (portraitImage != null)
        {
            portraitImage.sprite = ResolvePortrait(worker);
        }

        // A diver card tied to a slot names that slot one-based, so slotIndex 0 with maxCageSlots
        // 3 reads "(Cage Slot 1/3)".
        if (worker.role == PersonnelType.Diver && slotIndex >= 0)
        {
            worker.EnsureSlots();
            nameText.text = $"{worker.name} (Cage Slot {slotIndex + 1}/{worker.maxCageSlots})";
        }

        // Start with shifts hidden
        shiftPanel.SetActive(false);

        // This runs before buildingDropdown.Setup, so the first start-hour list is filtered
        // against whatever building the dropdown reports at that moment. OnBuildingChanged
        // rebuilds the list once a building is picked.
        InitializeShiftUI();

        // Assign building
        buildingDropdown.Setup(worker);
        // Assigning with = replaces any callback from an earlier Setup. A building change rebuilds
        // the start hours, because which hours overlap depends on the building, and enables Apply.
        buildingDropdown.OnBuildingChanged = () =>
        {
            Building b = buildingDropdown.GetSelectedBuilding();

            // Show shift panel only when supported
            if (b != null && BuildingSupportsShifts(b))
                shiftPanel.SetActive(true);
            else
                shiftPanel.SetActive(false);

            ResetStartHourDropdown();
            MarkDirty();
        };

        // Brings the panel in line with a building the dropdown already holds after Setup, since
        // the callback above fires only on a change.
        RefreshShiftPanelVisibility();

        // APPLY BUTTON
        applyButton.onClick.RemoveAllListeners();
        applyButton.onClick.AddListener(ApplyAssignment);
        // Apply stays disabled until some control marks the card dirty.
        applyButton.interactable = false;

        // Mood is a 0..100 value, so dividing by 100 puts 80 at 0.8 on the slider.
        moodSlider.value = worker.mood / 100f;
        moodText.text = worker.mood.ToString("0") + "%";

        // 🔥 FIRE BUTTON
        if (fireButton != null)
        {
            fireButton.onClick.RemoveAllListeners();
            fireButton.onClick.AddListener(FireWorker);
        }
    }

    /* ------------------------------------------------------
     * 🔥 FIRE WORKER
     * ---------------------------------------------------- */
    private void FireWorker()
    {
        if (worker == null) return;

        PersonnelManager.Instance.FirePersonnel(worker);
    }



    /* ------------------------------------------------------
     * SHIFT UI WIRING
     * ---------------------------------------------------- */
    private void InitializeShiftUI()
    {
        // Sanitize legacy/invalid saved state first.
        if (worker.shiftDuration == WorkShiftDuration.None)
            worker.shiftStartHour = -1;

        // The toggle shows the worker's saved rest state; opening the card changes nothing.
        restToggle.isOn = worker.status == WorkerStatus.Resting;

        // The duration dropdown is set up first because ResetStartHourDropdown reads
        // worker.shiftDuration to decide whether start hours are offered.
        SetupDurationDropdown();
        ResetStartHourDropdown();

        // Old handlers are removed before the new one is added, so repeated Setup calls on a
        // reused card do not stack them.
        restToggle.onValueChanged.RemoveAllListeners();
        restToggle.onValueChanged.AddListener(on =>
        {
            // The rest state is written to the worker as soon as the toggle flips; it takes effect
            // without Apply.
            worker.status = on ? WorkerStatus.Resting : WorkerStatus.Working;
            MarkDirty();
        });
    }

    private void RefreshShiftPanelVisibility()
    {
        Building selectedBuilding = buildingDropdown != null ? buildingDropdown.GetSelectedBuilding() : null;
        // A null-safe form of the rule in the OnBuildingChanged callback: the panel shows only for
        // a selected building that takes shifts.
        bool showShiftPanel = selectedBuilding != null && BuildingSupportsShifts(selectedBuilding);

        if (shiftPanel != null)
        {
            shiftPanel.SetActive(showShiftPanel);
        }
    }

    private void SetupDurationDropdown()
    {
        // Option index 0 is the placeholder (None), and indexes 1 to 3 are 6, 8 and 10 hours. The
        // listener and the restore switch below must keep this same order.
        shiftDurationDropdown.ClearOptions();
        shiftDurationDropdown.options.Add(new TMP_Dropdown.OptionData("Select Duration"));
        shiftDurationDropdown.options.Add(new TMP_Dropdown.OptionData("6 Hours"));
        shiftDurationDropdown.options.Add(new TMP_Dropdown.OptionData("8 Hours"));
        shiftDurationDropdown.options.Add(new TMP_Dropdown.OptionData("10 Hours"));

        shiftDurationDropdown.onValueChanged.RemoveAllListeners();
        shiftDurationDropdown.onValueChanged.AddListener(i =>
        {
            switch (i)
            {
                case 1: worker.shiftDuration = WorkShiftDuration.Hours6; break;
                case 2: worker.shiftDuration = WorkShiftDuration.Hours8; break;
                case 3: worker.shiftDuration = WorkShiftDuration.Hours10; break;
                default: worker.shiftDuration = WorkShiftDuration.None; break;
            }

            // A new duration changes where each shift ends, so the start hours are filtered again;
            // choosing None clears the start hour.
            ResetStartHourDropdown();
            MarkDirty();
        });

        // Force dropdown UI to match saved shiftDuration
        int uiIndex = 0;
        switch (worker.shiftDuration)
        {
            case WorkShiftDuration.Hours6: uiIndex = 1; break;
            case WorkShiftDuration.Hours8: uiIndex = 2; break;
            case WorkShiftDuration.Hours10: uiIndex = 3; break;
            default: uiIndex = 0; break;
        }
        // SetValueWithoutNotify shows the saved duration without firing the listener, so opening
        // the card neither rewrites the worker nor enables Apply.
        shiftDurationDropdown.SetValueWithoutNotify(uiIndex);
    }

    private void ResetStartHourDropdown()
    {
        shiftStartDropdown.ClearOptions();
        shiftStartDropdown.options.Add(new TMP_Dropdown.OptionData("Select Hour"));

        // With no duration, only the placeholder remains and the dropdown is locked. Clearing
        // shiftStartHour keeps a start hour from surviving without a length.
        if (worker.shiftDuration == WorkShiftDuration.None)
        {
            shiftStartDropdown.interactable = false;
            worker.shiftStartHour = -1;
            return;
        }

        shiftStartDropdown.interactable = true;
        RefreshStartHours();
    }

    /* ------------------------------------------------------
     * POPULATE START HOURS 00–23 WITH OVERLAP CHECK
     * ---------------------------------------------------- */
    private void RefreshStartHours()
    {
        shiftStartDropdown.ClearOptions();
        shiftStartDropdown.options.Add(new TMP_Dropdown.OptionData("Select Hour"));

        Building b = buildingDropdown.GetSelectedBuilding();
        // The enum's integer value is used as the shift length in hours.
        int duration = (int)worker.shiftDuration;

        // Add hours 00–23 only if NO overlap
        for (int hour = 0; hour < 24; hour++)
        {
            bool allowed = true;

            if (b != null && BuildingSupportsShifts(b))
            {
                // end is not wrapped, so hour 20 with an 8-hour shift passes 20 and 28 to
                // HasOverlappingShift.
                int end = hour + duration;
                if (b.HasOverlappingShift(hour, end, worker))
                    allowed = false;
            }

            // Blocked hours are left out, so an option's index no longer equals its hour: if 00
            // and 01 are blocked, option 1 is "02:00". For this reason the listener reads the hour
            // from the label.
            if (allowed)
                shiftStartDropdown.options.Add(new TMP_Dropdown.OptionData(hour.ToString("00") + ":00"));
        }

        shiftStartDropdown.onValueChanged.RemoveAllListeners();
        shiftStartDropdown.onValueChanged.AddListener(i =>
        {
            if (i == 0) worker.shiftStartHour = -1;
            else
            {
                // Every hour label has the form "HH:00", so its first two characters parse to the
                // hour. Index 0 is the placeholder and clears the hour.
                string txt = shiftStartDropdown.options[i].text.Substring(0, 2);
                worker.shiftStartHour = int.Parse(txt);
            }

            MarkDirty();
        });

        // Force selected value to match worker's existing shift without notifying the listener
        int uiStartIndex = 0;
        // The saved hour is looked up by its label. If that hour is no longer offered, the
        // dropdown shows the placeholder while worker.shiftStartHour keeps its value.
        if (worker.shiftStartHour >= 0)
        {
            string label = worker.shiftStartHour.ToString("00") + ":00";

            for (int i = 1; i < shiftStartDropdown.options.Count; i++)
            {
                if (shiftStartDropdown.options[i].text == label)
                {
                    uiStartIndex = i;
                    break;
                }
            }
        }

        shiftStartDropdown.SetValueWithoutNotify(uiStartIndex);
    }

    /* ------------------------------------------------------
     * DIRTY FLAG
     * ---------------------------------------------------- */
    private void MarkDirty()
    {
        isDirty = true;
        // Apply turns both back off after a successful assignment.
        applyButton.interactable = true;
    }

    /* ------------------------------------------------------
     * CHECK WHAT TYPE OF BUILDING THIS IS
     * ---------------------------------------------------- */
    private bool BuildingSupportsShifts(Building b)
    {
        // This is the card's own list of shift buildings; during Apply, old links are sorted by
        // Building.SupportsShifts instead.
        return b.buildingType == BuildingCategory.Cage ||
               b.buildingType == BuildingCategory.RAS ||
               b.buildingType == BuildingCategory.PackagingUnit;
    }

    /* ------------------------------------------------------
     * VALIDATE FIELDS THEN ASSIGN
     * ---------------------------------------------------- */
    private bool IsReadyToAssign()
    {
        // Divers need at least one entry in the multi-selection, and other roles need a single
        // selected building. Both paths then also require GetSelectedBuilding, and that building
        // alone decides whether a duration and start hour are required.
        if (worker.role == PersonnelType.Diver)
        {
            var buildings = buildingDropdown.GetSelectedBuildings();
            if (buildings == null || buildings.Count == 0)
                return false;
        }
        else
        {
            if (buildingDropdown.GetSelectedBuilding() == null)
                return false;
        }

        Building b = buildingDropdown.GetSelectedBuilding();
        if (b == null) return false;

        // Non-shift buildings are always ready once building is chosen
        if (!BuildingSupportsShifts(b))
            return true;

        // For shift buildings we need duration + start hour
        if (worker.shiftDuration == WorkShiftDuration.None) return false;
        if (worker.shiftStartHour < 0) return false;

        return true;
    }

    /* ------------------------------------------------------
     * FINAL APPLY → ASSIGN
     * ---------------------------------------------------- */
    private void ApplyAssignment()
    {
        if (!IsReadyToAssign())
        {
            Debug.LogWarning("❌ Missing values — can't assign.");
            return;
        }

        Building b = buildingDropdown.GetSelectedBuilding();

        if (worker.role == PersonnelType.Diver)
        {
            worker.EnsureSlots();

            // With no selected cage free at these hours the apply fails before the old cages are
            // touched, so the diver keeps them.
            if (!buildingDropdown.GetSelectedBuildings().Any(c => c != null && c.CanAssignShift(worker, worker.shiftStartHour, (int)worker.shiftDuration)))
            {
                Debug.LogWarning("⛔ No valid cage assignment completed.");
                return;
            }

            // Remove this diver from all old cage assignments.
            foreach (var old in new List<Building>(worker.assignedBuildings))
            {
                if (old.SupportsShifts())
                {
                    old.personnelShifts.RemoveAll(s => s.worker == worker);
                }
                else if (old.assignedPersonnel == worker)
                {
                    old.assignedPersonnel = null;
                }

                worker.UnassignFromBuilding(old);
            }

            // All slot references are cleared so slots from the old assignment do not remain when
            // fewer cages are assigned now.
            for (int i = 0; i < worker.cageSlotBuildings.Count; i++)
                worker.cageSlotBuildings[i] = null;

            int start = worker.shiftStartHour;
            int dur = (int)worker.shiftDuration;
            int assigned = 0;

            foreach (Building selectedBuilding in buildingDropdown.GetSelectedBuildings())
            {
                if (selectedBuilding == null) continue;
                // At most maxCageSlots cages are taken, so with four selected and three slots the
                // fourth is ignored.
                if (assigned >= worker.maxCageSlots) break;

                // A cage that fails the check is skipped, so fewer cages than were selected may be
                // assigned. Slots are indexed by the count of successes, so they fill 0, 1, 2
                // without gaps even when a cage in between is skipped.
                if (!selectedBuilding.CanAssignShift(worker, start, dur))
                {
                    Debug.LogWarning($"⛔ Overlap on {selectedBuilding.buildingName} — skipped.");
                    continue;
                }

                selectedBuilding.AssignShift(worker);
                worker.SetSlotBuilding(assigned, selectedBuilding);
                assigned++;
            }

            Debug.Log($"✔ Assigned {worker.name} to {assigned} cage(s).");

            isDirty = false;
            applyButton.interactable = false;
            return;
        }

        if (b == null) return;

        // An overlap cancels the apply before the old links are touched, so the worker keeps them.
        if (BuildingSupportsShifts(b) && !b.CanAssignShift(worker, worker.shiftStartHour, (int)worker.shiftDuration))
        {
            Debug.LogWarning($"⛔ Overlap detected — canceled.");
            return;
        }

        // Remove worker from all old assignments/shifts.
        foreach (var old in new List<Building>(worker.assignedBuildings))
        {
            if (old.SupportsShifts())
            {
                old.personnelShifts.RemoveAll(s => s.worker == worker);
            }
            else if (old.assignedPersonnel == worker)
            {
                old.assignedPersonnel = null;
            }

            worker.UnassignFromBuilding(old);
        }

        // The building side is linked first, as a shift entry or the single worker slot, and then
        // the worker side.
        if (BuildingSupportsShifts(b))
        {
            b.AssignShift(worker);
        }
        else
        {
            // assign non-shift building
            b.assignedPersonnel = worker;
        }

        worker.AssignToBuilding(b);

        Debug.Log($"✔ Assigned {worker.name} → {b.buildingName}");

        isDirty = false;
        applyButton.interactable = false;
    }

    /// <summary>
    /// Makes sure a dropdown has a template whose Viewport/Content/Item carries a Toggle, the item
    /// TMP_Dropdown copies for each option. If the assigned template fails the check, a child named
    /// Template is tried. If that fails too, an error is logged and the dropdown is left unchanged.
    /// </summary>
    private static void EnsureDropdownTemplateValid(TMP_Dropdown dd)
    {
        bool IsTemplateValid(RectTransform template)
        {
            if (template == null) return false;

            Transform item = template.Find("Viewport/Content/Item");
            if (item == null) return false;

            return item.GetComponent<Toggle>() != null;
        }

        if (dd == null) return;
        if (IsTemplateValid(dd.template)) return;

        RectTransform validTemplate = null;

        // Prefer existing sibling "Template" if present.
        var sibling = dd.transform.Find("Template") as RectTransform;
        if (sibling != null && IsTemplateValid(sibling))
            validTemplate = sibling;

        if (validTemplate == null)
        {
            Debug.LogError("[WorkerCardUI] Invalid TMP_Dropdown template on " + dd.name + ". Assign a Template with an Item Toggle.");
            return;
        }

        dd.template = validTemplate;

        // itemText must belong to the same template instance.
        if (dd.itemText == null)
        {
            // itemText is filled only when it is empty. The true argument includes inactive
            // children, which matters because a dropdown template is normally kept inactive.
            var t = validTemplate.GetComponentInChildren<TMP_Text>(true);
            if (t != null) dd.itemText = t;
        }
    }

    /// <summary>
    /// Uses the worker's own portrait if set, otherwise the first loaded prefab portrait for the
    /// role, otherwise null.
    /// </summary>
    private static Sprite ResolvePortrait(PersonnelData data)
    {
        if (data == null) return null;

        if (data.portrait != null)
            return data.portrait;

        if (portraitByRoleCache == null)
        {
            portraitByRoleCache = new Dictionary<PersonnelType, Sprite>();
            var allPrefabData = Resources.FindObjectsOfTypeAll<PersonnelPrefabData>();
            foreach (var entry in allPrefabData)
            {
                if (entry == null || entry.portrait == null) continue;
                if (!portraitByRoleCache.ContainsKey(entry.type))
                {
                    portraitByRoleCache.Add(entry.type, entry.portrait);
                }
            }
        }

        if (portraitByRoleCache.TryGetValue(data.role, out Sprite portrait))
        {
            return portrait;
        }

        return null;
    }
}

/*
 * Drives a dropdown that assigns a worker to buildings and mirrors the choice in a preview icon
 * and label. Setup stores the worker, picks single or multi-select mode from the role, fills the
 * options from BuildingManager filtered by CanAssignTo, and seeds the selection from the worker's
 * assignedBuildings. Option index i matches validBuildings[i], with index 0 a null placeholder. In
 * multi-select mode each pick toggles a cage in a set and the dropdown snaps back to 0.
 * OnBuildingChanged lets the parent read GetSelectedBuilding or GetSelectedBuildings and persist
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BuildingDropdownUI : MonoBehaviour
{
    /// <summary>
    /// Preview label text shown when nothing is chosen in single-select mode; multi-select mode
    /// uses its own fixed text.
    /// </summary>
    [SerializeField] private string placeholderLabel = "Select Building";

    public TMP_Dropdown dropdown;
    public Image selectedBuildingIcon;
    public TMP_Text selectedBuildingLabel;

    private PersonnelData worker;
    private List<BuildingInfo> validBuildings = new List<BuildingInfo>();
    /// <summary>
    /// Cages ticked in multi-select mode; Setup fills it in single-select mode too, but it is only
    /// read when multiSelectMode is true.
    /// </summary>
    private readonly HashSet<Building> multiSelectedBuildings = new HashSet<Building>();
    private bool multiSelectMode;
    private Sprite placeholderSprite;
    private Color placeholderColor = Color.white;
    private bool placeholderCaptured;

    public System.Action OnBuildingChanged; // Callback for parent UI to persist assignment

    private void Awake()
    {
        if (selectedBuildingLabel == null && selectedBuildingIcon != null)
        {
            // Label is usually nested under the preview object.
            selectedBuildingLabel = selectedBuildingIcon.GetComponentInChildren<TMP_Text>(true);
        }

        // Taken here, before any building is shown, so the placeholder is the icon's authored
        // sprite and color.
        CapturePlaceholderVisual();
    }

    public void Setup(PersonnelData data)
    {
        worker = data;
        // Divers pick several cages; every other role, and a null worker, picks one building.
        multiSelectMode = worker != null && worker.role == PersonnelType.Diver;
        EnsureDropdownTemplateValid();
        PopulateDropdown();

        // Clearing first keeps repeated Setup calls from stacking handlers, which would run
        // OnDropdownChanged twice per pick and toggle a cage on and back off.
        dropdown.onValueChanged.RemoveAllListeners();
        dropdown.onValueChanged.AddListener(OnDropdownChanged);

        multiSelectedBuildings.Clear();
        if (worker != null && worker.assignedBuildings != null)
        {
            foreach (var assigned in worker.assignedBuildings)
            {
                if (assigned != null)
                    multiSelectedBuildings.Add(assigned);
            }
        }

        if (multiSelectMode)
        {
            // SetValueWithoutNotify keeps setup from firing OnBuildingChanged.
            dropdown.SetValueWithoutNotify(0);
            UpdateMultiSelectLabelsAndCaption();
            UpdateSelectedIconForMultiSelect();
            return;
        }

        // Set current building (if assigned)
        if (worker != null && worker.assignedBuildings.Count > 0)
        {
            var first = worker.assignedBuildings[0];
            // Returns -1 when the assigned building is not in the filtered list, and the dropdown
            // is then left as it was.
            int index = FindIndex(first);
            if (index >= 0)
            {
                // Unlike SetValueWithoutNotify, assigning value raises onValueChanged when it
                // differs, so OnDropdownChanged and OnBuildingChanged also run here.
                dropdown.value = index;
                SetSelectedVisual(first);
            }
        }
        else
        {
            dropdown.SetValueWithoutNotify(0);
            SetPlaceholderVisual();
        }
    }

    private void PopulateDropdown()
    {
        dropdown.ClearOptions();
        validBuildings.Clear();

        var options = new List<TMP_Dropdown.OptionData>();
        options.Add(new TMP_Dropdown.OptionData(multiSelectMode ? "Select Cages" : "Select Building", null, Color.white));
        // validBuildings and options grow in step, so a dropdown index reads straight into
        // validBuildings.
        validBuildings.Add(null); // Placeholder so index 0 is always "none/placeholder"

        foreach (var b in BuildingManager.Instance.allBuildings)
        {
            if (worker != null && worker.CanAssignTo(b))
            {
                validBuildings.Add(new BuildingInfo { building = b, name = b.buildingName, icon = b.buildingIcon });
                // Unticked boxes at first; UpdateMultiSelectLabelsAndCaption later rewrites them
                // from the set.
                string label = multiSelectMode ? "[ ] " + b.buildingName : b.buildingName;
                options.Add(new TMP_Dropdown.OptionData(label, b.buildingIcon, Color.white));
            }
        }

        dropdown.AddOptions(options);
    }

    private void OnDropdownChanged(int index)
    {
        if (!multiSelectMode)
        {
            // Single mode notifies on every change, including a return to the placeholder.
            OnBuildingChanged?.Invoke();

            if (index <= 0)
            {
                SetPlaceholderVisual();
                return;
            }

            var single = validBuildings[index].building;
            SetSelectedVisual(single);
            return;
        }

        // Picking the placeholder, or an index past the list, leaves the set unchanged.
        if (index <= 0 || index >= validBuildings.Count)
        {
            dropdown.SetValueWithoutNotify(0);
            return;
        }

        var selected = validBuildings[index].building;
        if (selected != null)
        {
            if (multiSelectedBuildings.Contains(selected))
            {
                multiSelectedBuildings.Remove(selected);
            }
            else
            {
                // At least one slot even with no worker or a zero limit. Example: with
                // maxCageSlots 4 and 4 cages ticked, a fifth pick shows the prompt and is not
                // added; unticking still works because the limit is checked only when adding.
                int maxSlots = Mathf.Max(1, worker != null ? worker.maxCageSlots : 1);
                if (multiSelectedBuildings.Count >= maxSlots)
                {
                    PromptsManager.Instance?.CreateNewPrompt($"You can select up to {maxSlots} cages for this diver.");
                    dropdown.SetValueWithoutNotify(0);
                    UpdateMultiSelectLabelsAndCaption();
                    return;
                }

                multiSelectedBuildings.Add(selected);
            }
        }

        UpdateMultiSelectLabelsAndCaption();
        UpdateSelectedIconForMultiSelect();
        // Snapping back to 0 keeps the caption showing the count, and a second pick of the same
        // cage still counts as a change, so it unticks.
        dropdown.SetValueWithoutNotify(0);
        // Reached only after a toggle, so a pick blocked by the limit does not notify.
        OnBuildingChanged?.Invoke();
    }

    public Building GetSelectedBuilding()
    {
        if (!multiSelectMode)
        {
            return dropdown.value <= 0 ? null : validBuildings[dropdown.value].building;
        }

        // Multi mode reads through GetSelectedBuildings and single mode goes the other way, so
        // these two methods never call each other in a loop.
        return GetSelectedBuildings().FirstOrDefault();
    }

    public List<Building> GetSelectedBuildings()
    {
        if (!multiSelectMode)
        {
            var single = GetSelectedBuilding();
            return single == null ? new List<Building>() : new List<Building> { single };
        }

        var ordered = new List<Building>();
        // Walks the options from index 1, so the result follows dropdown order rather than tick
        // order, and set members missing from the list are left out.
        for (int i = 1; i < validBuildings.Count; i++)
        {
            var b = validBuildings[i].building;
            if (b != null && multiSelectedBuildings.Contains(b))
                ordered.Add(b);
        }

        return ordered;
    }

    private int FindIndex(Building b)
    {
        for (int i = 1; i < validBuildings.Count; i++)
        {
            if (validBuildings[i].building == b)
                return i;
        }

        return -1;
    }

    private void UpdateMultiSelectLabelsAndCaption()
    {
        if (!multiSelectMode || dropdown == null || dropdown.options == null || dropdown.options.Count == 0)
            return;

        int selectedCount = 0;
        // Bounded by both lists in case the dropdown holds fewer options than validBuildings.
        for (int i = 1; i < validBuildings.Count && i < dropdown.options.Count; i++)
        {
            var b = validBuildings[i].building;
            bool isSelected = b != null && multiSelectedBuildings.Contains(b);
            string prefix = isSelected ? "[x] " : "[ ] ";
            dropdown.options[i].text = prefix + validBuildings[i].name;
            if (isSelected) selectedCount++;
        }

        // Example: two ticked cages give "Selected Cages (2)".
        dropdown.options[0].text = selectedCount > 0 ? $"Selected Cages ({selectedCount})" : "Select Cages";
        // Only option text changed, not the value, so without a refresh the caption would keep its
        // old text.
        dropdown.RefreshShownValue();
    }

    private void UpdateSelectedIconForMultiSelect()
    {
        // The preview shows the first ticked cage in dropdown order, or the placeholder when none
        // is ticked.
        var first = GetSelectedBuildings().FirstOrDefault();
        if (first != null)
            SetSelectedVisual(first);
        else
            SetPlaceholderVisual();
    }

    private void CapturePlaceholderVisual()
    {
        if (placeholderCaptured)
            return;

        if (selectedBuildingIcon != null)
        {
            placeholderSprite = selectedBuildingIcon.sprite;
            placeholderColor = selectedBuildingIcon.color;
        }

        placeholderCaptured = true;
    }

    private void SetPlaceholderVisual()
    {
        // Does nothing once Awake has captured; otherwise records the icon's current look first.
        CapturePlaceholderVisual();

        if (selectedBuildingIcon != null)
        {
            selectedBuildingIcon.sprite = placeholderSprite;
            selectedBuildingIcon.color = placeholderColor;
        }

        if (selectedBuildingLabel != null)
            selectedBuildingLabel.text = multiSelectMode ? "Select Cages" : placeholderLabel;
    }

    private void SetSelectedVisual(Building building)
    {
        if (building == null)
        {
            SetPlaceholderVisual();
            return;
        }

        if (selectedBuildingIcon != null)
        {
            selectedBuildingIcon.sprite = building.buildingIcon;
            // White so a tinted placeholder color does not carry over onto the building icon.
            selectedBuildingIcon.color = Color.white;
        }

        if (selectedBuildingLabel != null)
            selectedBuildingLabel.text = building.buildingName;
    }

    /// <summary>
    /// Needs a Toggle at Viewport/Content/Item under the template; if missing, falls back to a
    /// child named Template that has one, and otherwise logs an error and changes nothing.
    /// </summary>
    private void EnsureDropdownTemplateValid()
    {
        if (dropdown == null)
            return;

        // TMP dropdown requires Item toggle in the template hierarchy.
        bool IsTemplateValid(RectTransform template)
        {
            if (template == null)
                return false;

            var item = template.Find("Viewport/Content/Item");
            if (item == null)
                return false;

            return item.GetComponent<Toggle>() != null;
        }

        if (IsTemplateValid(dropdown.template))
            return;

        RectTransform validTemplate = null;

        // Prefer known original template first (BuildingDropdown/Template).
        var knownTemplate = dropdown.transform.Find("Template") as RectTransform;
        if (knownTemplate != null && IsTemplateValid(knownTemplate))
            validTemplate = knownTemplate;

        if (validTemplate == null)
        {
            Debug.LogError($"[BuildingDropdownUI] Invalid TMP_Dropdown template on {name}. Assign a Template with an Item Toggle.");
            return;
        }

        dropdown.template = validTemplate;

        // When itemText is unset, takes the first TMP_Text under the template, inactive ones
        // included.
        if (dropdown.itemText == null)
        {
            var label = validTemplate.GetComponentInChildren<TMPro.TMP_Text>(true);
            if (label != null)
                dropdown.itemText = label;
        }
    }

    /// <summary>
    /// Name and icon copied when options are built; multi-select labels are rebuilt from this
    /// cached name.
    /// </summary>
    [System.Serializable]
    public class BuildingInfo
    {
        public Building building;
        public string name;
        public Sprite icon;
    }
}

/*
 * Runs the lab panel card that lets the assigned scientist start a diagnosis on a chosen cage.
 * Setup stores the lab and scientist, finds the lab's LabController, fills the dropdown from
 * BuildingManager's cage list and wires the report button. StartDiagnosis reads the list again and
 * maps the dropdown index onto it. The index only matches the intended cage while that list keeps
 * the order and count it had when the dropdown was filled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class DiagnosisPersonnelCardUI : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] TMP_Dropdown cageDropdown;
    [SerializeField] Button makeReportButton;
    [SerializeField] TMP_Text scientistNameText;

    Building labBuilding;
    LabController labController;
    PersonnelData scientist;

    public void Setup(Building lab, PersonnelData assignedScientist)
    {
        labBuilding = lab;
        scientist = assignedScientist;


        labController = labBuilding.GetComponent<LabController>();
        if (labController == null)
        {
            Debug.LogError("LabController missing on Lab building!");
            // Returning here leaves the dropdown unfilled and the button without this card's
            // handler.
            return;
        }

        if (scientistNameText != null && scientist != null)
            scientistNameText.text = "Scientist: " + scientist.name;

        PopulateCageDropdown();

        // Clearing first means calling Setup again still queues only one diagnosis per click.
        makeReportButton.onClick.RemoveAllListeners();
        makeReportButton.onClick.AddListener(StartDiagnosis);
    }

    void PopulateCageDropdown()
    {
        cageDropdown.ClearOptions();

        foreach (Building b in BuildingManager.Instance.GetCageBuildings())
        {
            cageDropdown.options.Add(new TMP_Dropdown.OptionData(b.buildingName));
        }

        // Options were added to the list directly, so the caption is redrawn to show the current
        // choice.
        cageDropdown.RefreshShownValue();
    }

    void StartDiagnosis()
    {
        if (labController == null || scientist == null)
        {
            Debug.LogError("Cannot start diagnosis (missing lab or scientist)");
            return;
        }

        List<Building> cages = BuildingManager.Instance.GetCageBuildings();
        int idx = cageDropdown.value;

        // This catches an empty dropdown, where the value may still be 0, and a cage list that
        // shrank after the options were built.
        if (idx < 0 || idx >= cages.Count)
        {
            Debug.LogWarning("Invalid cage selected");
            return;
        }

        Building selectedCage = cages[idx];

        // 🔒 HAND CONTROL TO LAB
        labController.EnqueueDiagnosis(selectedCage, scientist);
    }
}

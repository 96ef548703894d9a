/*
 * Switches between a personnel view and a buildings view with two buttons. The chosen tab's panel
 * and optional focus object are shown and the other tab's are hidden. The button labels are
 * recolored and the chosen list is repopulated. Start wires the buttons and opens the personnel
 * tab first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PersonelTabs : MonoBehaviour
{
    [Header("Buttons")]
    public Button personnelButton;
    public Button buildingsButton;

    [Header("Button Texts")]
    public TMP_Text personnelButtonText;
    public TMP_Text buildingsButtonText;

    [Header("Panels")]
    public GameObject personnelPanel;
    public GameObject buildingsPanel;

    [Header("Focus Objects")]
    public GameObject personnelFocusObject;
    public GameObject buildingsFocusObject;

    [Header("List Scripts")]
    public PersonnelListUI personnelListUI;
    public BuildingListUI buildingListUI;

    [Header("Colors")]
    public Color activeColor = Color.yellow;
    public Color inactiveColor = Color.white;

    private void Start()
    {
        // The panels, labels and list scripts are used without null checks and must be assigned;
        // only the focus objects are optional.
        personnelButton.onClick.AddListener(ShowPersonnelTab);
        buildingsButton.onClick.AddListener(ShowBuildingsTab);

        ShowPersonnelTab(); // default open
    }

    public void ShowPersonnelTab()
    {
        personnelPanel.SetActive(true);
        buildingsPanel.SetActive(false);

        if (personnelFocusObject) personnelFocusObject.SetActive(true);
        if (buildingsFocusObject) buildingsFocusObject.SetActive(false);

        personnelButtonText.color = activeColor;
        buildingsButtonText.color = inactiveColor;

        // The list is rebuilt every time this tab is shown, so changes made while the other tab
        // was open appear here.
        personnelListUI.PopulatePersonnelCards();
    }

    public void ShowBuildingsTab()
    {
        personnelPanel.SetActive(false);
        buildingsPanel.SetActive(true);

        if (personnelFocusObject) personnelFocusObject.SetActive(false);
        if (buildingsFocusObject) buildingsFocusObject.SetActive(true);

        personnelButtonText.color = inactiveColor;
        buildingsButtonText.color = activeColor;

        buildingListUI.PopulateBuildingCards();
    }
}

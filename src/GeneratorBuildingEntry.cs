/*
 * One row in the generator hub panel for a single building. Setup stores the building and hub,
 * fills in the icon and name, wires the buttons, and shows Assign or Remove depending on whether
 * the hub already backs the building. Both actions go through GeneratorHub and then ask
 * GeneratorHubUI to rebuild its lists.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GeneratorBuildingEntry : MonoBehaviour
{
    [Header("🔗 UI References")]
    public Image buildingIcon;
    public TextMeshProUGUI buildingNameText;
    public Button assignButton;
    public Button removeButton;

    private Building targetBuilding;
    private GeneratorHub linkedGenerator;

    public void Setup(Building building, GeneratorHub generator)
    {
        targetBuilding = building;
        linkedGenerator = generator;

        if (buildingIcon != null && building != null && building.buildingIcon != null)
        {
            buildingIcon.sprite = building.buildingIcon;
        }

        if (buildingNameText != null && building != null)
        {
            buildingNameText.text = building.buildingName;
        }

        // Clearing listeners first means a repeated Setup on the same row does not stack extra
        // handlers.
        assignButton.onClick.RemoveAllListeners();
        assignButton.onClick.AddListener(AssignToGenerator);

        removeButton.onClick.RemoveAllListeners();
        removeButton.onClick.AddListener(RemoveFromGenerator);

        RefreshButtons();
    }

    private void RefreshButtons()
    {
        if (linkedGenerator == null || targetBuilding == null)
        {
            return;
        }

        // Exactly one of the two buttons ends up visible; with no building or hub, both keep their
        // prefab state.
        bool isAssigned = linkedGenerator.IsBacking(targetBuilding);

        assignButton.gameObject.SetActive(!isAssigned);
        removeButton.gameObject.SetActive(isAssigned);
    }

    private void AssignToGenerator()
    {
        if (targetBuilding == null || linkedGenerator == null)
        {
            return;
        }

        // Any false result from Assign is reported with the capacity prompt.
        if (!linkedGenerator.Assign(targetBuilding))
        {
            PromptsManager.Instance?.CreateNewPrompt("⚠️ Generator capacity reached.");
        }

        GeneratorHubUI.Instance?.ForceRefresh();
        RefreshButtons();
    }

    private void RemoveFromGenerator()
    {
        if (targetBuilding == null || linkedGenerator == null)
        {
            return;
        }

        linkedGenerator.Unassign(targetBuilding);

        GeneratorHubUI.Instance?.ForceRefresh();
        RefreshButtons();
    }
}

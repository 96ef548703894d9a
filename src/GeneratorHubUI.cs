/*
 * Singleton panel that lists the buildings one generator hub backs and the buildings it could
 * back, with one GeneratorBuildingEntry row each. Open subscribes to the hub's
 * OnAssignmentsChanged, so any assign or unassign rebuilds both lists. Hide unsubscribes, clears
 * the rows and forgets the hub. Candidates come from BuildingManager's list and leave out storage,
 * every building carrying a hub, and the hub's own building.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GeneratorHubUI : MonoBehaviour
{
    [Header("Panel")]
    public GameObject panel;

    [Header("Lists")]
    public Transform availableList;
    public Transform assignedList;

    [Header("Row Prefab")]
    public GameObject rowPrefab;

    [Header("Optional")]
    public Button closeButton;

    public TMP_Text titleText;

    private GeneratorHub currentHub;
    public static GeneratorHubUI Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            // Returning stops the duplicate from wiring the close button or hiding the shared
            // panel.
            return;
        }

        if (closeButton != null)
        {
            closeButton.onClick.AddListener(Close);
        }

        // Starts hidden, so the panel appears only after Open.
        Hide();
    }

    public void Open(GeneratorHub hub)
    {
        // Detaches from the previously open hub so its changes no longer rebuild this panel.
        if (currentHub != null)
        {
            currentHub.OnAssignmentsChanged -= Refresh;
        }

        currentHub = hub;

        if (panel != null)
        {
            panel.SetActive(true);
        }

        if (titleText != null && hub != null)
        {
            titleText.text = $"Generator Hub (Capacity {hub.capacity})";
        }

        if (currentHub != null)
        {
            currentHub.OnAssignmentsChanged += Refresh;
        }

        Refresh();
    }

    public void Hide()
    {
        if (currentHub != null)
        {
            currentHub.OnAssignmentsChanged -= Refresh;
        }

        if (panel != null)
        {
            panel.SetActive(false);
        }

        currentHub = null;

        Clear(availableList);
        Clear(assignedList);
    }

    public void Close()
    {
        Hide();
    }

    private void Clear(Transform t)
    {
        if (t == null)
        {
            return;
        }

        foreach (Transform child in t)
        {
            // Unity defers Destroy to the end of the frame, so old rows still exist while Refresh
            // adds new ones in the same frame.
            Destroy(child.gameObject);
        }
    }

    private void Refresh()
    {
        // A refresh with no hub, e.g. from ForceRefresh after Hide, just hides the panel.
        if (currentHub == null)
        {
            Hide();
            return;
        }

        Clear(availableList);
        Clear(assignedList);

        foreach (var b in currentHub.assignedBuildings)
        {
            var go = Instantiate(rowPrefab, assignedList);
            var row = go.GetComponent<GeneratorBuildingEntry>();
            row.Setup(b, currentHub);
        }

        var candidates = GetCandidateBuildings();
        foreach (var b in candidates)
        {
            // Buildings that are already assigned are skipped, so each building appears in only
            // one list.
            if (currentHub.assignedBuildings.Contains(b))
            {
                continue;
            }

            var go = Instantiate(rowPrefab, availableList);
            var row = go.GetComponent<GeneratorBuildingEntry>();
            row.Setup(b, currentHub);
        }
    }

    public void ForceRefresh()
    {
        Refresh();
    }

    private System.Collections.Generic.List<Building> GetCandidateBuildings()
    {
        System.Collections.Generic.List<Building> result = new System.Collections.Generic.List<Building>();

        // Reads allBuildings directly, so destroyed entries that are not yet pruned are caught by
        // the null check below.
        var all = BuildingManager.Instance.allBuildings;

        Building hubBuilding = currentHub != null ? currentHub.GetComponent<Building>() : null;

        foreach (var b in all)
        {
            if (b == null)
            {
                continue;
            }

            if (b.buildingType == BuildingCategory.Storage)
            {
                continue;
            }

            if (b.GetComponent<GeneratorHub>() != null)
            {
                continue;
            }

            if (hubBuilding != null && b == hubBuilding)
            {
                continue;
            }

            result.Add(b);
        }

        return result;
    }
    
}

/*
 * Tracks which buildings a generator hub backs during outages, up to capacity. Keeps a static list
 * of live hubs so any code can ask whether some hub backs a building. Assign first removes the
 * building from every other hub, so through Assign at most one hub backs it. Assign and Unassign
 * raise OnAssignmentsChanged for listeners such as the hub panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GeneratorHub : MonoBehaviour
{
    [Header("⚡ Hub Settings")]
    [Min(1)]
    public int capacity = 6;
    [Tooltip("Buildings backed by this hub during outages.")]
    public List<Building> assignedBuildings = new List<Building>();

    public event Action OnAssignmentsChanged;

    /// <summary>
    /// Static, so the list outlives scene loads; hubs join it in Awake and leave it in OnDestroy.
    /// </summary>
    private static readonly List<GeneratorHub> allHubs = new List<GeneratorHub>();

    public static IReadOnlyList<GeneratorHub> AllHubs => allHubs;

    public static bool IsBuildingBackedByAnyHub(Building b)
    {
        if (b == null)
        {
            return false;
        }

        foreach (var hub in allHubs)
        {
            if (hub != null && hub.IsBacking(b))
            {
                return true;
            }
        }

        return false;
    }

    private void Awake()
    {
        if (!allHubs.Contains(this))
        {
            allHubs.Add(this);
        }
    }

    private void OnDestroy()
    {
        allHubs.Remove(this);
    }

    public bool IsBacking(Building b)
    {
        return b != null && assignedBuildings.Contains(b);
    }

    /// <summary>
    /// Rejects null, a building already on this hub, and a full hub. Being on another hub does not
    /// block the assignment, because Assign moves the building.
    /// </summary>
    public bool CanAssign(Building b)
    {
        if (b == null)
        {
            return false;
        }

        if (assignedBuildings.Contains(b))
        {
            return false;
        }

        if (assignedBuildings.Count >= capacity)
        {
            return false;
        }

        return true;
    }

    public bool Assign(Building b)
    {
        if (!CanAssign(b))
        {
            return false;
        }

        // One backer active at a time:
        // remove this building from any other hub before assigning here.
        foreach (var hub in allHubs)
        {
            if (hub != null && hub != this && hub.assignedBuildings.Contains(b))
            {
                hub.assignedBuildings.Remove(b);
            }
        }

        assignedBuildings.Add(b);
        OnAssignmentsChanged?.Invoke();

        PromptsManager.Instance?.CreateNewPrompt(b.buildingName + " connected to Generator Hub.");

        return true;
    }

    public void Unassign(Building b)
    {
        if (b == null)
        {
            return;
        }

        // List.Remove returns false when b was not assigned, so no event or prompt fires in that
        // case.
        if (assignedBuildings.Remove(b))
        {
            OnAssignmentsChanged?.Invoke();
            PromptsManager.Instance?.CreateNewPrompt(b.buildingName + " disconnected from Generator Hub.");
        }
    }
}

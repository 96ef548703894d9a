/*
 * Holds one person's serializable record: role, pay, stats, shift settings and the buildings they
 * work in. CanAssignTo maps each role to the building categories it may take. Assign and unassign
 * calls keep state and status in step with assignedBuildings, Assigned/Working while it has
 * entries and Available/Resting when it empties. Divers also keep cageSlotBuildings, which
 * EnsureSlots sizes to exactly maxCageSlots before any slot read or write.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PersonnelData
{
    public string name;
    public PersonnelType role;
    public int salary;
    public Sprite portrait;

    [Range(0, 100)] public float experience;
    [Range(0, 100)] public float mood = 100f;
    [Range(0, 100)] public float energy = 100f;

    public PersonnelState state;
    public WorkerStatus status;
    public WorkShiftDuration shiftDuration;
    public List<Building> assignedBuildings = new List<Building>();

    /// <summary>
    /// -1 means no start hour chosen; IsShiftReady also needs a duration other than None.
    /// </summary>
    public int shiftStartHour = -1;
    public bool IsShiftReady => shiftStartHour >= 0 && shiftDuration != WorkShiftDuration.None;
    /// <summary>
    /// Adds the duration enum's integer value to the start hour, with no wrap past midnight.
    /// </summary>
    public int ShiftEndHour => shiftStartHour + (int)shiftDuration;

    public bool IsUnassigned => assignedBuildings.Count == 0;

    [Header("Diver Slots (only used when role = Diver)")]
    [Min(1)] public int maxCageSlots = 1;
    public List<Building> cageSlotBuildings = new List<Building>();

    /// <summary>
    /// Example: maxCageSlots 4 with one slot pads three nulls; with six slots it drops the last
    /// two.
    /// </summary>
    public void EnsureSlots()
    {
        if (maxCageSlots < 1)
            maxCageSlots = 1;

        while (cageSlotBuildings.Count < maxCageSlots)
            cageSlotBuildings.Add(null);

        if (cageSlotBuildings.Count > maxCageSlots)
            cageSlotBuildings.RemoveRange(maxCageSlots, cageSlotBuildings.Count - maxCageSlots);
    }

    public int GetAllowedSlotCountForCurrentCages()
    {
        int totalCages = BuildingManager.Instance != null
            ? BuildingManager.Instance.GetCageBuildings().Count
            : 0;

        // Example: 4 slots and 2 cage buildings allow 2; with no BuildingManager it allows 0.
        return Mathf.Clamp(Mathf.Min(maxCageSlots, totalCages), 0, maxCageSlots);
    }

    public bool CanAssignTo(Building building)
    {
        switch (role)
        {
            case PersonnelType.Admin:
            case PersonnelType.AdminSales:
                // Roles not listed below can never be assigned anywhere.
                return building.buildingType == BuildingCategory.Office;
            case PersonnelType.Ichthyologist:
            case PersonnelType.IchthyologistGeneticist:
                return building.buildingType == BuildingCategory.Laboratory;
            case PersonnelType.SimpleWorker:
                return building.buildingType == BuildingCategory.NoAssigned
                    || building.buildingType == BuildingCategory.PackagingUnit
                    || building.buildingType == BuildingCategory.RAS;
            case PersonnelType.Diver:
                return building.buildingType == BuildingCategory.Cage;
            case PersonnelType.Electrician:
                return building.buildingType == BuildingCategory.RAS
                    || building.buildingType == BuildingCategory.PackagingUnit;
            default:
                return false;
        }
    }

    public void AssignToBuilding(Building building)
    {
        // Skips duplicates but always marks the person Assigned and Working.
        if (!assignedBuildings.Contains(building))
            assignedBuildings.Add(building);

        state = PersonnelState.Assigned;
        status = WorkerStatus.Working;
    }

    public void UnassignFromBuilding(Building building)
    {
        // Removes one occurrence; for divers every slot holding the building is then cleared to
        // null.
        assignedBuildings.Remove(building);

        if (role == PersonnelType.Diver)
        {
            EnsureSlots();
            for (int i = 0; i < cageSlotBuildings.Count; i++)
            {
                if (cageSlotBuildings[i] == building)
                    cageSlotBuildings[i] = null;
            }
        }

        if (assignedBuildings.Count == 0)
        {
            state = PersonnelState.Available;
            status = WorkerStatus.Resting;
        }
    }

    public Building GetSlotBuilding(int slotIndex)
    {
        EnsureSlots();
        // Out-of-range indexes give null instead of throwing.
        if (slotIndex < 0 || slotIndex >= cageSlotBuildings.Count)
            return null;

        return cageSlotBuildings[slotIndex];
    }

    public void SetSlotBuilding(int slotIndex, Building building)
    {
        EnsureSlots();
        if (slotIndex < 0 || slotIndex >= cageSlotBuildings.Count)
            return;

        // Example: with slots [A, A, null, null], setting slot 0 to B keeps A in assignedBuildings
        // because slot 1 still holds it, then adds B.
        var oldBuilding = cageSlotBuildings[slotIndex];
        // Replacing a slot drops the old building from assignedBuildings, unless another slot
        // still holds it.
        if (oldBuilding != null && oldBuilding != building && cageSlotBuildings.FindAll(s => s == oldBuilding).Count == 1)
            assignedBuildings.Remove(oldBuilding);

        cageSlotBuildings[slotIndex] = building;

        if (building != null && !assignedBuildings.Contains(building))
            assignedBuildings.Add(building);

        // Clearing the last held slot with null therefore makes the diver Available and Resting.
        if (assignedBuildings.Count > 0)
        {
            state = PersonnelState.Assigned;
            status = WorkerStatus.Working;
        }
        else
        {
            state = PersonnelState.Available;
            status = WorkerStatus.Resting;
        }
    }
}

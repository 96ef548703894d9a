/*
 * Runs the daily personnel tick: once registered with GameTimeManager, SimulateDay walks the
 * roster. People without buildings are set to Resting; resting people get energy and mood reset to
 * 100 and their worked-day count cleared. Workers get hours from their assignments, lose energy by
 * those hours, and mood moves up or down from the 8-hour standard; every seventh consecutive
 * worked day restores energy instead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PersonnelSimManager : MonoBehaviour, ISimulatable
{
    private const int ENERGY_CYCLE_DAYS = 7;
    /// <summary>
    /// Consecutive worked days per person, keyed by the PersonnelData reference.
    /// </summary>
    private readonly Dictionary<PersonnelData, int> workedDaysInCycle = new Dictionary<PersonnelData, int>();

    void Start()
    {
        GameTimeManager.Instance?.RegisterSimulatable(this);
    }

    public void SimulateDay()
    {
        if (PersonnelManager.Instance == null || PersonnelManager.Instance.allPersonnel == null)
            return;

        foreach (var person in PersonnelManager.Instance.allPersonnel)
        {
            if (person == null)
                continue;

            // Done before the resting check, so people with no buildings get the full restore
            // below.
            if (person.assignedBuildings == null || person.assignedBuildings.Count == 0)
            {
                person.state = PersonnelState.Available;
                person.status = WorkerStatus.Resting;
            }

            if (person.status == WorkerStatus.Resting)
            {
                person.energy = 100f;
                person.mood = 100f;
                workedDaysInCycle[person] = 0;
                continue;
            }

            float workedHours = ResolveWorkedHours(person);

            int currentWorkedDays;
            workedDaysInCycle.TryGetValue(person, out currentWorkedDays);
            currentWorkedDays++;

            // Example: the seventh worked day in a row sets energy to 100 and restarts the count
            // at 0.
            if (currentWorkedDays >= ENERGY_CYCLE_DAYS)
            {
                // A full cycle of work days restores energy to 100%.
                person.energy = 100f;
                currentWorkedDays = 0;
            }
            else
            {
                float drop = ResolveDailyEnergyDrop(workedHours);
                person.energy = Mathf.Clamp(person.energy - drop, 0f, 100f);
            }

            workedDaysInCycle[person] = currentWorkedDays;
            person.mood = ResolveDailyMood(person.mood, workedHours);
        }
    }

    private static float ResolveDailyEnergyDrop(float workedHours)
    {
        float baseDrop = 100f / 7f;
        float overtimePenalty = Mathf.Max(0f, workedHours - 8f) * 2f;
        float relaxationBonus = Mathf.Max(0f, 8f - workedHours) * 1f;
        // Example: 8h gives 100/7, about 14.29; 10h adds 4 for about 18.29; 6h subtracts 2 for
        // about 12.29; the drop never goes below 6.
        return Mathf.Max(6f, baseDrop + overtimePenalty - relaxationBonus);
    }

    private static float ResolveDailyMood(float currentMood, float workedHours)
    {
        // Keep perfect mood when a worker runs the standard 8h shift exactly.
        if (Mathf.Abs(workedHours - 8f) <= 0.05f)
            return 100f;

        // Example: 10h from mood 90 gives 80; 6h from 90 gives 100 after the clamp.
        if (workedHours > 8f)
        {
            float overtimeLoss = (workedHours - 8f) * 5f;
            return Mathf.Clamp(currentMood - overtimeLoss, 0f, 100f);
        }

        float relaxBonus = (8f - workedHours) * 5f;
        return Mathf.Clamp(currentMood + relaxBonus, 0f, 100f);
    }

    private static float ResolveWorkedHours(PersonnelData person)
    {
        if (person == null)
            return 8f;

        if (HasAnyShiftWorkAssignment(person))
        {
            // The duration enum's integer value is read as hours; 0 or less falls back to 8, and
            // the result stays within 4 to 12.
            int selectedShift = (int)person.shiftDuration;
            if (selectedShift <= 0)
                selectedShift = 8;
            return Mathf.Clamp(selectedShift, 4, 12);
        }

        // Non-shift roles default to standard 8h.
        int assignedCount = person.assignedBuildings != null ? person.assignedBuildings.Count : 0;
        // Adds 1.5h per building beyond the first: three buildings give 11h, kept within 6 to 12.
        float projectedHours = 8f + (Mathf.Max(0, assignedCount - 1) * 1.5f);
        return Mathf.Clamp(projectedHours, 6f, 12f);
    }

    private static bool HasAnyShiftWorkAssignment(PersonnelData person)
    {
        if (person == null || person.assignedBuildings == null)
            return false;

        foreach (var building in person.assignedBuildings)
        {
            if (building != null && building.SupportsShifts())
                return true;
        }

        return false;
    }
}

/*
 * Owns the personnel roster as a singleton. Hiring, from a PersonnelData or from a prefab's
 * PersonnelPrefabData, gives default role names a per-role number, sizes cage slots, adds the
 * person, records it on the scoreboard and shows a prompt. Firing removes the person from each
 * building's shifts or single assignment before dropping them. OnPersonnelChanged is raised last
 * in each of these, once the roster is updated.
 */
using System.Collections.Generic;
using UnityEngine;

public class PersonnelManager : MonoBehaviour
{
    public static PersonnelManager Instance;

    public event System.Action OnPersonnelChanged;

    [Header("🧑‍🔧 All Personnel")]
    public List<PersonnelData> allPersonnel = new List<PersonnelData>();
    /// <summary>
    /// Per-role counters for numbered names; they only grow, so a fired person's number is not
    /// reused.
    /// </summary>
    private readonly Dictionary<PersonnelType, int> hireCountsByRole = new Dictionary<PersonnelType, int>();

    private void Awake()
    {
        // The first instance wins; later copies destroy their own GameObject.
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    public void ResetHireCounters()
    {
        // After this, numbering for each role restarts at 1.
        hireCountsByRole.Clear();
    }

    public List<PersonnelData> GetAvailablePersonnel()
    {
        List<PersonnelData> available = new List<PersonnelData>();

        foreach (var person in allPersonnel)
        {
            if (person == null) continue;
            if (person.state != PersonnelState.Available)
                continue;

            available.Add(person);
        }

        return available;
    }

    public List<PersonnelData> GetAssignedPersonnel()
    {
        return allPersonnel.FindAll(p => p != null && p.state == PersonnelState.Assigned);
    }

    public void HirePersonnel(PersonnelData newPerson)
    {
        if (newPerson == null)
            return;

        newPerson.state = PersonnelState.Available;
        newPerson.name = BuildNumberedName(newPerson.role, newPerson.name);
        SetupSlots(newPerson);
        allPersonnel.Add(newPerson);
        ScoreboardSystem.GetOrCreate()?.RegisterStaffHired();
        Debug.Log($"Hired: {newPerson.name}");
        PromptsManager.Instance?.CreateNewPrompt($"Hired: {newPerson.name}");
        OnPersonnelChanged?.Invoke();
    }

    public void HireFromPrefab(GameObject personnelPrefab)
    {
        if (personnelPrefab == null)
        {
            Debug.LogWarning("❌ HireFromPrefab called with NULL prefab!");
            return;
        }

        // Instantiated under this manager only to read its PersonnelPrefabData, then destroyed
        // below.
        var obj = Instantiate(personnelPrefab, transform);
        var prefabData = obj.GetComponent<PersonnelPrefabData>();

        if (prefabData == null)
        {
            Debug.LogWarning("❌ PersonnelPrefabData not found on prefab!");
            Destroy(obj);
            return;
        }

        // Fields come from the prefab; description is not copied.
        var person = new PersonnelData
        {
            name = BuildNumberedName(prefabData.type, prefabData.workerName),
            role = prefabData.type,
            salary = prefabData.salary,
            portrait = prefabData.portrait,
            state = PersonnelState.Available,

            // State
            energy = prefabData.startingEnergy,
            mood = prefabData.startingMood,
            experience = prefabData.startingXP
        };

        SetupSlots(person);
        allPersonnel.Add(person);
        ScoreboardSystem.GetOrCreate()?.RegisterStaffHired();
        Debug.Log($"Hired: {person.name}");
        PromptsManager.Instance?.CreateNewPrompt($"Hired: {person.name}");
        Destroy(obj); // Clean up prefab instance
        OnPersonnelChanged?.Invoke();
    }

    public void FirePersonnel(PersonnelData person)
    {
        if (person == null)
            return;

        if (person.assignedBuildings != null)
        {
            // Iterates a copy because UnassignFromBuilding removes from assignedBuildings.
            foreach (var building in new List<Building>(person.assignedBuildings))
            {
                if (building == null)
                    continue;

                // Shift buildings lose every shift entry for this person; other buildings clear
                // their single slot only when it points at this person.
                if (building.SupportsShifts())
                    building.personnelShifts.RemoveAll(s => s.worker == person);
                else if (building.assignedPersonnel == person)
                    building.assignedPersonnel = null;

                person.UnassignFromBuilding(building);
            }
        }

        allPersonnel.Remove(person);
        ScoreboardSystem.GetOrCreate()?.RegisterStaffLost();
        Debug.Log($"🔥 Fired: {person.name}");
        PromptsManager.Instance?.CreateNewPrompt($"🔥 Fired: {person.name}");
        OnPersonnelChanged?.Invoke();
    }

    private void SetupSlots(PersonnelData p)
    {
        if (p == null)
            return;

        if (p.role == PersonnelType.Diver)
            p.maxCageSlots = 4;
        else
            p.maxCageSlots = 1;

        p.EnsureSlots();
    }

    private string BuildNumberedName(PersonnelType role, string baseName)
    {
        // Example: role Diver with base name "diver" becomes "Diver 1", the next such hire "Diver
        // 2"; any other name is returned unchanged and uses no number.
        bool isDefaultRoleName = string.IsNullOrWhiteSpace(baseName) ||
                                 baseName.Equals(role.ToString(), System.StringComparison.OrdinalIgnoreCase) ||
                                 baseName.Equals("Diver", System.StringComparison.OrdinalIgnoreCase) ||
                                 baseName.Equals("Worker", System.StringComparison.OrdinalIgnoreCase) ||
                                 baseName.Equals("Electrician", System.StringComparison.OrdinalIgnoreCase) ||
                                 baseName.Equals("Admin", System.StringComparison.OrdinalIgnoreCase) ||
                                 baseName.Equals("Ichthyologist", System.StringComparison.OrdinalIgnoreCase);

        if (!isDefaultRoleName)
            return baseName;

        if (!hireCountsByRole.ContainsKey(role))
            hireCountsByRole[role] = 0;

        hireCountsByRole[role]++;
        return $"{role} {hireCountsByRole[role]}";
    }
}

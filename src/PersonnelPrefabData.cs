/*
 * Inspector-set identity, pay and starting stats on a personnel prefab; HireFromPrefab copies them
 * into a new PersonnelData and entry portraits are looked up by type.
 */
using UnityEngine;

public class PersonnelPrefabData : MonoBehaviour
{
    [Header("👤 Identity")]
    public string workerName;
    public PersonnelType type;
    public Sprite portrait;

    [Header("💼 Job Info")]
    public int salary;
    [TextArea] public string description;
    [Range(0, 100)]
    public float startingXP;

    [Header("📊 Starting Stats")]
    [Range(0, 100)]
    public float startingEnergy = 100f;

    [Range(0, 100)]
    public float startingMood = 100f;
}

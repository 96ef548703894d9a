/*
 * Shows a marker over a damaged building. While health is below 100 and the building is not
 * destroyed, UpdateIndicator spawns one prefab instance 3 units above the object, parented to it;
 * otherwise it removes the marker. Start disables the component when no BuildingHealth is present.
 * The marker changes only when UpdateIndicator is called.
 */
using UnityEngine;

public class BuildingRepairIndicator : MonoBehaviour
{
    public GameObject indicatorPrefab; // Red Exclamation Mark Prefab
    private GameObject indicatorInstance;

    private BuildingHealth health;

    void Start()
    {
        health = GetComponent<BuildingHealth>();
        if (health == null)
        {
            Debug.LogWarning("No BuildingHealth on " + gameObject.name);
            enabled = false;
            return;
        }
    }

    public void UpdateIndicator()
    {
        bool needRepair = (health.healthPercent < 100f && !health.destroyed);

        if (needRepair)
        {
            if (indicatorInstance == null)
            {
                indicatorInstance = Instantiate(indicatorPrefab, transform.position + Vector3.up * 3f, Quaternion.identity, transform);
            }
        }
        else
        {
            if (indicatorInstance != null)
            {
                Destroy(indicatorInstance);
                indicatorInstance = null;
            }
        }
    }
}

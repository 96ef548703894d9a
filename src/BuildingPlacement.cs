using UnityEngine;

/// <summary>
/// Placeholder component with no behaviour.
/// </summary>
public class BuildingPlacement : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

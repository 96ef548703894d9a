/*
 * Shows a disease icon over a cage whenever the fish assigned to its parent Building have an
 * active disease. The check is polled every frame, and the icon stays hidden while no cage or fish
 * is assigned.
 */
using UnityEngine;

public class CageDiseaseIndicator : MonoBehaviour
{
    [SerializeField] GameObject iconRoot;

    Building cage;
    FishPackSimulator fish;
    DiseaseTracker tracker;

    void Awake()
    {
        cage = GetComponentInParent<Building>();
        iconRoot.SetActive(false);
    }

    void Update()
    {
        if (cage == null || cage.assignedFish == null)
        {
            iconRoot.SetActive(false);
            return;
        }

        fish = cage.assignedFish;

        tracker = fish.GetComponent<DiseaseTracker>();
        // A fish pack with no DiseaseTracker counts as healthy.
        bool hasDisease = tracker != null && tracker.activeDisease != DiseaseType.None;

        iconRoot.SetActive(hasDisease);
    }
}

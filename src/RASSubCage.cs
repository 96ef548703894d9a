/*
 * Holds what is assigned to one sub-cage of an RAS unit: fish, personnel, feed and an item. Helper
 * checks say whether each assignment is usable, and GetInfo gives a one-line description. Being
 * serializable, it is stored inline in whatever Unity object holds it.
 */
using UnityEngine;

[System.Serializable]
public class RASSubCage
{
    public string cageName;       // e.g. "RAS Sub-Cage 1"
    public FishPackSimulator assignedFish;
    public PersonnelData assignedPersonnel;
    public FeedAssignment feedAssignment;
    public ItemData assignedItem; // future expandability

    public RASSubCage(string name)
    {
        cageName = name;
    }

    // --- Helpers ---
    public bool HasFish() => assignedFish != null && assignedFish.GetAliveFishCount() > 0;
    /// <summary>
    /// Needs a feed assignment whose referenced feed still has stock above zero; an empty feed
    /// counts as no feed.
    /// </summary>
    public bool HasFeed() => feedAssignment != null && feedAssignment.feedReference != null && feedAssignment.feedReference.currentQuantity > 0;
    public bool HasItem() => assignedItem != null;
    /// <summary>
    /// Personnel count only while their state is Assigned, so someone set here but in another state
    /// does not count.
    /// </summary>
    public bool HasPersonnel() => assignedPersonnel != null && assignedPersonnel.state == PersonnelState.Assigned;

    public string GetInfo()
    {
        // Gives "{cageName} → {fishName} (12 fish)"; a pack with no living fish shows "No fish".
        string fish = HasFish() ? $"{assignedFish.fishName} ({assignedFish.GetAliveFishCount()} fish)" : "No fish";
        return $"{cageName} → {fish}";
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages all active fish packs in the game.
/// Use this to track, query, and manage fish population.
/// </summary>
public class FishPackManager : MonoBehaviour
{
    /// <summary>
    /// Singleton instance for easy global access.
    /// Ensures only one FishPackManager exists in the scene.
    /// </summary>
    public static FishPackManager Instance { get; private set; }

    /// <summary>
    /// Master list of all fish packs currently in the game.
    /// </summary>
    [Header("🐠 All Fish Packs")]
    public List<FishPackSimulator> allFishPacks = new List<FishPackSimulator>();

    private void Awake()
    {
        // Simple singleton pattern setup
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject); // Prevent duplicate managers
        }
    }

    // ---------- 🔧 Methods to manage fish packs ----------

    /// <summary>
    /// Registers a new fish pack in the manager (if not already registered).
    /// </summary>
    public void RegisterFishPack(FishPackSimulator fishPack)
    {
        // Duplicate registrations are ignored, so each pack appears at most once.
        if (!allFishPacks.Contains(fishPack))
        {
            allFishPacks.Add(fishPack);
        }
    }

    /// <summary>
    /// Removes a fish pack from the manager.
    /// </summary>
    public void RemoveFishPack(FishPackSimulator fishPack)
    {
        if (allFishPacks.Contains(fishPack))
        {
            allFishPacks.Remove(fishPack);
        }
        // Delete the instantiated fish pack from the world
        if (fishPack != null)
        {
            Destroy(fishPack.gameObject);
        }
    }

    /// <summary>
    /// Returns a list of all fish packs that match a specific state.
    /// Example use: get all fish currently in cages.
    /// </summary>
    public List<FishPackSimulator> GetFishByState(FishState state)
    {
        return allFishPacks.FindAll(f => f.fishState == state);
    }

    /// <summary>
    /// Returns all fish in cages whose weight meets or exceeds their harvest threshold.
    /// </summary>
    public List<FishPackSimulator> GetHarvestReadyFish()
    {
        // Only packs in cages count; average weight is compared directly against
        // harvestThresholdKg.
        return allFishPacks.FindAll(f =>
            f.fishState == FishState.InCage &&
            f.GetAverageWeight() >= f.harvestThresholdKg);
    }

    /// <summary>
    /// Returns ALL fish that should appear in the Storage Inventory UI:
    /// - Fish currently in Storage
    /// - Fish that have been harvested
    /// </summary>
    public List<FishPackSimulator> GetFishVisibleInStorage()
    {
        return allFishPacks.FindAll(f =>
            f.fishState == FishState.InStorage ||
            f.fishState == FishState.Harvested);
    }

    /// <summary>
    /// Returns all fish currently registered in the game.
    /// </summary>
    public List<FishPackSimulator> GetAllFish()
    {
        // Return a copy of the list to prevent external modifications
        return new List<FishPackSimulator>(allFishPacks);
    }
}

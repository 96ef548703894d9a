/*
 * Keeps the list of feed stocks the player owns and sells more of them. A purchase reads price and
 * stats from a component on a shop prefab, charges the player through PlayerManager, and then
 * either adds a new FeedData entry or tops up the entry with the same name. Growth and emission
 * values from the prefab pass through two resolvers that fall back to per-name tables when the
 * prefab holds zero or the 0.04 default. After a sale the player and storage UIs are refreshed,
 * and other code lowers stock through DeductFeed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages all feed quantities in the game and handles buying new feed by spawning a prefab.
/// </summary>
public class FeedManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. A later duplicate destroys its whole GameObject, so any
    /// other components on that object go with it.
    /// </summary>
    public static FeedManager Instance;

    [Header("🌾 All Feed")]
    public List<FeedData> allFeed = new List<FeedData>();

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Adds a new feed type to the inventory.
    /// </summary>
    public void AddFeed(FeedData newFeed)
    {
        allFeed.Add(newFeed);
    }

    /// <summary>
    /// Returns all available feed with stock > 0.
    /// </summary>
    public List<FeedData> GetAvailableFeed()
    {
        // FindAll builds a new list, so callers can change that list without touching allFeed, but
        // the FeedData entries inside it are shared.
        return allFeed.FindAll(f => f.currentQuantity > 0);
    }

    /// <summary>
    /// Deducts amount from a feed's quantity.
    /// </summary>
    public void DeductFeed(FeedData feed, int amount)
    {
        // Stock never goes below zero: 30 in stock minus 50 leaves 0, not -20.
        feed.currentQuantity = Mathf.Max(0, feed.currentQuantity - amount);
    }

    /// <summary>
    /// Gets all known feed entries.
    /// </summary>
    public List<FeedData> GetAllFeed()
    {
        // Returns the live list itself, so any additions or removals by the caller change the
        // inventory.
        return allFeed;
    }

    /// <summary>
    /// Buys feed from a given prefab and spawns it under the controller.
    /// Clones quantity and price from the prefab.
    /// </summary>
    public bool BuyFeedFromPrefab(GameObject feedPrefab, int amountToBuy)
    {
        if (amountToBuy <= 0)
        {
            PromptsManager.Instance.CreateNewPrompt("Please select a valid amount.");
            return false;
        }

        // Spawn a temporary instance of the prefab
        GameObject spawned = Instantiate(feedPrefab, transform);

        // The prefab is instantiated only to read this component, and every exit path below
        // destroys the spawned copy again.
        FeedPrefabData prefabData = spawned.GetComponent<FeedPrefabData>();
        if (prefabData == null)
        {
            Debug.LogWarning("FeedPrefabData not found on prefab!");
            Destroy(spawned);
            return false;
        }

        // Price per unit comes from the batch: 1800 per 5000 gives 0.36, so 101 units cost 36.36,
        // which is rounded up to 37. A batch size of zero or less makes the feed free.
        float unitPrice = prefabData.batchSize > 0
            ? (float)prefabData.pricePerBatch / prefabData.batchSize
            : 0f;
        int totalCost = Mathf.CeilToInt(amountToBuy * unitPrice);

        // Check if player has enough money
        if (PlayerManager.Instance.currentMoney < totalCost)
        {
            PromptsManager.Instance.CreateNewPrompt("Not enough coins to buy this amount.");
            Destroy(spawned);
            return false;
        }

        // Deduct money
        PlayerManager.Instance.SpendMoney(totalCost);

        // Add or update feed quantity
        FeedData existing = allFeed.Find(f => f.feedName == prefabData.feedName);

        // The existing entry was matched above by exact, case-sensitive name, while these
        // resolvers compare trimmed, lowercase names.
        float resolvedGrowthModifierPercent = ResolveGrowthModifierPercent(
            prefabData.feedName,
            prefabData.growthModifierPercent);
        float resolvedGhgImpactPerKg = ResolveGhgImpactPerKg(
            prefabData.feedName,
            prefabData.ghgImpactPerKg);

        if (existing == null)
        {
            existing = new FeedData
            {
                feedName              = prefabData.feedName,
                description           = prefabData.description,
                growthModifierPercent = resolvedGrowthModifierPercent,
                ghgImpactPerKg        = resolvedGhgImpactPerKg,
                totalQuantity         = amountToBuy,
                currentQuantity       = amountToBuy
            };
            allFeed.Add(existing);
        }
        else
        {
            // A repeat purchase overwrites the description and stats with the latest prefab's
            // values, while the quantities add up.
            existing.description           = prefabData.description;
            existing.growthModifierPercent = resolvedGrowthModifierPercent;
            existing.ghgImpactPerKg        = resolvedGhgImpactPerKg;
            existing.totalQuantity   += amountToBuy;
            existing.currentQuantity += amountToBuy;
        }

        Debug.Log($"Bought {amountToBuy} of {prefabData.feedName} for {totalCost} coins.");
        PromptsManager.Instance.CreateNewPrompt($"Bought {amountToBuy:N0} of {prefabData.feedName} for {totalCost:N0} coins.");

        PlayerManager.Instance?.UpdateUI();
        FishUIPanelController.Instance?.RefreshStorageUI();

        Destroy(spawned);
        return true;
    }

    private static float ResolveGrowthModifierPercent(string feedName, float configuredPercent)
    {
        // A non-zero prefab value wins, and only zero falls through to the name table. For
        // example, "  EcoVeg " with 0 gives -2, and unknown names give 0.
        if (!Mathf.Approximately(configuredPercent, 0f))
        {
            return configuredPercent;
        }

        if (string.IsNullOrWhiteSpace(feedName))
        {
            return 0f;
        }

        string normalized = feedName.Trim().ToLowerInvariant();
        switch (normalized)
        {
            case "premium marine max":
                return 7f;
            case "insectboost":
                return 5f;
            case "hybrid pro":
                return 3f;
            case "ecoveg":
                return -2f;
            case "algae omega+":
                return 0f;
            default:
                return 0f;
        }
    }

    private static float ResolveGhgImpactPerKg(string feedName, float configuredImpact)
    {
        // Any positive value other than the 0.04 default wins. Otherwise the name table decides,
        // and the configured value is kept only when the table lands on 0.04. A prefab left at
        // 0.04 named InsectBoost yields 0.03, an unknown name keeps 0.04, and zero or negative
        // input with a blank name gives 0.04.
        if (configuredImpact > 0f && !Mathf.Approximately(configuredImpact, 0.04f))
        {
            return configuredImpact;
        }

        float profileImpact = string.IsNullOrWhiteSpace(feedName)
            ? (configuredImpact > 0f ? configuredImpact : 0.04f)
            : (feedName.Trim().ToLowerInvariant() switch
            {
                "premium marine max" => 0.08f,
                "insectboost" => 0.03f,
                "hybrid pro" => 0.05f,
                "ecoveg" => 0.04f,
                "algae omega+" => 0.02f,
                _ => 0.04f
            });

        if (Mathf.Approximately(profileImpact, 0.04f) && configuredImpact > 0f)
        {
            return configuredImpact;
        }

        return profileImpact;
    }
}

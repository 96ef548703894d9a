/*
 * Defines challenge records and a single manager that builds a fixed set of challenges, draws up
 * to three as the active set, adds progress to them by type and pays out rewards. Start builds the
 * master list and then picks, so the active set is empty until Start has run. Each pick, each real
 * progress change and each claim asks the challenge UI, if one exists, to rebuild.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class Challenge
{
    public string id;
    public string title;
    public string prompt;

    public ChallengeType type;
    public ChallengeRewardType rewardType;

    public int requiredAmount;
    public int currentAmount;

    public int rewardAmount;

    public bool isCompleted;
    public bool isClaimed;

    public Challenge(string title, string prompt, ChallengeType type, int requiredAmount,
                     ChallengeRewardType rewardType, int rewardAmount)
    {
        // A fresh GUID is made on every construction, so rebuilding the master list gives the same
        // challenges new ids.
        id = System.Guid.NewGuid().ToString();

        this.title = title;
        this.prompt = prompt;

        this.type = type;
        this.requiredAmount = requiredAmount;

        this.rewardType = rewardType;
        this.rewardAmount = rewardAmount;

        currentAmount = 0;
    }

    /// <summary>
    /// Max(1, …) stops a requiredAmount of zero from causing a divide by zero. For example, 30,000
    /// of 60,000 gives 0.5, and the clamp keeps the bar between 0 and 1.
    /// </summary>
    public float Progress =>

        Mathf.Clamp01((float)currentAmount / Mathf.Max(1, requiredAmount));
}

public class ChallengeManager : MonoBehaviour

{

    public static ChallengeManager Instance;

    [Header("All possible challenges")]

    public List<Challenge> masterList = new List<Challenge>();

    [Header("Active monthly challenges")]

    public List<Challenge> activeChallenges = new List<Challenge>();

    void Awake()
    {
        // The first manager to wake keeps the slot; any later one destroys its whole GameObject.
        if (Instance == null) Instance = this;

        else Destroy(gameObject);
    }

    void Start()
    {
        CreateMasterList();

        PickMonthlyChallenges();
    }

    /// <summary>
    /// Builds the full list of possible challenges that can appear.
    /// </summary>

    void CreateMasterList()
    {
        masterList.Clear();

        masterList.Add(new Challenge(
                title: "Harvest 60,000 Fish",
                prompt: "Harvest a total of 60,000 fish.",
                type: ChallengeType.HarvestFish,
                requiredAmount: 60000,
                rewardType: ChallengeRewardType.Coins,
                rewardAmount: 10000
                ));

        masterList.Add(new Challenge(
                title: "Harvest 350,000 Fish",
                prompt: "Harvest a total of 350,000 fish.",
                type: ChallengeType.HarvestFish,
                requiredAmount: 350000,
                rewardType: ChallengeRewardType.Coins,
                rewardAmount: 200000
                ));

        masterList.Add(new Challenge(
                title: "Sell Fish Worth 50,000 Coins",
                prompt: "Sell fish worth a total of 50,000 coins.",
                type: ChallengeType.SellFish,
                requiredAmount: 50000,
                rewardType: ChallengeRewardType.Coins,
                rewardAmount: 25000
                ));

        // Progress for this entry is counted in seconds, and ClaimReward does not read its
        // rewardAmount.
        masterList.Add(new Challenge(
                title: "Read a Wiki Article (3 minutes)",
                prompt: "Stay 3 minutes in a wiki article.",
                type: ChallengeType.WikiReading,
                requiredAmount: 180, // seconds (3 minutes)
                rewardType: ChallengeRewardType.StaffMoodFullRestore,
                rewardAmount: 1 // 1 = full restore flag
                ));


    }

    /// <summary>
    /// Pick 3 monthly challenges from masterList and reset their progress.
    /// </summary>

    public void PickMonthlyChallenges()
    {
        activeChallenges.Clear();

        // Active entries are the same objects as those in masterList, not copies, so the resets
        // below also change the master entries. Drawing from a copy and removing each pick means
        // no challenge is chosen twice.
        var pool = new List<Challenge>(masterList);
        if (pool.Count == 0)
        {
            ChallengeUIController.Instance?.RefreshUI();
            return;
        }

        // With the four built-in entries, three distinct ones are drawn; a shorter list gives all
        // of its entries.
        int toPick = Mathf.Min(3, pool.Count);
        for (int i = 0; i < toPick; i++)
        {
            int index = UnityEngine.Random.Range(0, pool.Count);
            Challenge c = pool[index];
            pool.RemoveAt(index);

            c.currentAmount = 0;
            c.isCompleted = false;
            c.isClaimed = false;
            activeChallenges.Add(c);
        }

        ChallengeUIController.Instance?.RefreshUI();
    }

/// <summary>
/// Adds progress to all active challenges of a specific type.
/// </summary>

    public void AddProgress(ChallengeType type, int amount)
    {
        if (amount <= 0) return;
        if (activeChallenges == null || activeChallenges.Count == 0) return;

        bool anyProgressChanged = false;
        foreach (var c in activeChallenges)
        {
            // Every active challenge of the given type advances, so two harvest challenges both
            // gain from one harvest. Completed or claimed ones are skipped.
            if (c.type == type && !c.isCompleted && !c.isClaimed)
            {
                int before = c.currentAmount;
                // Progress is capped at the target: 59,000 plus 5,000 toward 60,000 stores 60,000
                // and marks the challenge completed.
                c.currentAmount = Mathf.Clamp(c.currentAmount + amount, 0, c.requiredAmount);
                if (c.currentAmount >= c.requiredAmount) c.isCompleted = true;
                if (c.currentAmount != before) anyProgressChanged = true;
            }
        }

        // The UI is rebuilt only when some value actually moved, not on every call.
        if (anyProgressChanged)
        {
            ChallengeUIController.Instance?.RefreshUI();
        }
    }

/// <summary>
/// Reward the player.
/// </summary>

    public void ClaimReward(Challenge c)
    {
        // Marking the challenge claimed before paying stops a second click from paying again.
        if (!c.isCompleted || c.isClaimed) return;

        c.isClaimed = true;

        switch (c.rewardType)
        {
            case ChallengeRewardType.Coins:
                PlayerManager.Instance.AddMoney(c.rewardAmount);
                break;
            // Sets every staff member's mood to 100; rewardAmount is not used for this reward.
            case ChallengeRewardType.StaffMoodFullRestore:
                // restore mood for all staff
                foreach (var s in PersonnelManager.Instance.allPersonnel)
                    s.mood = 100f;
                break;
        }

        ChallengeUIController.Instance?.RefreshUI();
    }
  
}

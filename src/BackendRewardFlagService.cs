/*
 * Asks the backend for this device's profile at Start and on each RefreshFromBackend call, in a
 * coroutine that yields to PlayerProfileApiClient.GetProfile and then reads what its callback
 * stored. Rewards count as enabled only when the callback reported ok with a non-null profile and
 * either rewards switch is on. In that case the profile's rewardCategory number is cast to the
 * category; otherwise the category is None. The static CurrentRewardCategory changes, and
 * OnRewardCategoryChanged fires, only when that category differs from the one already held.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Reads this device's profile from the backend and keeps its reward category. Until a profile is
/// fetched with rewards enabled (offline, new player) the category is None.
/// </summary>
public class BackendRewardFlagService : MonoBehaviour
{
    public static BackendRewardFlagService Instance { get; private set; }

    public static RewardCategory CurrentRewardCategory { get; private set; } = RewardCategory.None;

    public static event Action<RewardCategory> OnRewardCategoryChanged;
    public static event Action<bool, bool> OnRewardFlagChanged;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        // Only the current Instance clears it, so destroying an older copy leaves a newer one
        // registered.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Start()
    {
        RefreshFromBackend();
    }

    public void RefreshFromBackend()
    {
        StartCoroutine(RefreshRoutine());
    }

    private IEnumerator RefreshRoutine()
    {
        // Makes sure a device id exists before it is sent to the backend.
        PlayerIdentity.Initialize();

        bool fetched = false;
        PlayerProfileApiClient.PlayerProfileData profile = null;
        string message = string.Empty;

        yield return PlayerProfileApiClient.GetProfile(
            PlayerIdentity.DeviceId,
            (ok, player, msg) =>
            {
                fetched = ok && player != null;
                profile = player;
                message = msg;
            });

        bool enabled = fetched && (profile.rewardsProgramEnabled || profile.manualRewardsEnabled);
        // rewardCategory carries RewardCategory's value: 0 None, 1 Top10 (Purple), 2 Top3 (Gold).
        RewardCategory category = enabled ? (RewardCategory)profile.rewardCategory : RewardCategory.None;

        if (fetched)
        {
            Debug.Log($"[BackendRewardFlagService] Rank {profile.rewardRank}, tier {profile.rewardTier}, category {category}.");
        }
        else
        {
            Debug.Log("[BackendRewardFlagService] No reward profile: " + message);
        }

        if (category != CurrentRewardCategory)
        {
            CurrentRewardCategory = category;
            OnRewardCategoryChanged?.Invoke(category);
        }

        OnRewardFlagChanged?.Invoke(fetched, enabled);
    }
}

/*
 * Turns the player's current backend reward category into gameplay multipliers for sell price and
 * production time. Each call reads BackendRewardFlagService.CurrentRewardCategory anew, so the
 * results follow category changes without caching.
 */
using UnityEngine;

public static class RewardBonusCalculator
{
    private const float Top10SellBoost = 0.005f;
    private const float Top3ExtraSellBoost = 0.01f;
    private const float Top10ProductionTimeReduction = 0.015f;

    public static float GetSellPriceMultiplier()
    {
        float boost = 0f;
        RewardCategory category = BackendRewardFlagService.CurrentRewardCategory;

        // Relies on the enum ordering, so any category at or above Top10 gets the base boost. One
        // that also reaches Top3 stacks both boosts: 1 + 0.005 + 0.01 = 1.015.
        if (category >= RewardCategory.Top10)
        {
            boost += Top10SellBoost;
        }

        if (category >= RewardCategory.Top3)
        {
            boost += Top3ExtraSellBoost;
        }

        return 1f + boost;
    }

    public static float GetProductionTimeMultiplier()
    {
        // Qualifying players get 0.985, meaning production takes 1.5% less time.
        return BackendRewardFlagService.CurrentRewardCategory >= RewardCategory.Top10
            ? 1f - Top10ProductionTimeReduction
            : 1f;
    }

    public static float GetProductionSpeedMultiplier()
    {
        // The floor prevents division by zero. A time multiplier of 0.985 gives a speed of about
        // 1.0152.
        float timeMultiplier = Mathf.Max(0.001f, GetProductionTimeMultiplier());
        return 1f / timeMultiplier;
    }
}

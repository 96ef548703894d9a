/// <summary>
/// What a challenge pays out; Coins, value 0, is the default.
/// </summary>
public enum ChallengeRewardType
{
    Coins,
    StaffMoodFullRestore
}

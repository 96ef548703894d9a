/// <summary>
/// One ladder under two names: the border shows Purple and Gold, the bonuses read Top10 and Top3.
/// Callers compare with >=, so the values rise with the tier; None (the blue border) is below them.
/// </summary>
public enum RewardCategory
{
    None = 0,
    Top10 = 1,
    Purple = Top10,
    Top3 = 2,
    Gold = Top3
}

/// <summary>
/// Challenge kinds; MarketManager adds each sale's coin amount to SellFish progress.
/// </summary>
public enum ChallengeType
{
    WikiReading,
    HarvestFish,
    SellFish
}

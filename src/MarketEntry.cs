using System.Collections.Generic;

/// <summary>
/// One lot on the market: the pack's figures when it was queued, the pack itself, the days it has
/// been on the market and the buyers who currently want it.
/// </summary>
public class MarketEntry
{
    public FishData fishData;
    public FishPackSimulator fishRef;
    public int marketDays;
    public List<MarketBuyerData> buyers = new List<MarketBuyerData>();
}

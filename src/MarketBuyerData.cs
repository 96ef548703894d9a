/// <summary>
/// A buyer's offer for a market lot. The buyer leaves once daysAlive reaches lifetime; an accepted
/// offer is paid paymentDelay days later.
/// </summary>
public class MarketBuyerData
{
    public string buyerName;
    public float priceMultiplier;
    public int paymentDelay;
    public int lifetime;
    public int daysAlive;
}

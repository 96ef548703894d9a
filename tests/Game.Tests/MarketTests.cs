using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The market: fridge lots, their buyers and the payments that follow a sale.</summary>
public class MarketTests : FarmTest
{
    /// <summary>A stored pack moved to the fridge and sent from there to the market.</summary>
    static FishPackSimulator FridgeLotOnMarket()
    {
        Build("Storage");
        Build("Fridge");
        var pack = BuyFish(20000);
        Run("click World/Grid/Storage(Clone)", $"click {FishList}/StorageFishRow(Clone)/FridgeButton",
            "click World/Grid/Fridge(Clone)", $"click {FishList}/FridgeFishRow(Clone)/SellButton");
        return pack;
    }

    [Fact]
    public void AFridgeLotSoldToABuyerIsPaidAfterTheBuyersDelayAndCountsAsSold()
    {
        var pack = FridgeLotOnMarket();
        Assert.Equal(FishState.InMarket, pack.fishState);
        float biomass = pack.GetTotalBiomassKg();
        Days(1);

        Run("click Canvas/HUD/MarketButton", "click Canvas/MarketPanel/Entries/EntryRow(Clone)");
        var buyer = MarketEntries().Single().buyers[0];
        // Red Drum sold before packaging is priced as whole fish without packaging: 6 coins a kg.
        int amount = Mathf.RoundToInt(6f * biomass * buyer.priceMultiplier);
        int money = Money;
        Run("click Canvas/MarketPanel/Buyers/BuyerRow(Clone)");
        Assert.Empty(MarketEntries());
        Assert.True(pack == null);
        Assert.Equal(20000, ScoreboardSystem.Instance.fishSoldTotal);
        Assert.Equal($"{buyer.buyerName}: {amount:N0} coins in {buyer.paymentDelay} days", Text("Canvas/MarketPanel/Payments/PaymentRow(Clone)/Label"));

        Days(buyer.paymentDelay - 1);
        Assert.Equal(money, Money);
        Days(1);
        Assert.Equal(money + amount, Money);
        Assert.Null(Host.Find("Canvas/MarketPanel/Payments/PaymentRow(Clone)"));
        NoErrors();
    }

    [Fact]
    public void ABuyerLeavesAtTheEndOfItsLifetime()
    {
        FridgeLotOnMarket();
        Days(1);
        var entry = MarketEntries().Single();
        var buyer = entry.buyers[0];

        Days(buyer.lifetime - 1);
        Assert.Contains(buyer, entry.buyers);
        Assert.Equal(buyer.lifetime - 1, buyer.daysAlive);
        Days(1);
        Assert.DoesNotContain(buyer, entry.buyers);
        NoErrors();
    }
}

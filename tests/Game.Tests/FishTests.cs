/*
 * Drives the main farm scene with typed clicks and sets, then checks the fish packs, buildings,
 * money and panel texts that change. Each test starts from FarmTest's new Red Drum game at Reno.
 * It builds, buys, installs and staffs through the helpers, and moves time on with Days, which
 * calls AdvanceOneDay once per day and then waits 0.1. The tests follow a pack from the shop into
 * storage, then into a cage or RAS tank, through feeding and growth, to harvest into the fridge,
 * packaging, and sale in storage or at market; they also cover spoilage and reloading a save. Each
 * test ends with NoErrors, so any engine error logged along the way fails it.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Fish, feed, harvest, packaging and sale in the main scene, driven by typed commands.</summary>
public class FishTests : FarmTest
{
    [Fact]
    public void FingerlingsOfTheSessionsSpeciesGoToStorageAndCostWholeBlocks()
    {
        // The storage comes first so the bought pack has a building to go to.
        var storage = Build("Storage");
        // 120,000 fish at the 0.625 base price make 75,000 coins. Elsewhere 20,000 fish still cost
        // 25,000, so a part of a block is charged in full.
        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/FishTab", "wait 0.1", "set Canvas/ShopPanel/Fish/Quantity 120000");
        Assert.Equal("Red Drum", Text("Canvas/ShopPanel/Fish/Name"));
        Assert.Equal("75,000 coins", Text("Canvas/ShopPanel/Fish/Price"));

        Run("click Canvas/ShopPanel/Fish/BuyButton", "click Canvas/ShopPanel/CloseButton");
        // Single also checks that the one purchase made exactly one pack.
        var pack = storage.storedFish.Single();
        Assert.Equal(("Red Drum", 120000, 0.625f), (pack.fishName, pack.GetAliveFishCount(), pack.basePricePerFish));
        Assert.Equal(25000, Money);
        Assert.Same(pack, FishPackManager.Instance.allFishPacks.Single());
        // Bought packs are kept under the scene's World/Fish object, and the manager's list holds
        // the same object.
        Assert.Same(Host.Find("World/Fish").transform, pack.transform.parent);

        Run("click World/Grid/Storage(Clone)");
        // Quantities on storage rows are shown with thousands separators.
        Assert.Equal("x120,000", Text(FishList + "/StorageFishRow(Clone)/Quantity"));
        NoErrors();
    }

    [Fact]
    public void BuyingWithoutTheMoneyIsRefused()
    {
        Build("Storage");
        PlayerManager.Instance.currentMoney = 1000;
        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/FishTab", "wait 0.1");
        // With only 1,000 coins, the Fish tab shows its NotEnough marker, and Run reports the
        // disabled buy button as not clickable instead of pressing it.
        Assert.True(Active("Canvas/ShopPanel/Fish/NotEnough"));
        Assert.StartsWith("not clickable", Run("click Canvas/ShopPanel/Fish/BuyButton"));

        // The feed button stays clickable and refuses through a prompt instead.
        Run("click Canvas/ShopPanel/FeedTab", "set Canvas/ShopPanel/Feed/Amount 5000", "click Canvas/ShopPanel/Feed/PremiumMarineMax/BuyButton");
        Assert.Equal("Not enough coins to buy this amount.", Prompts()[0]);
        // A refused purchase charges nothing and creates neither feed nor a pack.
        Assert.Equal(1000, Money);
        Assert.Empty(FeedManager.Instance.allFeed);
        Assert.Empty(FishPackManager.Instance.allFishPacks);
        NoErrors();
    }

    [Fact]
    public void ACageWithAFishnetTakesPartOfAPackAndHandlingCostsAFewFish()
    {
        var storage = Build("Storage");
        var cage = Build("SmallCage");
        var pack = BuyFish(100000);
        BuyItems("Fishnet");
        Install("SmallCage", 1);
        // Asks for 60,000 of the 100,000 fish, using the one fishnet installed above.
        AddFish(60000);

        Assert.Same(pack, storage.storedFish.Single());
        Assert.Equal(40000, pack.GetAliveFishCount());
        // The cage gets a new pack object, while the bought pack stays in storage with what was
        // not taken.
        var moved = cage.assignedFish;
        // Exactly 40,000 leave storage but only 58,200 to 58,800 arrive, so handling loses 1,200
        // to 1,800 fish, 2 to 3 % of those moved.
        Assert.InRange(moved.GetAliveFishCount(), 58200, 58800);
        Assert.Equal((FishState.InCage, cage, false), (moved.fishState, moved.currentBuilding, moved.inRAS));
        Assert.Equal($"x{moved.GetAliveFishCount():N0}", Text(FishList + "/FishCard(Clone)/Count"));
        // The assign panel closes once the move is confirmed.
        Assert.False(Active("Canvas/FishAssign/Panel"));
        NoErrors();
    }

    [Fact]
    public void ACageWithoutAFishnetRefusesFish()
    {
        var storage = Build("Storage");
        var cage = Build("SmallCage");
        var pack = BuyFish(20000);
        // No fishnet was bought or installed, so the cage is opened bare.
        Run("click World/Grid/SmallCage(Clone)");
        AddFish(20000);

        Assert.Equal("You need a fishnet to assign fish to this cage.", Prompts()[0]);
        Assert.Null(cage.assignedFish);
        Assert.Same(pack, storage.storedFish.Single());
        // A refused move leaves the whole pack in storage, with its state unchanged.
        Assert.Equal((FishState.InStorage, 20000), (pack.fishState, pack.GetAliveFishCount()));
        NoErrors();
    }

    [Fact]
    public void APackTakenOutOfItsCageGoesToAStorageAndStaysInTheCageWithoutOne()
    {
        var pack = InCage(20000);
        var cage = pack.currentBuilding;
        // With the only storage gone, the remove button has nowhere to send the pack, and it stays
        // assigned in the cage.
        BuildingManager.Instance.RemoveBuilding(BuildingManager.Instance.GetStorageBuildings()[0]);
        Run("click World/Grid/SmallCage(Clone)", $"click {FishList}/FishCard(Clone)/RemoveButton");
        Assert.Equal((FishState.InCage, pack), (pack.fishState, cage.assignedFish));

        // Once a storage stands again, the same two clicks move the pack there and free the cage.
        var storage = Build("Storage");
        Run("click World/Grid/SmallCage(Clone)", $"click {FishList}/FishCard(Clone)/RemoveButton");
        Assert.Equal((FishState.InStorage, null, storage), (pack.fishState, cage.assignedFish, pack.currentBuilding));
        Assert.Same(pack, storage.storedFish.Single());
        NoErrors();
    }

    [Fact]
    public void AFullRASTakesAPackPerTankAndItsButtonsStepThroughTheTanks()
    {
        var ras = Ras();
        BuyFish(40000);
        // Five RAS items are bought; Install then adds the first listed item five times, which
        // fills the set that HasAllRASItems checks.
        BuyItems("RAS_DrumFilter", "RAS_BeadFilter", "RAS_MBBR", "RAS_Ozone", "RAS_OxygenSystem");
        Install("RAS", 5);
        Assert.True(ras.HasAllRASItems());

        AddFish(20000);
        Run($"click {Panel}/RASNav/NextButton");
        // The index text shows six tanks, and the next button moves to the second.
        Assert.StartsWith("Tank 2/6", Text($"{Panel}/RASNav/Index"));
        // The second tank is empty, so its add-fish button is shown.
        Assert.True(Active($"{Panel}/Fish/AddFish"));
        AddFish(20000);

        var first = ras.rasSubCages[0].assignedFish;
        var second = ras.rasSubCages[1].assignedFish;
        Assert.NotSame(first, second);
        Assert.True(first.inRAS && second.inRAS);
        // Two moves of 20,000 take the whole 40,000 pack, so the storage list ends empty.
        Assert.Empty(BuildingManager.Instance.GetStorageBuildings()[0].storedFish);
        Assert.Equal($"x{second.GetAliveFishCount():N0}", Text(FishList + "/FishCard(Clone)/Count"));
        // Setting the threshold to the current weight makes the first pack harvestable at once.
        first.harvestThresholdKg = first.GetAverageWeight();
        Run($"click {Panel}/RASNav/PrevButton");
        Assert.StartsWith("Tank 1/6", Text($"{Panel}/RASNav/Index"));
        Assert.Equal($"x{first.GetAliveFishCount():N0}", Text(FishList + "/FishCard(Clone)/Count"));

        // A harvested pack leaves its tank for the fridge.
        Run($"click {FishList}/FishCard(Clone)/HarvestButton");
        // The fridge built by Ras takes the harvest, and the tank is emptied.
        Assert.Equal((FishState.InFridge_PrePackaging, null, false), (first.fishState, ras.rasSubCages[0].assignedFish, first.inRAS));
        NoErrors();
    }

    [Fact]
    public void ADayInACageGrowsTheFishAndTheCardShowsTheirState()
    {
        // The Camera item is installed next to the fishnet, so Install runs twice.
        var pack = InCage(20000, "Camera");
        float weight = pack.GetAverageWeight();
        float hunger = pack.GetAverageHunger();

        Days(1);
        Run("click World/Grid/SmallCage(Clone)");
        // One day with no feed bought adds 0.001 to 0.0075 kg to the average weight, and hunger
        // rises.
        Assert.InRange(pack.GetAverageWeight() - weight, 0.001f, 0.0075f);
        Assert.True(pack.GetAverageHunger() > hunger);
        // January at Reno is colder than the fish like.
        Assert.True(GameTimeManager.Instance.CurrentTemperature < pack.optimalTemperatureMin);
        // The cold, below the pack's optimal minimum, goes with stress above zero.
        Assert.True(pack.GetAverageStress() > 0f);
        // Hunger and stress are stored as fractions and shown as whole percentages.
        Assert.Equal($"Hunger: {pack.GetAverageHunger() * 100f:F0}%", Text(FishList + "/FishCard(Clone)/HungerText"));
        Assert.Equal($"Stress: {pack.GetAverageStress() * 100f:F0}%", Text(FishList + "/FishCard(Clone)/StressText"));
        Assert.StartsWith($"<b>Biomass:</b> {pack.GetTotalBiomassKg():N0} kg", Text(FishList + "/FishCard(Clone)/Stats"));
        NoErrors();
    }

    [Fact]
    public void BoughtFeedGivenToAStaffedCageIsEatenEachDay()
    {
        var pack = InCage(20000);
        var cage = pack.currentBuilding;
        // A diver is sent to building option 1, with shift settings 2 and 7.
        Staff(PersonnelType.Diver, 1, 2, 7);
        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/FeedTab", "set Canvas/ShopPanel/Feed/Amount 1000",
            "click Canvas/ShopPanel/Feed/InsectBoost/BuyButton", "click Canvas/ShopPanel/CloseButton");
        var feed = FeedManager.Instance.allFeed.Single();
        Assert.Equal(("InsectBoost", 1000, 5f), (feed.feedName, feed.currentQuantity, feed.growthModifierPercent));
        // The expected balance subtracts the fingerlings' 25,000 and the farm's further costs from
        // 100,000.
        Assert.Equal(100000 - 25000 - 2000 - 440, Money);

        // Assigns the only feed to the open cage at 2 kg a day.
        Run("click World/Grid/SmallCage(Clone)", $"click {Panel}/Feed/NoFeed/AddFeedButton",
            $"click {Panel}/Feed/FeedList/List/FeedButton(Clone)", $"set {Panel}/Feed/AssignedFeed/FeedCard(Clone)/DailyAmount 2");
        Assert.Same(feed, cage.feedAssignment.feedReference);
        Assert.Equal("Daily amount: 2 kg", Text($"{Panel}/Feed/AssignedFeed/FeedCard(Clone)/Daily"));

        Days(1);
        // One day eats 2 kg, so 1,000 falls to 998, and the pack's hunger drops to zero.
        Assert.Equal(998, feed.currentQuantity);
        Assert.Equal(0f, pack.GetAverageHunger());
        Assert.Equal("Total amount: 998 kg", Text($"{Panel}/Feed/AssignedFeed/FeedCard(Clone)/Total"));
        NoErrors();
    }

    [Fact]
    public void AFullFeedShareGrowsTheFishByTheFeedWhileUnfedFishStarve()
    {
        var ras = Ras();
        BuyFish(40000);
        BuyItems("RAS_DrumFilter", "RAS_BeadFilter", "RAS_MBBR", "RAS_Ozone", "RAS_OxygenSystem");
        Install("RAS", 5);
        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/FeedTab", "set Canvas/ShopPanel/Feed/Amount 1000",
            "click Canvas/ShopPanel/Feed/PremiumMarineMax/BuyButton", "click Canvas/ShopPanel/CloseButton", "click World/Grid/RAS(Clone)");
        AddFish(20000);
        // The feed goes to tank 1 before the panel moves to tank 2, so the second pack gets none.
        Run($"click {Panel}/Feed/NoFeed/AddFeedButton", $"click {Panel}/Feed/FeedList/List/FeedButton(Clone)",
            $"click {Panel}/RASNav/NextButton");
        AddFish(20000);
        var fed = ras.rasSubCages[0].assignedFish;
        var unfed = ras.rasSubCages[1].assignedFish;

        Days(8);
        // The tank's auto feeder gives at least the optimal share each day, and the feed adds 7 %.
        Assert.Equal(0f, fed.GetAverageHunger());
        // 0.005 + 8 × 0.0075 × 1.07 = 0.0692 kg, compared to three decimal places.
        Assert.Equal(0.005f + 8 * 0.0075f * 1.07f, fed.GetAverageWeight(), 3);
        Assert.True(FeedManager.Instance.allFeed.Single().currentQuantity < 1000);
        Assert.True(unfed.GetAverageHunger() > 0.9f);
        // The starving pack stays below 0.005 + 8 × 0.0075 × 0.9 = 0.059 kg.
        Assert.True(unfed.GetAverageWeight() < 0.005f + 8 * 0.0075f * 0.9f);
        Assert.True(unfed.lastStressHunger > 0);
        NoErrors();
    }

    [Fact]
    public void HarvestWaitsForTheThresholdWeightAndAFridgeWithRoom()
    {
        var pack = InCage(20000);
        var fridge = Build("Fridge");
        // 0.01 kg is above the fingerlings' weight, so the harvest button starts disabled.
        pack.harvestThresholdKg = 0.01f;
        Run("click World/Grid/SmallCage(Clone)");
        Assert.False(Interactable(FishList + "/FishCard(Clone)/HarvestButton"));

        Days(1);
        Run("click World/Grid/SmallCage(Clone)");
        // One day's growth reaches the threshold, and the button turns on.
        Assert.True(pack.GetAverageWeight() >= pack.harvestThresholdKg);
        Assert.True(Interactable(FishList + "/FishCard(Clone)/HarvestButton"));

        // Cutting the fridge's capacity to half the pack's biomass disables harvest again, so the
        // whole biomass must fit.
        fridge.maxFridgeCapacityKg = pack.GetTotalBiomassKg() / 2f;
        Run("click World/Grid/SmallCage(Clone)");
        Assert.False(Interactable(FishList + "/FishCard(Clone)/HarvestButton"));
        NoErrors();
    }

    [Fact]
    public void AHarvestIsPackagedAsChosenAndGoesBackToTheFridgeAndOnToTheMarket()
    {
        Build("Storage");
        var cage = Build("SmallCage");
        var fridge = Build("Fridge");
        var packaging = Build("PackagingUnit");
        BuyFish(20000);
        BuyItems("Fishnet");
        Install("SmallCage", 1);
        // Only 1,000 of the 20,000 fish go to the cage, which keeps the packaging job short.
        AddFish(1000);
        var pack = cage.assignedFish;
        pack.harvestThresholdKg = pack.GetAverageWeight();
        // A simple worker is sent to building option 1, with shift settings 3 and 1.
        Staff(PersonnelType.SimpleWorker, 1, 3, 1);

        Run("click World/Grid/SmallCage(Clone)", $"click {FishList}/FishCard(Clone)/HarvestButton");
        Assert.Null(cage.assignedFish);
        Assert.Equal((FishState.InFridge_PrePackaging, fridge), (pack.fishState, pack.currentBuilding));
        // The scoreboard adds the harvested pack's full biomass.
        Assert.Equal(pack.GetTotalBiomassKg(), ScoreboardSystem.Instance.harvestedBiomassKg);

        // The fridge row sends the pack to packaging, where the Fillets button picks the product.
        Run("click World/Grid/Fridge(Clone)", $"click {FishList}/FridgeFishRow(Clone)/PackageButton",
            "click World/Grid/PackagingUnit(Clone)", $"click {FishList}/PackagingFishRow(Clone)/FilletsButton");
        Assert.Equal((FishState.InPackaging, PackagingProductType.Fillets), (pack.fishState, pack.selectedProduct));
        // About a thousand fish at 0.03 hours each need two days of work; a ten-hour shift gives five calendar days.
        Assert.Equal(2, pack.requiredPackagingDays);
        // Once a product is chosen, the other product's button is locked.
        Assert.False(Interactable($"{FishList}/PackagingFishRow(Clone)/WholeButton"));
        Days(4);
        // After four days the job is unfinished, so the move-back button stays hidden; the fifth
        // day completes it.
        Assert.False(Active($"{FishList}/PackagingFishRow(Clone)/MoveToFridgeButton"));
        Days(1);
        Assert.Equal("Packaging (Fillets): 2.0/2 days", Text($"{FishList}/PackagingFishRow(Clone)/Progress"));

        Run($"click {FishList}/PackagingFishRow(Clone)/MoveToFridgeButton", "click World/Grid/Fridge(Clone)");
        Assert.Equal(FishState.InFridge_PostPackaging, pack.fishState);
        // A pack that has already been packaged has no package button in the fridge.
        Assert.False(Active($"{FishList}/FridgeFishRow(Clone)/PackageButton"));
        Run($"click {FishList}/FridgeFishRow(Clone)/SellButton");
        // Selling from the fridge moves the pack into one market lot and out of the fridge's list.
        Assert.Empty(fridge.storedFish);
        Assert.Equal(FishState.InMarket, pack.fishState);
        var lot = MarketEntries().Single();
        Assert.Equal((PackagingProductType.Fillets, pack.GetAliveFishCount()), (lot.fishData.productType, lot.fishData.fishCount));

        // One day passes before the market panel and its buyers are read.
        Days(1);
        Run("click Canvas/HUD/MarketButton", "click Canvas/MarketPanel/Entries/EntryRow(Clone)");
        // Red Drum fillets fetch 12 coins a kg.
        var buyer = lot.buyers[0];
        // The offer is 12 coins a kg times the lot's biomass times the buyer's multiplier, rounded
        // and shown with separators.
        Assert.StartsWith($"{buyer.buyerName}: {Mathf.RoundToInt(12f * lot.fishData.totalBiomassKg * buyer.priceMultiplier):N0} coins",
            Text("Canvas/MarketPanel/Buyers/BuyerRow(Clone)/Label"));
        NoErrors();
    }

    [Fact]
    public void StoredFishCountTheirDaysAndCanBeSoldOrMovedToTheFridge()
    {
        var storage = Build("Storage");
        var fridge = Build("Fridge");
        var sold = BuyFish(20000);
        var kept = BuyFish(20000);
        // Both packs sit in storage for three days.
        Days(3);

        Run("click World/Grid/Storage(Clone)");
        Assert.Equal("🧊 Stored: 3 days", Text(FishList + "/StorageFishRow(Clone)/DaysStored"));
        // Three of twenty days gone leaves 85 %; a twenty-day life also fits the waste seen in the
        // next test.
        Assert.Equal("85% Till Spoilage", Text(FishList + "/StorageFishRow(Clone)/SpoilageText"));
        int money = Money;
        Run($"click {FishList}/StorageFishRow(Clone)/SellButton");
        // Half the price paid for what is still fresh, times 1.2.
        Assert.Equal(money + Mathf.RoundToInt(25000 * 0.5f * 0.85f * 1.2f), Money);
        // The scoreboard counts fish sold, not coins.
        Assert.Equal(20000, ScoreboardSystem.Instance.fishSoldTotal);
        // Unity's overloaded == makes a destroyed object equal null, so the sale destroyed the
        // pack.
        Assert.True(sold == null);

        // The remaining row belongs to the kept pack.
        Run($"click {FishList}/StorageFishRow(Clone)/FridgeButton");
        Assert.Empty(storage.storedFish);
        Assert.Same(kept, fridge.storedFish.Single());
        // Moving to the fridge keeps the pack's three days in storage.
        Assert.Equal((FishState.InFridge_PrePackaging, 3), (kept.fishState, kept.GetDaysInStorage()));
        NoErrors();
    }

    [Fact]
    public void StoredFishCannotBeSoldNearTheirShelfLifeAndAreWastedAtIt()
    {
        var storage = Build("Storage");
        var pack = BuyFish(20000);
        Run("click World/Grid/Storage(Clone)");
        Days(17);
        // At 17 days the pack can still be sold; at 18 it cannot, and no waste button is offered.
        Assert.True(Interactable(FishList + "/StorageFishRow(Clone)/SellButton"));
        Days(1);
        Assert.False(Interactable(FishList + "/StorageFishRow(Clone)/SellButton"));
        Assert.False(Active(FishList + "/StorageFishRow(Clone)/WasteButton"));

        Days(2);
        // By day 20 the pack has been wasted on its own: destroyed, and gone from the storage, the
        // manager and the list.
        Assert.True(pack == null);
        Assert.Empty(storage.storedFish);
        Assert.Empty(FishPackManager.Instance.allFishPacks);
        Assert.Null(Host.Find(FishList + "/StorageFishRow(Clone)"));
        NoErrors();
    }

    [Fact]
    public void AStorageOpenedAfterItsPackSpoiledWastesItAndListsTheOthers()
    {
        var storage = Build("Storage");
        var spoiled = BuyFish(20000);
        // The first pack ages 21 days, past its life, before the second is bought.
        Days(21);
        var fresh = BuyFish(40000);

        // Opening the storage wastes the spoiled pack, so only the fresh one is listed.
        Run("click World/Grid/Storage(Clone)", "wait 0.1");
        Assert.True(spoiled == null);
        Assert.Same(fresh, storage.storedFish.Single());
        Assert.Equal("x40,000", Text(FishList + "/StorageFishRow(Clone)/Quantity"));
        NoErrors();
    }

    [Fact]
    public void ContinueBringsBackFishPacksInTheirPlaces()
    {
        // Three packs are set up in order: one in the cage, one moved to the fridge, and one left
        // in storage.
        InCage(20000);
        Build("Fridge");
        BuyFish(20000);
        Run("click World/Grid/Storage(Clone)", $"click {FishList}/StorageFishRow(Clone)/FridgeButton");
        BuyFish(20000);
        Days(2);
        // The private daysInCage field is read by reflection, so the snapshot covers it too.
        var daysInCage = typeof(FishPackSimulator).GetField("daysInCage", BindingFlags.Instance | BindingFlags.NonPublic);
        // Packs joins each pack's values in list order, so the comparison below checks the order
        // as well as the values.
        string Packs() => string.Join("; ", FishPackManager.Instance.allFishPacks.Select(p => $"{p.fishName} {p.GetAliveFishCount()} " +
            $"{p.GetTotalBiomassKg()} kg {p.GetAverageWeight()} kg {p.GetDaysInStorage()} {daysInCage.GetValue(p)} days {p.fishState} {p.inRAS}"));
        string saved = Packs();

        // Going back to the lobby and pressing Continue reloads the game from its save; the
        // one-second wait covers the scene change.
        Run("click Canvas/HUD/SettingsButton", "click Canvas/SettingsPanel/ReturnToLobbyButton",
            "click Canvas/SaveButtons/Continue", "wait 1");

        Assert.Equal(saved, Packs());
        var packs = FishPackManager.Instance.allFishPacks;
        Building Named(string name) => BuildingManager.Instance.allBuildings.Single(b => b.buildingName == name);
        // After loading, the list order matches buildings: cage, fridge, storage, and each
        // building points back to its pack.
        Assert.Same(Named("Small Cage"), packs[0].currentBuilding);
        Assert.Same(packs[0], Named("Small Cage").assignedFish);
        Assert.Same(packs[1], Named("Fridge").storedFish.Single());
        Assert.Same(packs[2], Named("Storage").storedFish.Single());
        NoErrors();
    }
}

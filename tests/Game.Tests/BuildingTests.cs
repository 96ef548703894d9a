/*
 * Each test drives the main scene with text commands given to Run, such as "click" on a hierarchy
 * path, "wait" in seconds and "drag" with screen points, then checks components, UI text and
 * manager singletons. Run's reply starts with "not clickable" when a control cannot be pressed,
 * which several tests use to prove a button is locked. Days moves the calendar on by whole days,
 * which is how energy, bills, outages and repairs are made to happen. Engine.Errors is checked at
 * the end of some tests, so any error logged during the clicks fails them. The Touches helper at
 * the end feeds raw finger states frame by frame, for the camera gestures that a single drag
 * cannot express.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Buildings, power, items and bills in the main scene, driven by typed commands.</summary>
public class BuildingTests : FarmTest
{
    /// <summary>Opens a placed building's panel and presses its upgrade button.</summary>
    static void Upgrade(string name)
    {
        // Instantiated buildings carry Unity's "(Clone)" suffix, so the path is the prefab name
        // plus that suffix. The building is clicked first so that the panel, and with it the
        // upgrade button, belongs to that building.
        Run($"click World/Grid/{name}(Clone)", "click Canvas/BuildingPanel/General/UpgradeButton");
    }

    [Fact]
    public void AChosenBuildingStandsOnTheGridNamedAndNumberedAndCancelDropsTheChoice()
    {
        // Choosing a card closes the shop and shows the confirm buttons. Nothing stands on the
        // grid until ConfirmButton is pressed.
        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/Buildings/Office/ChooseButton");
        Assert.False(Active("Canvas/ShopPanel"));
        Assert.True(Active("Canvas/BuildConfirm/Buttons"));
        Run("click Canvas/BuildConfirm/Buttons/ConfirmButton");
        Assert.False(Active("Canvas/BuildConfirm/Buttons"));
        var first = Host.Find("World/Grid/Office(Clone)").GetComponent<Building>();
        Assert.Equal("Office", first.buildingName);

        // Building a second office also renames the first one, from "Office" to "Office 1".
        // Numbering therefore applies to every building of a type, not only to the new one.
        var second = Build("Office");
        Assert.Equal("Office 1", first.buildingName);
        Assert.Equal("Office 2", second.buildingName);

        // Cancel after a choice hides the confirm buttons and adds nothing, so the count stays at
        // the two offices.
        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/Buildings/Fridge/ChooseButton",
            "click Canvas/BuildConfirm/Buttons/CancelButton");
        Assert.False(Active("Canvas/BuildConfirm/Buttons"));
        Assert.Equal(2, BuildingManager.Instance.allBuildings.Count);

        // The short wait lets the tooltip appear. Its title joins the numbered name to the type in
        // brackets, and its details give the level out of a maximum of 3.
        Run("click World/Grid/Office(Clone)", "wait 0.1");
        Assert.Equal("Office 1 (Office)", Text("Canvas/Tooltips/Tooltip(Clone)/Title"));
        Assert.Equal("Level: 1/3", Text("Canvas/Tooltips/Tooltip(Clone)/Details"));
        // Closing the panel removes the tooltip object entirely, not just hides it.
        Run("click Canvas/BuildingPanel/General/CloseButton", "wait 0.1");
        Assert.Null(Host.Find("Canvas/Tooltips/Tooltip(Clone)"));

        // The buildings tab holds one card per building, in building order, each labelled like the
        // tooltip title.
        Run("click Canvas/HUD/PersonnelButton", "click Canvas/PersonnelPanel/BuildingsTab");
        var cards = Object.FindObjectsOfType<BuildingCardUI>().Select(c => c.nameText.text).ToList();
        Assert.Equal(new[] { "Office 1 (Office)", "Office 2 (Office)" }, cards);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ALevelAndALargeCageOpenTheLaboratoryCard()
    {
        // With nothing built, the Office card is open and the Laboratory card is locked.
        Run("click Canvas/HUD/ShopButton");
        Assert.False(Active("Canvas/ShopPanel/Buildings/Office/Lock"));
        Assert.True(Active("Canvas/ShopPanel/Buildings/Laboratory/Lock"));

        Build("Storage");
        Build("Office");
        Upgrade("Office");
        Run("click Canvas/HUD/ShopButton");
        // A level-two office alone does not open the Laboratory.
        Assert.True(Active("Canvas/ShopPanel/Buildings/Laboratory/Lock"));

        Build("MediumCage");
        Run("click Canvas/HUD/ShopButton");
        // A medium cage does not count as the large cage the rule asks for, so the lock stays.
        Assert.True(Active("Canvas/ShopPanel/Buildings/Laboratory/Lock"));

        Build("LargeCage");
        Run("click Canvas/HUD/ShopButton");
        Assert.False(Active("Canvas/ShopPanel/Buildings/Laboratory/Lock"));
    }

    [Fact]
    public void RasOpensOnceAnOfficeAStorageAndAFridgeReachLevelTwo()
    {
        Build("Office");
        Build("Storage");
        Build("Fridge");
        Upgrade("Office");
        Upgrade("Storage");
        Run("click Canvas/HUD/ShopButton");
        // Two of the three buildings at level two are not enough, so RAS stays locked until the
        // fridge is upgraded too.
        Assert.True(Active("Canvas/ShopPanel/Buildings/RAS/Lock"));

        Upgrade("Fridge");
        Run("click Canvas/HUD/ShopButton");
        Assert.False(Active("Canvas/ShopPanel/Buildings/RAS/Lock"));
    }

    [Fact]
    public void EachBuildingOpensItsPanelAndAnUpgradeCostsHalfThenAllOfThePrice()
    {
        // Ras() yields a RAS building (see the last test but one), so a RAS is among the buildings
        // looped over below.
        Ras();
        foreach (var name in new[] { "SmallCage", "LargeCage", "ExtraLargeCage", "PackagingUnit", "Laboratory" }) Build(name);
        foreach (var building in BuildingManager.Instance.allBuildings)
        {
            Run($"click World/Grid/{building.name}");
            Assert.Equal(building.buildingName, Text("Canvas/BuildingPanel/General/Name"));
            // The upgrade button is shown for every building except cages and RAS.
            Assert.Equal(building.buildingType != BuildingCategory.Cage && building.buildingType != BuildingCategory.RAS,
                Active("Canvas/BuildingPanel/General/UpgradeButton"));
            Run("click Canvas/BuildingPanel/General/CloseButton");
        }
        Assert.Empty(Engine.Errors);

        // Money is reset so the upgrade sums below can be checked from a known 100,000.
        PlayerManager.Instance.SetMoney(100000);
        var fridge = Build("Fridge");
        // A level-one fridge holds 720,000 kg, and each upgrade adds 220,000: 940,000 at level 2
        // and 1,160,000 at level 3.
        Assert.Equal(720000f, fridge.maxFridgeCapacityKg);
        // The bracketed index picks one of several objects named Fridge(Clone); here the one just
        // built.
        Run("click World/Grid/Fridge(Clone)[2]");
        // The first upgrade costs 6,000, half of the 12,000 charged for the second. Together they
        // take 18,000, leaving 82,000.
        Assert.Equal("Upgrade Cost: 6,000 coins", Text("Canvas/BuildingPanel/General/UpgradeCost"));
        Run("click Canvas/BuildingPanel/General/UpgradeButton");
        Assert.Equal(2, fridge.level);
        Assert.Equal(940000f, fridge.maxFridgeCapacityKg);
        Assert.Equal(100000 - 6000, PlayerManager.Instance.currentMoney);

        Run("click World/Grid/Fridge(Clone)[2]");
        Assert.Equal("Upgrade Cost: 12,000 coins", Text("Canvas/BuildingPanel/General/UpgradeCost"));
        Run("click Canvas/BuildingPanel/General/UpgradeButton");
        Assert.Equal(3, fridge.level);
        Assert.Equal(1160000f, fridge.maxFridgeCapacityKg);
        Assert.Equal(100000 - 18000, PlayerManager.Instance.currentMoney);

        Run("click World/Grid/Fridge(Clone)[2]");
        // At level 3 the cost line reads "Max Level Reached" instead of a price.
        Assert.Equal("Max Level Reached", Text("Canvas/BuildingPanel/General/UpgradeCost"));
    }

    [Fact]
    public void AnUpgradeWithoutTheMoneyChangesNothing()
    {
        Build("Storage");
        var office = Build("Office");
        PlayerManager.Instance.SetMoney(1000);

        Run("click World/Grid/Office(Clone)");
        // With 1,000 coins the panel states the missing sum, and the button cannot be pressed.
        // Level and money both stay where they were.
        Assert.Equal("Not enough coins (4,000 needed)", Text("Canvas/BuildingPanel/General/UpgradeCost"));
        Assert.StartsWith("not clickable", Run("click Canvas/BuildingPanel/General/UpgradeButton"));
        Assert.Equal(1, office.level);
        Assert.Equal(1000, PlayerManager.Instance.currentMoney);
    }

    [Fact]
    public void EachDayTheBuildingsEnergyAndGhgReachTheAccount()
    {
        Build("SmallCage");
        Build("Office");
        Build("Fridge");
        Days(1);

        // An empty cage uses nothing; an office 2 and a fridge 10 a day, each within 8% (GHG 0.5 and 3, 6%).
        var player = PlayerManager.Instance;
        // Nominally 12 units of energy, so the range is 11.04 to 12.96. GHG is nominally 3.5, so
        // its range is 3.29 to 3.71.
        Assert.InRange(player.totalEnergyConsumed, 12f * 0.92f, 12f * 1.08f);
        Assert.InRange(player.GetTotalGHGEmissions(), 3.5f * 0.94f, 3.5f * 1.06f);
        // The HUD shows the run's and the day's energy, whole.
        Assert.InRange(int.Parse(Text("Canvas/HUD/Energy").Replace("Energy: ", "")), 11, 13);
        // After a single day the run's total and the day's total are the same amount, so both
        // labels fall in the same whole-number range.
        Assert.InRange(int.Parse(Text("Canvas/HUD/TodayEnergy").Replace("Today energy: ", "")), 11, 13);
    }

    [Fact]
    public void TheAccountFollowsAPurchaseAndTheEnergyUsedIntoTheMonthlyEnergyBill()
    {
        Build("Storage");
        Build("Fridge");
        var player = PlayerManager.Instance;
        // The thermometer costs 500, so money drops from 100,000 to 99,500, shown with a thousands
        // separator.
        BuyItems("Thermometer");
        Assert.Equal("99,500 coins", Text("Canvas/HUD/Money"));

        // January's last day adds a storage's 3 and a fridge's 10 (each within 8%) before February's bills.
        Days(30);
        // The total is read before the month's last day so the bill can be bounded from it. With a
        // nominal 390 plus 13, the bill is round(403 × 0.12) = 48.
        float energy = player.totalEnergyConsumed;
        Days(1);
        var bill = BillingManager.Instance.activeBills.Single(b => b.type == BillType.Energy);
        Assert.InRange(bill.amount, Mathf.RoundToInt((energy + 13f * 0.92f) * 0.12f), Mathf.RoundToInt((energy + 13f * 1.08f) * 0.12f));
        // Billing clears the running energy total, so each month's bill starts from zero.
        Assert.Equal(0f, player.totalEnergyConsumed);
    }

    [Fact]
    public void AHubBacksTheBuildingsItIsGivenAndSpotlightsLightTheFarm()
    {
        Build("Storage");
        var cage = Build("SmallCage");
        var hub = Build("GeneratorHub").GetComponent<GeneratorHub>();

        Run("click World/Grid/GeneratorHub(Clone)");
        // The hub panel lists eligible buildings under Available. Assigning moves a building's row
        // to Assigned, and Remove moves it back.
        Assert.Equal("Generator Hub (Capacity 6)", Text("Canvas/GeneratorHub/Panel/Title"));
        Assert.Equal("Small Cage", Text("Canvas/GeneratorHub/Panel/Available/GeneratorRow(Clone)/Name"));
        Run("click Canvas/GeneratorHub/Panel/Available/GeneratorRow(Clone)/AssignButton");
        Assert.True(hub.IsBacking(cage));
        Assert.Equal("Small Cage", Text("Canvas/GeneratorHub/Panel/Assigned/GeneratorRow(Clone)/Name"));
        Run("click Canvas/GeneratorHub/Panel/Assigned/GeneratorRow(Clone)/RemoveButton");
        Assert.False(hub.IsBacking(cage));

        BuyItems("SpotlightSystem");
        Assert.True(Host.Find("World/FarmLights/LightsRig").activeSelf);
        Assert.True(FarmLightsController.Instance.IsLightingOn());
        Assert.Equal(100000 - 1800, PlayerManager.Instance.currentMoney);
        // The spotlight system costs 1,800 and can be bought only once; afterwards its shop card
        // cannot be pressed.
        Assert.StartsWith("not clickable", Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/Items/SpotlightSystem"));
    }

    [Fact]
    public void AnOutageStopsAutoFeedersUnlessAHubBacksThem()
    {
        Build("Storage");
        var cage = Build("SmallCage");
        var hub = Build("GeneratorHub").GetComponent<GeneratorHub>();
        ItemManager.Instance.AssignItemToBuilding(new ItemData { itemName = "Auto Feeder", kind = ItemKind.AutoFeeder }, cage);
        var power = PowerManager.Instance;
        Assert.True(power.AreAutoFeedersEnabled(cage));

        Run("click Trigger Power Shortage (1 day)");
        Assert.True(power.IsOutageActive);
        // An outage turns the cage's auto feeder off. Assigning the cage to a hub turns it back on
        // at once, during the same outage.
        Assert.False(power.AreAutoFeedersEnabled(cage));
        hub.Assign(cage);
        Assert.True(power.AreAutoFeedersEnabled(cage));

        hub.Unassign(cage);
        // The hub backing is removed first, so the feeder is shown to come back because the
        // one-day outage ends, not because of the hub.
        Days(1);
        Assert.False(power.IsOutageActive);
        Assert.True(power.AreAutoFeedersEnabled(cage));
    }

    [Fact]
    public void AnItemIsBoughtFittedAndTakenOffAndAStormTornNetIsRepaired()
    {
        Build("Storage");
        var cage = Build("SmallCage");
        BuyItems("AutoFeeder", "Fishnet");
        // The auto feeder and the fishnet cost 5,000 together.
        Assert.Equal(100000 - 5000, PlayerManager.Instance.currentMoney);

        const string items = "Canvas/BuildingPanel/General/Items";
        // With no item fitted, the panel shows the NoItem button. After the first item is fitted
        // it shows an AddItemCard instead, which is why the second pick goes through a different
        // path.
        Run("click World/Grid/SmallCage(Clone)", $"click {items}/NoItem/AddItemButton");
        Assert.Equal("Fishnet", Text($"{items}/ItemList/List/ItemButton(Clone)/Image/ItemNameText"));
        Run($"click {items}/ItemList/List/ItemButton(Clone)");
        Run($"click {items}/AssignedItems/AddItemCard(Clone)/AddButton", $"click {items}/ItemList/List/ItemButton(Clone)");
        Assert.True(cage.GetComponent<BuildingCapabilities>().autoFeedersInstalled);
        Assert.True(cage.HasItem(ItemKind.Fishnet));

        // A storm takes 40% from a slightly damaged cage; it wrecks only a badly damaged one.
        cage.GetComponent<BuildingHealth>().healthPercent = 90f;
        Run("click Trigger Storm NOW", "click World/Grid/SmallCage(Clone)");
        // The storm takes 40 points, so health goes from 90 to 50, and the cage is not destroyed.
        Assert.Equal((50f, false), (cage.GetComponent<BuildingHealth>().healthPercent, cage.GetComponent<BuildingHealth>().destroyed));
        var net = cage.GetItemsOfKind(ItemKind.Fishnet)[0];
        Assert.InRange(net.netHealthPercent, 55f, 80f);
        // The net's health label is the same percentage with no decimals. Repairing sets it to 100
        // and hides the repair button.
        Assert.Equal($"{net.netHealthPercent:F0}%", Text("Canvas/BuildingPanel/General/FishnetHealth/Text"));
        Run("click Canvas/BuildingPanel/General/RepairFishnetButton");
        Assert.Equal(100f, net.netHealthPercent);
        Assert.False(Active("Canvas/BuildingPanel/General/RepairFishnetButton"));

        Assert.Equal("Fishnet", Text($"{items}/AssignedItems/ItemRow(Clone)/Name"));
        // Unassigned rows are taken from the top: first the fishnet, then the auto feeder. Both
        // return to the available items, giving 2.
        Run($"click {items}/AssignedItems/ItemRow(Clone)/UnassignButton");
        Assert.False(cage.HasItem(ItemKind.Fishnet));
        Assert.Equal("Auto Feeder", Text($"{items}/AssignedItems/ItemRow(Clone)/Name"));
        Run($"click {items}/AssignedItems/ItemRow(Clone)/UnassignButton");
        Assert.False(cage.GetComponent<BuildingCapabilities>().autoFeedersInstalled);
        Assert.Equal(2, ItemManager.Instance.GetAvailableItems().Count);
        // The cage's health is still 50, because only the net was repaired, so this second storm
        // wrecks it.
        Run("click Trigger Storm NOW");
        Assert.True(cage.GetComponent<BuildingHealth>().destroyed);
    }

    [Fact]
    public void AStormDamagesABuildingItsMarkerShowsAndTheFixButtonRepairsIt()
    {
        var office = Build("Office");
        Run("click Trigger Storm NOW");
        Assert.Equal("Storm", Text("Canvas/EventPopup/Panel/Title"));
        Days(1);
        // The repair marker is a child of the damaged building and appears only after a day has
        // passed.
        Assert.NotNull(Host.Find("World/Grid/Office(Clone)/RepairIndicator(Clone)"));

        Run("click World/Grid/Office(Clone)");
        Assert.Equal("98%", Text("Canvas/BuildingPanel/General/Health"));
        Run("click Canvas/BuildingPanel/General/FixButton");
        Assert.Equal(100f, office.GetComponent<BuildingHealth>().healthPercent);
        // Fixing restores full health and hides the Fix button. The marker goes away after the
        // next day and a short wait.
        Assert.False(Active("Canvas/BuildingPanel/General/FixButton"));
        Days(1);
        Run("wait 0.1");
        Assert.Null(Host.Find("World/Grid/Office(Clone)/RepairIndicator(Clone)"));
    }

    [Fact]
    public void MonthlyBillsComeWithTheAlertDotAndOneIsPaidFromTheList()
    {
        Build("Office");
        Days(31);
        // Thirty-one days cross into the next month, which issues the bills and shows the alert
        // dot.
        Assert.True(Active("Canvas/HUD/BillsButton/AlertDot"));
        var rows = Object.FindObjectsOfType<BillUI>(true).Select(b => b.labelText.text + ": " + b.amountText.text).ToList();
        Assert.Equal(3, rows.Count);
        Assert.Contains("Taxes: 500 coins", rows);
        Assert.Contains("Office Maintenance: 96 coins", rows);
        // The energy bill is the first row, and its amount depends on the energy used, so only its
        // label is checked.
        Assert.StartsWith("Energy Bill: ", rows[0]);

        Run("click Canvas/HUD/BillsButton");
        int money = PlayerManager.Instance.currentMoney;
        int energyBill = BillingManager.Instance.activeBills[0].amount;
        // Pressing the first row's button pays activeBills[0], the energy bill. Two bills remain,
        // so the dot stays.
        Run("click Canvas/BillsPanel/List/BillRow(Clone)/PayButton");
        Assert.Equal(money - energyBill, PlayerManager.Instance.currentMoney);
        Assert.Equal(2, Object.FindObjectsOfType<BillUI>().Length);
        Assert.True(Active("Canvas/HUD/BillsButton/AlertDot"));
    }

    [Fact]
    public void AnUnpaidBillRisesAfterThreeMonthsAndGetsItsFinalWarningAfterAYear()
    {
        // With nothing built, taxes are the only bill.
        Days(31);
        var taxes = BillingManager.Instance.activeBills.Single();
        Days(89);
        Assert.Equal(BillStage.Normal, taxes.stage);
        Days(1);
        // On the 90th day after issue, the unpaid taxes rise from 500 to 620.
        Assert.Equal(BillStage.Increased, taxes.stage);
        Assert.Equal(620, taxes.amount);

        Days(274);
        Assert.Equal(BillStage.Increased, taxes.stage);
        Days(1);
        // 89 + 1 + 274 + 1 = 365 days after issue the bill reaches its final warning, due 25 days
        // from today.
        Assert.Equal(BillStage.FinalWarning, taxes.stage);
        Assert.Equal(GameTimeManager.Instance.AbsoluteDay + 25, taxes.dueDay);
    }

    [Fact]
    public void TouchesPanAndZoomTheCameraWithinItsBoundsAndTheResetButtonPutsItBack()
    {
        var camera = Host.Find("World/Main Camera");
        var cam = camera.GetComponent<Camera>();
        Run("drag 500 500 400 500");
        // The camera starts at (0, 30, 0). A 100-pixel drag moves it 100 × 0.5 / 30 ≈ 1.667 units.
        Assert.Equal(100f * 0.5f / 30f, (camera.transform.position - new Vector3(0f, 30f, 0f)).magnitude, 3);

        // Drags far larger than the map stop the camera at 40 units from the centre on both x and
        // z.
        Run("drag 100 100 9100 100", "drag 100 100 100 9100");
        var p = camera.transform.position;
        Assert.Equal(40f, Mathf.Abs(p.x), 3);
        Assert.Equal(40f, Mathf.Abs(p.z), 3);

        // Four numbers per point pair give two fingers. The spread grows from 200 to 400 pixels,
        // bringing the field of view to 40.
        Run("drag 400 500 300 500 600 500 700 500");
        Assert.Equal(40f, cam.fieldOfView, 3);
        // A spread from 200 to 1,000 would zoom far past the limit, so the field of view stops at
        // its floor of 15.
        Run("drag 400 500 0 500 600 500 1000 500");
        Assert.Equal(15f, cam.fieldOfView);

        Run("click Canvas/HUD/ResetCameraButton", "wait 0.1");
        Assert.Equal(new Vector3(0f, 30f, 0f), camera.transform.position);
    }

    [Fact]
    public void AStaffedOfficeReadsTheFarmTemperatureUnlessAnOutageTakesItsSensors()
    {
        Build("Office");
        Staff(PersonnelType.Admin, 1);
        Days(3);
        // With one admin on staff, the office button reports the farm temperature to one decimal.
        Run("click World/Grid/Office(Clone)", $"click {Panel}/CheckTemperatureButton");
        // Prompts keep printable ASCII only, so the degree sign shows on the HUD alone.
        string reading = $"{GameTimeManager.Instance.CurrentTemperature:F1}";
        Assert.Contains($"Farm temperature: {reading}C", Prompts());
        Assert.Equal($"{reading}°C", Text("Canvas/HUD/Temperature"));

        Run("click Trigger Power Shortage (1 day)", $"click {Panel}/CheckTemperatureButton");
        // During an outage the same button reports that the sensors are offline.
        Assert.Contains("Power outage: office sensors are offline today.", Prompts());
    }

    [Fact]
    public void ACageReadsItsWaterTemperatureOnlyWithAThermometer()
    {
        Build("Storage");
        Build("SmallCage");
        BuyItems("Thermometer");
        Run("click World/Grid/SmallCage(Clone)");
        Assert.Equal("Install Thermometer", Text($"{Panel}/CheckWaterTemperatureButton/Label"));
        // A thermometer that is bought but not yet installed leaves the button labelled "Install
        // Thermometer" and unpressable.
        Assert.StartsWith("not clickable", Run($"click {Panel}/CheckWaterTemperatureButton"));

        Install("SmallCage", 1);
        Run($"click {Panel}/CheckWaterTemperatureButton");
        Assert.Contains(Prompts(), p => p.StartsWith("Water temperature reading: "));
    }

    [Fact]
    public void TheLockedRasCardTakesNoChoiceUntilItsRuleHolds()
    {
        Assert.StartsWith("not clickable", Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/Buildings/RAS/ChooseButton"));
        Assert.False(Active("Canvas/BuildConfirm/Buttons"));
        // Even while the card is locked, Ras() still produces a RAS building.
        Assert.Equal(BuildingCategory.RAS, Ras().buildingType);
    }

    [Fact]
    public void TwoPinchesInARowEachZoomByTheirOwnDistance()
    {
        // Each pinch widens the spread by 200 and takes 20 off the field of view, so two pinches
        // give 20. Neither pinch reuses the other's distance.
        Run("drag 400 500 300 500 600 500 700 500", "drag 400 500 300 500 600 500 700 500");
        var camera = Host.Find("World/Main Camera");
        Assert.Equal(20f, camera.GetComponent<Camera>().fieldOfView, 3);

        // A pinch that loses a finger: the one left neither pans from where it began, nor does a finger
        // put back zoom from the old spread.
        Touches((TouchPhase.Began, 100f, 0f));
        // Finger 1 lands at 600 while finger 0 is at 100, a spread of 500. Narrowing it to 300
        // zooms back out from 20 to 40.
        Touches((TouchPhase.Moved, 100f, 0f), (TouchPhase.Began, 600f, 0f));
        Touches((TouchPhase.Moved, 300f, 0f), (TouchPhase.Moved, 600f, 0f));
        var position = camera.transform.position;
        // With one finger left, the same position causes no pan jump, since the last position is
        // kept as the new start.
        Touches((TouchPhase.Moved, 300f, 0f));
        Assert.Equal(position, camera.transform.position);
        // A finger put back at 900 starts a new spread of 600 and does not zoom against the old
        // 300, so the field of view stays at 40.
        Touches((TouchPhase.Moved, 300f, 0f), (TouchPhase.Began, 900f, 0f));
        Assert.Equal(40f, camera.GetComponent<Camera>().fieldOfView, 3);
    }

    static void Touches(params (TouchPhase phase, float x, float y)[] fingers)
    {
        // Finger ids follow argument order, so a finger dropped and then added again reuses the
        // same id.
        Engine.SetTouches(fingers.Select((f, i) => new Touch { fingerId = i, phase = f.phase, position = new Vector2(f.x, f.y) }).ToArray());
        // The short wait lets a frame run so the camera reads these touches.
        Run("wait 0.01");
    }
}

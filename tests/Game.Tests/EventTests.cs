/*
 * Drives random events, monthly challenges, the journal, the guide tasks, the timeline, on-screen
 * prompts, panel switching and UI effects through the scene. It mostly clicks dev-panel buttons
 * named by their labels ("+7 Days", "Trigger Oil Spill NOW") and HUD paths through Run.
 * PassTheGraceDays moves the clock past the random events' grace period. Challenges swaps the
 * month's active challenges for chosen entries from the master list, so their progress can be read
 * on known objects. Drag feeds the engine a touch that begins, moves and ends, to test camera
 * panning. Assertions read UI text, active flags, prompts and the managers' singletons.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Random events, challenges, the journal, the guide, the timeline, prompts, the panels and the effects.</summary>
public class EventTests : FarmTest
{
    /// <summary>Days from the dev panel until the random events' grace of 60 days is over.</summary>
    static void PassTheGraceDays()
    {
        // Nine weeks are 63 days, three past the 60-day grace.
        for (int i = 0; i < 9; i++) Run("click +7 Days");
    }

    /// <summary>Makes the given challenges the month's ones.</summary>
    static Challenge[] Challenges(params ChallengeType[] types)
    {
        var challenges = ChallengeManager.Instance;
        // Each type takes the first master entry of that type, and First throws if none exists.
        // The list keeps the order of the given types, so index 0 is the first type passed.
        challenges.activeChallenges = types.Select(t => challenges.masterList.First(c => c.type == t)).ToList();
        return challenges.activeChallenges.ToArray();
    }

    /// <summary>
    /// Claim button of the first challenge card in the panel.
    /// </summary>
    const string Claim = "Canvas/ChallengesPanel/Content/ChallengeCard(Clone)/ClaimButton";

    [Fact]
    public void AForecastOilSpillWarnsAndItsPopupButtonDeploysTheBoom()
    {
        Build("Storage");
        // The boom is bought into storage first so the popup's action has one to deploy.
        BuyItems("OilBoom");
        PassTheGraceDays();
        Assert.Contains("Random events are now enabled. Stay alert!", Prompts());

        // The spill is scheduled two days out with a two-day warning. After one day the warning
        // popup offers to deploy the boom.
        Run("click Schedule Oil Spill (in 2 days, warn 2)", "click +1 Day");
        Assert.Equal("Oil spill incoming", Text("Canvas/EventPopup/Panel/Title"));
        Assert.Equal("Deploy Oil Boom", Text("Canvas/EventPopup/Panel/ActionButton/Label"));

        // The action button deploys the boom and closes the popup.
        Run("click Canvas/EventPopup/Panel/ActionButton");
        Assert.False(Active("Canvas/EventPopup/Panel"));
        Assert.True(OilBoomManager.Instance.IsActive());

        // On the second day the spill arrives. Because the boom is out, only mild stress follows.
        Run("click +1 Day");
        Assert.Equal("Oil Spill", Text("Canvas/EventPopup/Panel/Title"));
        Assert.Equal("Oil boom or mitigation protected your fish. Only mild stress applied.", Prompts()[0]);
        Run("click Canvas/EventPopup/Panel/OkButton");
        Assert.False(Active("Canvas/EventPopup/Panel"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AfterTheGraceDaysOilSpillsAndWinterStormsComeOnTheirOwn()
    {
        // The office's health shows whether a winter storm struck.
        var office = Build("Office").GetComponent<BuildingHealth>();
        PassTheGraceDays();
        // Three more weeks, 84 days in all, bring an oil spill with no trigger. The office is
        // untouched by it.
        for (int i = 0; i < 3; i++) Run("click +7 Days");
        Assert.Contains(Prompts(), p => p.StartsWith("Oil spill contaminated the cages"));
        Assert.Equal(100f, office.healthPercent);

        while (GameTimeManager.Instance.Month != 1 || GameTimeManager.Instance.Day < 21) Run("click +1 Day");
        Assert.True(office.healthPercent < 100f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ThePopupsOkRunsItsCallback()
    {
        bool confirmed = false;
        // The popup is shown with null as the third argument. Only the OK callback is checked.
        EventPopupUI.Instance.Show("Notice", "A notice with a callback.", null, () => confirmed = true);
        Run("click Canvas/EventPopup/Panel/OkButton");
        Assert.True(confirmed);
        Assert.False(Active("Canvas/EventPopup/Panel"));
    }

    [Fact]
    public void AnOilSpillKillsTheCageFishUnlessTheOfficesBoomIsOutForItsFiveDays()
    {
        var fish = InCage(20000);
        Build("Office");
        BuyItems("OilBoom");

        // The office deploys the boom for five days, announced as the newest prompt.
        Run("click World/Grid/Office(Clone)", $"click {Panel}/DeployOilBoomButton");
        Assert.Equal("Oil boom deployed for 5 days.", Prompts()[0]);
        // After four days the boom is still out, so a spill leaves fish alive.
        for (int i = 0; i < 4; i++) Run("click +1 Day");
        Run("click Trigger Oil Spill NOW");
        Assert.True(fish.GetAliveFishCount() > 0);

        // The fifth day ends the boom. A second spill then kills every caged fish.
        Run("click +1 Day");
        Assert.Contains("Oil boom effect ended.", Prompts());
        Run("click Trigger Oil Spill NOW");
        Assert.Equal(0, fish.GetAliveFishCount());
        NoErrors();
    }

    [Fact]
    public void APredatorTakesLessFishAndNetFromACageWithAntiPredatorGear()
    {
        var fish = InCage(20000);
        // The cage's only assigned item is its net, whose health shows each attack's damage.
        var net = BuildingManager.Instance.GetCageBuildings()[0].assignedItems.Single();
        int alive = fish.GetAliveFishCount();
        Run("click Trigger Predator Attack NOW");
        // Without gear an attack takes 2 % rounded, for example 400 of 20,000, and the net drops
        // to 80 %.
        Assert.Equal(alive - Mathf.RoundToInt(alive * 0.02f), fish.GetAliveFishCount());
        Assert.Equal(80f, net.netHealthPercent);

        BuyItems("AntiPredator");
        // The anti-predator item is assigned through the cage's items tab.
        Run("click World/Grid/SmallCage(Clone)", $"click {Panel}/Tabs/ItemsTab", $"click {Panel}/Items/AssignedItems/AddItemCard(Clone)/AddButton",
            $"click {Panel}/Items/ItemList/List/ItemButton(Clone)");
        alive = fish.GetAliveFishCount();
        Run("click Trigger Predator Attack NOW");
        // With the gear an attack takes 0.5 %, for example 98 of 19,600, and the net loses 10
        // points instead of 20.
        Assert.Equal(alive - Mathf.RoundToInt(alive * 0.005f), fish.GetAliveFishCount());
        Assert.Equal(70f, net.netHealthPercent);
    }

    [Fact]
    public void APowerShortageEmptiesARasTankUnlessBackupPowerKeepsItsOxygenGoing()
    {
        var ras = Ras();
        BuyFish(20000);
        // Five RAS items are bought and installed before fish are added to the tank.
        BuyItems("RAS_DrumFilter", "RAS_BeadFilter", "RAS_MBBR", "RAS_Ozone", "RAS_OxygenSystem");
        Install("RAS", 5);
        AddFish(20000);
        var fish = ras.rasSubCages[0].assignedFish;

        // With the backup generator on, a one-day shortage leaves fish alive, and the outage is
        // over the next day.
        Run("click RAS: Toggle Backup Generator", "click Trigger Power Shortage (1 day)");
        Assert.Equal("Power Shortage", Text("Canvas/EventPopup/Panel/Title"));
        Assert.True(fish.GetAliveFishCount() > 0);
        Run("click +1 Day");
        Assert.False(PowerManager.Instance.IsOutageActive);

        // The second click switches the generator off again. The same shortage then kills the
        // whole tank at once.
        Run("click RAS: Toggle Backup Generator", "click Trigger Power Shortage (1 day)");
        Assert.Equal(0, fish.GetAliveFishCount());
    }

    [Fact]
    public void APredatorSparesAFarmWithoutFish()
    {
        // With no fish on the farm the attack only leaves a prompt.
        Run("click Trigger Predator Attack NOW");
        Assert.Equal("A predator approached, but your cages were empty - no damage this time.", Prompts()[0]);
    }

    [Fact]
    public void TheJournalSwitchesItsPagesAndCountsReadingTime()
    {
        var reading = Challenges(ChallengeType.WikiReading)[0];
        Run("click Canvas/HUD/WikiButton");
        Assert.True(Active("Canvas/WikiPanel/JournalPage"));
        Assert.False(Active("Canvas/WikiPanel/InfoPage"));

        // Journal pages shown by two buttons can be active together. The feed button hides the
        // fish panel.
        Run("click Canvas/WikiPanel/JournalPage/Buttons/FishPanelButton", "click Canvas/WikiPanel/JournalPage/Buttons/RasButton");
        Assert.True(Active("Canvas/WikiPanel/JournalPage/Pages/FishPanel"));
        Assert.True(Active("Canvas/WikiPanel/JournalPage/Pages/Ras"));
        Run("click Canvas/WikiPanel/JournalPage/Buttons/FeedPanelButton");
        Assert.False(Active("Canvas/WikiPanel/JournalPage/Pages/FishPanel"));

        // The info tab hides the whole journal page.
        Run("click Canvas/WikiPanel/Tabs/InfoTab", "click Canvas/WikiPanel/InfoPage/Buttons/OilBoomButton");
        Assert.False(Active("Canvas/WikiPanel/JournalPage"));
        Assert.True(Active("Canvas/WikiPanel/InfoPage/Pages/OilBoom"));

        // Three seconds with the wiki open add three to four to the reading challenge.
        Run("wait 3");
        Assert.InRange(reading.currentAmount, 3, 4);
        // Once the panel is closed, further waiting adds nothing.
        Run("click Canvas/WikiPanel/CloseButton", "wait 3");
        Assert.False(Active("Canvas/WikiPanel"));
        Assert.InRange(reading.currentAmount, 3, 4);
    }

    [Fact]
    public void AMonthBringsThreeFreshChallengeCards()
    {
        Run("click Canvas/HUD/ChallengesButton");
        Assert.Equal(3, Host.Find("Canvas/ChallengesPanel/Content").transform.childCount);
        Assert.Equal("Incomplete", Text("Canvas/ChallengesPanel/Content/ChallengeCard(Clone)/ClaimButton/Label"));

        var challenges = ChallengeManager.Instance;
        // Progress of 1 is set on every challenge so the reset to 0 is visible.
        challenges.activeChallenges.ForEach(c => c.currentAmount = 1);
        // Five weeks carry the game into a new month, which brings three fresh challenges and
        // rebuilds the three cards.
        for (int i = 0; i < 5; i++) Run("click +7 Days");
        Assert.Equal(3, challenges.activeChallenges.Count);
        Assert.All(challenges.activeChallenges, c => Assert.Equal(0, c.currentAmount));
        Assert.Equal(3, Host.Find("Canvas/ChallengesPanel/Content").transform.childCount);
    }

    [Fact]
    public void HarvestsAndSalesAddToTheirChallenges()
    {
        var challenges = Challenges(ChallengeType.HarvestFish, ChallengeType.SellFish);
        var pack = InCage(20000);
        Build("Fridge");
        // Setting the threshold to the current average weight makes the pack ready to harvest at
        // once.
        pack.harvestThresholdKg = pack.GetAverageWeight();
        int harvested = pack.GetAliveFishCount();
        Run("click World/Grid/SmallCage(Clone)", $"click {FishList}/FishCard(Clone)/HarvestButton");
        // The harvest challenge counts fish harvested.
        Assert.Equal(harvested, challenges[0].currentAmount);

        BuyFish(20000);
        int money = Money;
        Run("click World/Grid/Storage(Clone)", $"click {FishList}/StorageFishRow(Clone)/SellButton");
        // The sale challenge counts money earned from the sale.
        Assert.Equal(Money - money, challenges[1].currentAmount);
        Run("click Canvas/HUD/ChallengesButton");
        // The second card's slider mirrors the sale challenge's Progress.
        Assert.Equal(challenges[1].Progress, Host.Find("Canvas/ChallengesPanel/Content").transform.GetChild(1).Find("Progress").GetComponent<UnityEngine.UI.Slider>().value);
        NoErrors();
    }

    [Fact]
    public void ACompletedChallengePaysOnceWhenClaimed()
    {
        var sale = Challenges(ChallengeType.SellFish)[0];
        Run("click Canvas/HUD/ChallengesButton");
        int money = PlayerManager.Instance.currentMoney;

        // 60,000 reaches the required amount, and the short wait lets the card relabel.
        ChallengeManager.Instance.AddProgress(ChallengeType.SellFish, 60000);
        Run("wait 0.1");
        Assert.Equal(sale.requiredAmount, sale.currentAmount);
        Assert.Equal("Claim Reward", Text(Claim + "/Label"));

        // A successful click returns an empty string. The reward is 25,000.
        Assert.Equal("", Run("click " + Claim));
        Assert.Equal(money + 25000, PlayerManager.Instance.currentMoney);
        Assert.Equal("Completed", Text(Claim + "/Label"));
        // After claiming, the UI button and a direct ClaimReward both pay nothing more.
        Assert.StartsWith("not clickable", Run("click " + Claim));
        ChallengeManager.Instance.ClaimReward(sale);
        Assert.Equal(money + 25000, PlayerManager.Instance.currentMoney);
    }

    [Fact]
    public void ClaimingAnUnfinishedChallengeIsRefused()
    {
        var sale = Challenges(ChallengeType.SellFish)[0];
        Run("click Canvas/HUD/ChallengesButton");
        int money = PlayerManager.Instance.currentMoney;
        // 1,000 falls short of the required amount.
        ChallengeManager.Instance.AddProgress(ChallengeType.SellFish, 1000);

        // The UI refuses the unfinished claim, and a direct ClaimReward leaves it unclaimed and
        // unpaid.
        Assert.StartsWith("not clickable", Run("click " + Claim));
        ChallengeManager.Instance.ClaimReward(sale);
        Assert.False(sale.isClaimed);
        Assert.Equal(money, PlayerManager.Instance.currentMoney);
    }

    [Fact]
    public void TheGuidesTasksTickAsBuildingsComeAndGrow()
    {
        const string tasks = "Canvas/GuidePanel/Tasks/";
        Run("click Canvas/HUD/GuideButton");
        Assert.Equal("Not Completed", Text(tasks + "StorageLevel1/StatusText"));

        // Building storage and a large cage ticks their tasks while the office task stays open.
        Build("Storage");
        Build("LargeCage");
        Assert.Equal("Completed", Text(tasks + "StorageLevel1/StatusText"));
        Assert.Equal("Completed", Text(tasks + "LargeCages1/StatusText"));
        Assert.Equal("Not Completed", Text(tasks + "OfficeLevel1/StatusText"));

        Build("Office");
        // Upgrading storage to level 2 ticks its level-2 task, but the office's level-2 task stays
        // open.
        Run("click World/Grid/Storage(Clone)", "click Canvas/BuildingPanel/General/UpgradeButton");
        Assert.Equal(2, Object.FindObjectsOfType<Building>().First(b => b.buildingType == BuildingCategory.Storage).level);
        Assert.Equal("Completed", Text(tasks + "StorageLevel2/StatusText"));
        Assert.Equal("Not Completed", Text(tasks + "OfficeLevel2/StatusText"));
    }

    [Fact]
    public void SpaceSchedulesATimelineEventTenDaysOnAndTheSidePanelJumpsToIt()
    {
        var time = GameTimeManager.Instance;
        // Date is set to 20 February.
        time.Day = 20;
        time.Month = 2;
        // Space schedules the event ten days on, which the next check expects on day 2 of month 3.
        // The wait lets the side panel slide to its anchored position.
        Run("key Space", "click Canvas/HUD/RightSideButton", "wait 1");
        Assert.Equal(Vector2.zero, ((RectTransform)Host.Find("Canvas/HUD/RightSidePanel").transform).anchoredPosition);
        var next = TimelineManager.Instance.GetNextEvent();
        Assert.Equal((2, 3), (next.Day, next.Month));

        // Console output is captured and restored before asserting, so the payload's log line can
        // be counted.
        var log = new System.IO.StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(log);
        Run("click Canvas/HUD/RightSidePanel/NextEventButton");
        System.Console.SetOut(console);
        // The event fired once. Time jumped to its date, play was not left paused, and the queue
        // is empty.
        Assert.Single(log.ToString().Split('\n'), line => line == "Delayed Event Triggered!");
        Assert.Equal((2, 3), (time.Day, time.Month));
        Assert.False(time.isPaused);
        Assert.Null(TimelineManager.Instance.GetNextEvent());

        // A payload that schedules another event while the day's events fire lets the rest fire too.
        int fired = 0;
        // The payload schedules a next-day event while day 3's events fire. The other day-3 event
        // must still fire, so the count is 1 after one day and 2 after the next.
        TimelineManager.Instance.ScheduleEvent(new TimelineEvent("Chain", 3, 3, time.Year,
            () => TimelineManager.Instance.ScheduleEvent(new TimelineEvent("Next", 4, 3, time.Year, () => fired++))));
        TimelineManager.Instance.ScheduleEvent(new TimelineEvent("Same day", 3, 3, time.Year, () => fired++));
        time.AdvanceOneDay();
        Assert.Equal(1, fired);
        time.AdvanceOneDay();
        Assert.Equal(2, fired);
    }

    [Fact]
    public void PromptsStackNewestFirstAtMostFiveAndGoAfterTheirTime()
    {
        // Six prompts are raised, but only the newest five are kept, newest first.
        for (int i = 0; i < 3; i++) Run("click Repair ALL buildings to 100%", "click Repair ALL cage nets");
        Assert.Equal(new[] { "All cage nets repaired.", "All buildings repaired to 100%.", "All cage nets repaired.",
            "All buildings repaired to 100%.", "All cage nets repaired." }, Prompts());
        // After 1.5 seconds all prompts have expired.
        Run("wait 1.5");
        Assert.Empty(Prompts());

        // With the prompts toggle off, no prompt appears, and PlayerPrefs stores 0 in place of the
        // default 1.
        Run("click Canvas/HUD/SettingsButton", "set Canvas/SettingsPanel/PromptsToggle false", "click Repair ALL cage nets");
        Assert.Empty(Prompts());
        Assert.Equal(0, PlayerPrefs.GetInt(PromptsManager.PromptsEnabledPrefKey, 1));
    }

    [Fact]
    public void PanelsOpenOneAtATimeAndTheCameraWaitsWhileOneBlocksIt()
    {
        Build("Office");
        Run("click Canvas/HUD/MenuButton", "click Canvas/HUD/SubMenu/GuideButton");
        Assert.True(Active("Canvas/GuidePanel"));
        // Opening the journal closes the guide, and the menu button then hides the submenu.
        Run("click Canvas/HUD/SubMenu/JournalButton");
        Assert.True(Active("Canvas/WikiPanel"));
        Assert.False(Active("Canvas/GuidePanel"));
        Run("click Canvas/HUD/MenuButton");
        Assert.False(Active("Canvas/HUD/SubMenu"));
        Run("click World/Grid/Office(Clone)", $"click {Panel}/Tabs/StaffTab");
        Assert.True(Active($"{Panel}/Staff"));
        // The open tab's label is coloured yellow.
        Assert.Equal(Color.yellow, Host.Find($"{Panel}/Tabs/StaffTab/Label").GetComponent<TMPro.TMP_Text>().color);

        var camera = Host.Find("World/Main Camera").transform;
        var start = camera.position;
        // A drag with the wiki panel open leaves the camera where it was. After the close button,
        // the same drag moves it.
        Drag();
        Assert.Equal(start, camera.position);
        Run("click Canvas/WikiPanel/CloseButton");
        Drag();
        Assert.NotEqual(start, camera.position);
    }

    static void Drag()
    {
        // The touch begins at (100, 100) and moves to (300, 200), then all touches are cleared.
        // Each short wait gives the scene a frame to read the phase.
        Engine.SetTouches(new Touch { phase = TouchPhase.Began, position = new Vector2(100, 100) });
        Run("wait 0.01");
        Engine.SetTouches(new Touch { phase = TouchPhase.Moved, position = new Vector2(300, 200) });
        Run("wait 0.01");
        Engine.SetTouches();
        Run("wait 0.01");
    }

    [Fact]
    public void TheEffectsAnimateWithoutErrors()
    {
        Build("Storage");
        Build("Office");
        // Upgrading storage starts the Level2 model growing, so its z scale is caught partway.
        Run("click World/Grid/Storage(Clone)", "click Canvas/BuildingPanel/General/UpgradeButton");
        var model = Host.Find("World/Grid/Storage(Clone)/Level2").transform;
        Assert.InRange(model.localScale.z, 0.01f, 0.99f);

        // Pausing, a storm and a day pass are followed by 0.2 s. Then the pause glow is enlarged,
        // the popup is still scaling in and the repair marker faces the camera.
        Run("click Canvas/HUD/PauseButton", "click Trigger Storm NOW", "click +1 Day", "wait 0.2");
        Assert.True(Host.Find("Canvas/HUD/PauseButton/Glow").transform.localScale.x > 1f);
        Assert.InRange(Host.Find("Canvas/EventPopup/Panel").transform.localScale.y, 0.01f, 0.99f);
        var mark = Host.Find("World/Grid/Storage(Clone)/RepairIndicator(Clone)").transform;
        Assert.True((Host.Find("World/Main Camera").transform.forward - mark.forward).magnitude < 0.001f);

        // After another second every animation has reached full scale.
        Run("wait 1");
        Assert.Equal(1f, model.localScale.z);
        Assert.Equal(1f, Host.Find("Canvas/EventPopup/Panel").transform.localScale.y);

        // In the lobby scene the location picker's marker is enlarged above 1.
        SceneManager.LoadScene("Lobby_Scene");
        Run("wait 0.5");
        Assert.True(Host.Find("Canvas/LocationPicker/Location2").transform.localScale.x > 1f);
        Assert.Empty(Engine.Errors);
    }
}

using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Random events, challenges, the journal, the guide, the timeline, prompts, the panels and the effects.</summary>
public class EventTests : GameTest
{
    public EventTests()
    {
        GameSession.Instance.SetLocation("Reno");
        GameSession.Instance.SetFish("Corvina");
        SceneManager.LoadScene("MainGame_Scene");
        Run("wait 0.1");
    }

    static string Text(string path)
    {
        return Host.Find(path).GetComponent<TMP_Text>().text;
    }

    static bool Shown(string path)
    {
        var go = Host.Find(path);
        return go != null && go.activeInHierarchy;
    }

    static string[] Prompts()
    {
        return Host.Find("Canvas/Prompts").transform.GetComponentsInChildren<TMP_Text>(false).Select(t => t.text).ToArray();
    }

    static void Build(string building)
    {
        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/Buildings/" + building + "/ChooseButton",
            "click Canvas/BuildConfirm/Buttons/ConfirmButton");
    }

    /// <summary>Days from the dev panel until the random events' grace of 60 days is over.</summary>
    static void PassTheGraceDays()
    {
        for (int i = 0; i < 9; i++) Run("click +7 Days");
    }

    static Challenge OnlyChallenge(ChallengeType type)
    {
        var challenges = ChallengeManager.Instance;
        var challenge = challenges.masterList.First(c => c.type == type);
        challenges.activeChallenges.Clear();
        challenges.activeChallenges.Add(challenge);
        return challenge;
    }

    static void Buy(params ItemKind[] items)
    {
        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/ItemsTab");
        foreach (var item in items) Run("click Canvas/ShopPanel/Items/" + item);
        Run("click Canvas/ShopPanel/CloseButton");
    }

    static Building Placed(string building)
    {
        return Host.Find("World/Grid/" + building + "(Clone)").GetComponent<Building>();
    }

    /// <summary>A pack of 50,000 fish.</summary>
    static FishPackSimulator Stock()
    {
        var fish = new GameObject("Pack").AddComponent<FishPackSimulator>();
        Run("wait 0.1");
        return fish;
    }

    static void Assign(ItemKind kind, Building building)
    {
        ItemManager.Instance.AssignItemToBuilding(ItemManager.Instance.GetAvailableItemsByKind(kind)[0], building);
    }

    const string Claim = "Canvas/ChallengesPanel/Content/ChallengeCard(Clone)/ClaimButton";

    [Fact]
    public void AForecastOilSpillWarnsAndItsPopupButtonDeploysTheBoom()
    {
        Build("Storage");
        Buy(ItemKind.OilBoom);
        PassTheGraceDays();
        Assert.Contains("Random events are now enabled. Stay alert!", Prompts());

        Run("click Schedule Oil Spill (in 2 days, warn 2)", "click +1 Day");
        Assert.Equal("Oil spill incoming", Text("Canvas/EventPopup/Panel/Title"));
        Assert.Equal("Deploy Oil Boom", Text("Canvas/EventPopup/Panel/ActionButton/Label"));

        Run("click Canvas/EventPopup/Panel/ActionButton");
        Assert.False(Shown("Canvas/EventPopup/Panel"));
        Assert.True(OilBoomManager.Instance.IsActive());

        Run("click +1 Day");
        Assert.Equal("Oil Spill", Text("Canvas/EventPopup/Panel/Title"));
        Assert.Equal("Oil boom or mitigation protected your fish. Only mild stress applied.", Prompts()[0]);
        Run("click Canvas/EventPopup/Panel/OkButton");
        Assert.False(Shown("Canvas/EventPopup/Panel"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AfterTheGraceDaysOilSpillsAndWinterStormsComeOnTheirOwn()
    {
        Build("Office");
        PassTheGraceDays();
        for (int i = 0; i < 3; i++) Run("click +7 Days");
        Assert.Contains(Prompts(), p => p.StartsWith("Oil spill contaminated the cages"));
        var office = Placed("Office").GetComponent<BuildingHealth>();
        Assert.Equal(100f, office.healthPercent);

        while (GameTimeManager.Instance.Month != 1 || GameTimeManager.Instance.Day < 21) Run("click +1 Day");
        Assert.True(office.healthPercent < 100f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ThePopupsOkRunsItsCallback()
    {
        bool confirmed = false;
        EventPopupUI.Instance.Show("Notice", "A notice with a callback.", null, () => confirmed = true);
        Run("click Canvas/EventPopup/Panel/OkButton");
        Assert.True(confirmed);
        Assert.False(Shown("Canvas/EventPopup/Panel"));
    }

    [Fact]
    public void AnOilSpillKillsTheCageFishUnlessTheOfficesBoomIsOutForItsFiveDays()
    {
        Build("Storage");
        Build("Office");
        Build("SmallCage");
        Buy(ItemKind.OilBoom);
        var fish = Placed("SmallCage").assignedFish = Stock();

        Run("click World/Grid/Office(Clone)", "click Canvas/BuildingPanel/General/DeployOilBoomButton");
        Assert.Equal("Oil boom deployed for 5 days.", Prompts()[0]);
        for (int i = 0; i < 4; i++) Run("click +1 Day");
        Run("click Trigger Oil Spill NOW");
        Assert.True(fish.GetAliveFishCount() > 0);

        Run("click +1 Day");
        Assert.Contains("Oil boom effect ended.", Prompts());
        Run("click Trigger Oil Spill NOW");
        Assert.Equal(0, fish.GetAliveFishCount());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void APredatorTakesLessFishAndNetFromACageWithAntiPredatorGear()
    {
        Build("Storage");
        Build("SmallCage");
        Buy(ItemKind.Fishnet, ItemKind.AntiPredator);
        var cage = Placed("SmallCage");
        var fish = cage.assignedFish = Stock();
        Assign(ItemKind.Fishnet, cage);
        var net = cage.assignedItems[0];

        Run("click Trigger Predator Attack NOW");
        Assert.Equal(49000, fish.GetAliveFishCount());
        Assert.Equal(80f, net.netHealthPercent);

        Assign(ItemKind.AntiPredator, cage);
        Run("click Trigger Predator Attack NOW");
        Assert.Equal(49000 - 245, fish.GetAliveFishCount());
        Assert.Equal(70f, net.netHealthPercent);
    }

    [Fact]
    public void APowerShortageEmptiesARasTankUnlessOxygenAndBackupPowerKeepItGoing()
    {
        Build("RAS");
        var fish = Placed("RAS").rasSubCages[0].assignedFish = Stock();
        Run("click RAS: Toggle Backup Generator", "click RAS: Toggle Oxygen System", "click Trigger Power Shortage (1 day)");
        Assert.Equal("Power Shortage", Text("Canvas/EventPopup/Panel/Title"));
        Assert.Equal(50000, fish.GetAliveFishCount());
        Run("click +1 Day");
        Assert.False(PowerManager.Instance.IsOutageActive);

        Run("click RAS: Toggle Backup Generator", "click Trigger Power Shortage (1 day)");
        Assert.Equal(0, fish.GetAliveFishCount());
    }

    [Fact]
    public void TheDevPanelsStormDamagesTheBuildingsAndAPredatorSparesEmptyCages()
    {
        Build("Office");
        Run("click Trigger Storm NOW");
        Assert.Equal("Storm", Text("Canvas/EventPopup/Panel/Title"));
        Assert.Equal(98f, Placed("Office").GetComponent<BuildingHealth>().healthPercent);

        Run("click Trigger Predator Attack NOW");
        Assert.Equal("A predator approached, but your cages were empty - no damage this time.", Prompts()[0]);
    }

    [Fact]
    public void TheJournalSwitchesItsPagesAndCountsReadingTime()
    {
        var reading = OnlyChallenge(ChallengeType.WikiReading);
        Run("click Canvas/HUD/WikiButton");
        Assert.True(Shown("Canvas/WikiPanel/JournalPage"));
        Assert.False(Shown("Canvas/WikiPanel/InfoPage"));

        Run("click Canvas/WikiPanel/JournalPage/Buttons/FishPanelButton", "click Canvas/WikiPanel/JournalPage/Buttons/RasButton");
        Assert.True(Shown("Canvas/WikiPanel/JournalPage/Pages/FishPanel"));
        Assert.True(Shown("Canvas/WikiPanel/JournalPage/Pages/Ras"));
        Run("click Canvas/WikiPanel/JournalPage/Buttons/FeedPanelButton");
        Assert.False(Shown("Canvas/WikiPanel/JournalPage/Pages/FishPanel"));

        Run("click Canvas/WikiPanel/Tabs/InfoTab", "click Canvas/WikiPanel/InfoPage/Buttons/OilBoomButton");
        Assert.False(Shown("Canvas/WikiPanel/JournalPage"));
        Assert.True(Shown("Canvas/WikiPanel/InfoPage/Pages/OilBoom"));

        Run("wait 3");
        Assert.InRange(reading.currentAmount, 3, 4);
        Run("click Canvas/WikiPanel/CloseButton", "wait 3");
        Assert.False(Shown("Canvas/WikiPanel"));
        Assert.InRange(reading.currentAmount, 3, 4);
    }

    [Fact]
    public void AMonthBringsThreeFreshChallengeCards()
    {
        Run("click Canvas/HUD/ChallengesButton");
        Assert.Equal(3, Host.Find("Canvas/ChallengesPanel/Content").transform.childCount);
        Assert.Equal("Incomplete", Text("Canvas/ChallengesPanel/Content/ChallengeCard(Clone)/ClaimButton/Label"));

        var challenges = ChallengeManager.Instance;
        challenges.activeChallenges.ForEach(c => c.currentAmount = 1);
        for (int i = 0; i < 5; i++) Run("click +7 Days");
        Assert.Equal(3, challenges.activeChallenges.Count);
        Assert.All(challenges.activeChallenges, c => Assert.Equal(0, c.currentAmount));
        Assert.Equal(3, Host.Find("Canvas/ChallengesPanel/Content").transform.childCount);
    }

    [Fact]
    public void ACompletedChallengePaysOnceWhenClaimed()
    {
        var sale = OnlyChallenge(ChallengeType.SellFish);
        Run("click Canvas/HUD/ChallengesButton");
        int money = PlayerManager.Instance.currentMoney;

        ChallengeManager.Instance.AddProgress(ChallengeType.SellFish, 60000);
        Run("wait 0.1");
        Assert.Equal(sale.requiredAmount, sale.currentAmount);
        Assert.Equal("Claim Reward", Text(Claim + "/Label"));

        Assert.Equal("", Run("click " + Claim));
        Assert.Equal(money + 25000, PlayerManager.Instance.currentMoney);
        Assert.Equal("Completed", Text(Claim + "/Label"));
        Assert.StartsWith("not clickable", Run("click " + Claim));
        ChallengeManager.Instance.ClaimReward(sale);
        Assert.Equal(money + 25000, PlayerManager.Instance.currentMoney);
    }

    [Fact]
    public void ClaimingAnUnfinishedChallengeIsRefused()
    {
        var sale = OnlyChallenge(ChallengeType.SellFish);
        Run("click Canvas/HUD/ChallengesButton");
        int money = PlayerManager.Instance.currentMoney;
        ChallengeManager.Instance.AddProgress(ChallengeType.SellFish, 1000);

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

        Build("Storage");
        Build("LargeCage");
        Assert.Equal("Completed", Text(tasks + "StorageLevel1/StatusText"));
        Assert.Equal("Completed", Text(tasks + "LargeCages1/StatusText"));
        Assert.Equal("Not Completed", Text(tasks + "OfficeLevel1/StatusText"));

        Build("Office");
        Run("click World/Grid/Storage(Clone)", "click Canvas/BuildingPanel/General/UpgradeButton");
        Assert.Equal(2, Object.FindObjectsOfType<Building>().First(b => b.buildingType == BuildingCategory.Storage).level);
        Assert.Equal("Completed", Text(tasks + "StorageLevel2/StatusText"));
        Assert.Equal("Not Completed", Text(tasks + "OfficeLevel2/StatusText"));
    }

    [Fact]
    public void SpaceSchedulesATimelineEventTenDaysOnAndTheSidePanelJumpsToIt()
    {
        Run("key Space", "click Canvas/HUD/RightSideButton", "wait 1");
        Assert.Equal(Vector2.zero, ((RectTransform)Host.Find("Canvas/HUD/RightSidePanel").transform).anchoredPosition);
        Assert.NotNull(TimelineManager.Instance.GetNextEvent());

        Run("click Canvas/HUD/RightSidePanel/NextEventButton");
        Assert.Equal(11, GameTimeManager.Instance.Day);
        Assert.Equal(1, GameTimeManager.Instance.Month);
        Assert.False(GameTimeManager.Instance.isPaused);
        Assert.Null(TimelineManager.Instance.GetNextEvent());
    }

    [Fact]
    public void PromptsStackNewestFirstAtMostFiveAndGoAfterTheirTime()
    {
        for (int i = 0; i < 3; i++) Run("click Repair ALL buildings to 100%", "click Repair ALL cage nets");
        Assert.Equal(new[] { "All cage nets repaired.", "All buildings repaired to 100%.", "All cage nets repaired.",
            "All buildings repaired to 100%.", "All cage nets repaired." }, Prompts());
        Run("wait 1.5");
        Assert.Empty(Prompts());

        Run("click Canvas/HUD/SettingsButton", "set Canvas/SettingsPanel/PromptsToggle false", "click Repair ALL cage nets");
        Assert.Empty(Prompts());
        Assert.Equal(0, PlayerPrefs.GetInt(PromptsManager.PromptsEnabledPrefKey, 1));
    }

    [Fact]
    public void PanelsOpenOneAtATimeAndTheCameraWaitsWhileOneBlocksIt()
    {
        Run("click Canvas/HUD/MenuButton", "click Canvas/HUD/SubMenu/GuideButton");
        Assert.True(Shown("Canvas/GuidePanel"));
        Run("click Canvas/HUD/SubMenu/JournalButton");
        Assert.True(Shown("Canvas/WikiPanel"));
        Assert.False(Shown("Canvas/GuidePanel"));
        Run("click Canvas/HUD/MenuButton");
        Assert.False(Shown("Canvas/HUD/SubMenu"));

        var camera = Host.Find("World/Main Camera").transform;
        var start = camera.position;
        Drag();
        Assert.Equal(start, camera.position);
        Run("click Canvas/WikiPanel/CloseButton");
        Drag();
        Assert.NotEqual(start, camera.position);
    }

    static void Drag()
    {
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
        Run("click World/Grid/Storage(Clone)", "click Canvas/BuildingPanel/General/UpgradeButton");
        var model = Host.Find("World/Grid/Storage(Clone)/Level2").transform;
        Assert.InRange(model.localScale.z, 0.01f, 0.99f);

        Run("click Canvas/HUD/PauseButton", "click Trigger Storm NOW", "click +1 Day", "wait 0.2");
        Assert.True(Host.Find("Canvas/HUD/PauseButton/Glow").transform.localScale.x > 1f);
        Assert.InRange(Host.Find("Canvas/EventPopup/Panel").transform.localScale.y, 0.01f, 0.99f);
        var mark = Host.Find("World/Grid/Storage(Clone)/RepairIndicator(Clone)").transform;
        Assert.True((Host.Find("World/Main Camera").transform.forward - mark.forward).magnitude < 0.001f);

        Run("wait 1");
        Assert.Equal(1f, model.localScale.z);
        Assert.Equal(1f, Host.Find("Canvas/EventPopup/Panel").transform.localScale.y);

        SceneManager.LoadScene("Lobby_Scene");
        Run("wait 0.5");
        Assert.True(Host.Find("Canvas/LocationPicker/Location2").transform.localScale.x > 1f);
        Assert.Empty(Engine.Errors);
    }
}

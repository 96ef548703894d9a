/*
 * Tests of the main scene that play it the way a player would. Each test loads MainGame_Scene
 * through StartGame, sends clicks, sets and waits through Run, and then reads the singleton
 * managers and the HUD texts. Days, months and bills are reached by calling AdvanceOneDay directly
 * rather than by waiting in real time. Every test starts from the backend address set in the
 * constructor, except the losing-account test, which starts its own server, points the address at
 * it and stops it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using SoulGames.EasyGridBuilderPro;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The main scene's frame: the clock, the account, save and continue, and the end of a run.</summary>
public class MainGameTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this address is set again before each one.
    /// </summary>
    public MainGameTests()
    {
        // Nothing listens there: the score of a run ends offline unless a test starts the backend.
        PlayerPrefs.SetString("Backend.ApiBaseUrl", "http://127.0.0.1:9/api");
    }

    static void StartGame(string locationId, string fishId)
    {
        // Location and fish go into the session before the load, so the scene starts with them.
        // The short wait runs the frames in which the loaded scene becomes active.
        GameSession.Instance.SetLocation(locationId);
        GameSession.Instance.SetFish(fishId);
        SceneManager.LoadScene("MainGame_Scene");
        Run("wait 0.1");
    }

    static string Coins(int amount)
    {
        // N0 adds group separators and no decimals, so 1234 reads as "1,234 coins" under a culture
        // that groups with commas; the HUD money text is compared against this.
        return $"{amount:N0} coins";
    }

    static void ReturnToLobby()
    {
        // The assertion makes every caller fail at this point if the settings path did not reach
        // the lobby.
        Run("click Canvas/HUD/SettingsButton", "click Canvas/SettingsPanel/ReturnToLobbyButton");
        Assert.Equal("Lobby_Scene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheClockCountsHoursAndDaysAndThePauseButtonStopsIt()
    {
        StartGame("Reno", "Corvina");
        var time = GameTimeManager.Instance;
        Assert.Equal("January 2025", Text("Canvas/HUD/Date"));
        Assert.Equal("Day 1", Text("Canvas/HUD/Day"));
        // A new Reno run opens on day 1 of January 2025, with a temperature between -1 and 7.
        Assert.InRange(time.CurrentTemperature, -1f, 7f);

        // After 2.6 seconds of frames the hour has moved from 0 to 1. Five more seconds while
        // paused leave it at 1.
        Run("wait 2.6");
        Assert.Equal(1, time.Hour);
        Run("click Canvas/HUD/PauseButton", "wait 5");
        Assert.True(time.isPaused);
        Assert.True(Host.Find("Canvas/HUD/PauseButton/Glow").activeSelf);
        Assert.Equal(1, time.Hour);

        // Unpaused, 58 more seconds roll the clock into day 2. AbsoluteDay counts the days elapsed
        // since the start, so it reads 1 while Day reads 2.
        Run("click Canvas/HUD/PauseButton", "wait 58");
        Assert.Equal(2, time.Day);
        Assert.Equal(1, time.AbsoluteDay);
        Assert.Equal("Day 2", Text("Canvas/HUD/Day"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void DaysRollOverIntoMonthsAndYearsAndANewMonthBringsItsBills()
    {
        StartGame("Reno", "Corvina");
        var time = GameTimeManager.Instance;
        var bills = BillingManager.Instance.activeBills;
        // 2024 is a leap year. From 28 February one advance gives the 29th with no bill, and the
        // next gives 1 March, where the new month adds a 500 tax bill.
        time.Day = 28;
        time.Month = 2;
        time.Year = 2024;

        time.AdvanceOneDay();
        Assert.Equal((29, 2, 2024), (time.Day, time.Month, time.Year));
        Assert.Empty(bills);

        time.AdvanceOneDay();
        Assert.Equal((1, 3, 2024), (time.Day, time.Month, time.Year));
        Assert.Equal(2, time.AbsoluteDay);
        Assert.Equal("March 2024", Text("Canvas/HUD/Date"));
        Assert.Contains(bills, b => b.type == BillType.Taxes && b.amount == 500);

        // From 31 December a single advance rolls day, month and year into 1 January 2025.
        time.Day = 31;
        time.Month = 12;
        time.AdvanceOneDay();
        Assert.Equal((1, 1, 2025), (time.Day, time.Month, time.Year));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheTemperatureStaysWithinEachMonthsRangeOfTheLocation()
    {
        StartGame("Reno", "Corvina");
        var time = GameTimeManager.Instance;
        // Each location profile holds one temperature range per month, and 365 advances from
        // January pass through every month.
        var reno = time.locationProfiles.Single(p => p.id == "Reno").ranges;
        for (int i = 0; i < 365; i++)
        {
            time.AdvanceOneDay();
            var range = reno.Single(r => r.month == time.Month);
            Assert.InRange(time.CurrentTemperature, range.minTemp, range.maxTemp);
        }
    }

    [Fact]
    public void QuittingFromTheSettingsSavesTheGameAndItsGrid()
    {
        StartGame("Reno", "Corvina");
        // One advance makes absoluteDay 1, so the saved file can be told apart from a fresh run.
        GameTimeManager.Instance.AdvanceOneDay();
        Run("click Canvas/HUD/SettingsButton", "click Canvas/SettingsPanel/QuitButton");

        Assert.True(Engine.QuitRequested);
        // The save is matched as text, so this check depends on indented JSON with a space after
        // the colon.
        Assert.Contains("\"absoluteDay\": 1", File.ReadAllText(MainGameSaveSystem.GetSavePath()));
        // Quitting writes the grid to a file of its own beside the main save, and exactly one such
        // file must be in the data folder.
        Assert.Single(Directory.GetFiles(dataPath, "MainGameGrid_*.json"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ATutorialRunAndASandboxRunStartCleanAndWriteNoSave()
    {
        StartGame("Tutorial", "0");
        Assert.True(GameSession.Instance.isTutorialRun);
        Run("wait 1");
        ReturnToLobby();

        // The lobby's Sandbox button opens the main scene. The sandbox run is then left three
        // ways: through the settings menu, by a direct scene load, and by quitting. None of these
        // writes a save.
        Run("click Canvas/Sandbox", "wait 1");
        Assert.Equal("MainGame_Scene", SceneManager.GetActiveScene().name);
        GameTimeManager.Instance.AdvanceOneDay();
        ReturnToLobby();
        Run("click Canvas/Sandbox", "wait 1");
        SceneManager.LoadScene("Lobby_Scene");
        Run("wait 0.1", "click Canvas/Sandbox", "wait 1", "quit");

        Assert.False(File.Exists(MainGameSaveSystem.GetSavePath()));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ContinueRestoresTheSavedGame()
    {
        StartGame("LA", "Red Drum");
        var grid = MultiGridManager.Instance.activeGridSystem;
        // The Storage is placed through the grid system and then raised to level 2, so the
        // restored building must keep its level as well as its name, type and position.
        grid.SelectBuildable(grid.buildableGridObjectTypeSOList.Single(b => b.objectName == "Storage"));
        grid.TriggerBuildablePlacementUI();
        Run("wait 0.1");
        UnityEngine.Object.FindObjectOfType<Building>().level = 2;
        var time = GameTimeManager.Instance;
        // From 31 January two advances reach 2 February, so the month change adds bills that must
        // also come back after the save.
        time.Day = 31;
        time.AdvanceOneDay();
        time.AdvanceOneDay();
        PlayerManager.Instance.SpendMoney(1234);
        PlayerManager.Instance.AddEnergy(800f);
        PlayerManager.Instance.AddGHG(42.5f);
        FeedManager.Instance.AddFeed(new FeedData { feedName = "Starter", totalQuantity = 500, currentQuantity = 320, growthModifierPercent = 10f });
        ItemManager.Instance.AddItem(new ItemData { itemName = "Fishnet", kind = ItemKind.Fishnet, state = ItemState.InStorage, netHealthPercent = 60f });
        PersonnelManager.Instance.HirePersonnel(new PersonnelData { role = PersonnelType.Diver, salary = 1500, mood = 70f });
        ChallengeManager.Instance.AddProgress(ChallengeType.HarvestFish, 2000);
        ChallengeManager.Instance.AddProgress(ChallengeType.SellFish, 3000);
        ChallengeManager.Instance.AddProgress(ChallengeType.WikiReading, 60);
        MarketManager.Instance.QueueFishForMarket(new FishData("Red Drum", 900, 1000, PackagingProductType.Whole, 0.9f, 0.1f, 900f), null);
        DelayedPaymentManager.Instance.AddPayment(5000, 2, "Restaurant Group");
        Run("click Canvas/HUD/PauseButton");
        // Figures joins every restored value into one string and reads each manager afresh on each
        // call. As a local function it captures time, so reassigning time after Continue makes it
        // read the new clock.
        string Figures() => string.Join("; ",
            $"{time.Day}/{time.Month}/{time.Year} {time.Hour}h day {time.AbsoluteDay} paused {time.isPaused}",
            $"{PlayerManager.Instance.currentMoney} {PlayerManager.Instance.totalEnergyConsumed} {PlayerManager.Instance.GetTotalGHGEmissions()}",
            string.Join(",", UnityEngine.Object.FindObjectsOfType<Building>().Select(b => $"{b.buildingName} {b.buildingType} {b.level} {b.transform.position}")),
            string.Join(",", FeedManager.Instance.allFeed.Select(f => $"{f.feedName} {f.currentQuantity}/{f.totalQuantity} {f.growthModifierPercent}")),
            string.Join(",", ItemManager.Instance.allItems.Select(i => $"{i.itemName} {i.kind} {i.state} {i.netHealthPercent}")),
            string.Join(",", PersonnelManager.Instance.allPersonnel.Select(p => $"{p.name} {p.role} {p.salary} {p.mood}")),
            string.Join(",", BillingManager.Instance.activeBills.Select(b => $"{b.label} {b.amount} {b.isPaid} {b.stage}")),
            string.Join(",", ChallengeManager.Instance.activeChallenges.Select(c => $"{c.title} {c.currentAmount}")),
            string.Join(",", MarketEntries().Select(e => $"{e.fishData.fishName} {e.fishData.fishCount} {e.marketDays}")));
        // The snapshot is taken after the pause click, so it records paused as true, and the
        // restored clock must also come back paused.
        string saved = Figures();
        int money = PlayerManager.Instance.currentMoney;

        ReturnToLobby();
        Run("click Canvas/SaveButtons/Continue", "wait 1");

        Assert.Equal("MainGame_Scene", SceneManager.GetActiveScene().name);
        // Loading the scene again creates a new GameTimeManager, so the old reference would read
        // the previous scene's instance.
        time = GameTimeManager.Instance;
        Assert.Equal(saved, Figures());
        Assert.Equal(Coins(money), Text("Canvas/HUD/Money"));
        Run("click Canvas/HUD/BillsButton");
        Assert.Equal(BillingManager.Instance.activeBills.Count, UnityEngine.Object.FindObjectsOfType<BillUI>().Length);
        time.AdvanceOneDay();
        time.AdvanceOneDay();
        // Two advances after Continue the 5000 payment arrives, which shows that its remaining
        // delay was saved with the run.
        Assert.Equal(money + 5000, PlayerManager.Instance.currentMoney);
        Assert.Empty(Engine.Errors);

        // A corrupted save fails to load, and the run still saves over it when the player quits.
        ReturnToLobby();
        File.WriteAllText(MainGameSaveSystem.GetSavePath(), "{ corrupted");
        Run("click Canvas/SaveButtons/Continue", "wait 1", "click Canvas/HUD/SettingsButton", "click Canvas/SettingsPanel/QuitButton");
        // absoluteDay 0 shows the run began anew instead of resuming from the earlier save.
        Assert.Contains("\"absoluteDay\": 0", File.ReadAllText(MainGameSaveSystem.GetSavePath()));
    }

    [Fact]
    public async Task ALosingAccountEndsTheRunPostsTheScoreAndLeadsBackToTheLobby()
    {
        // Port 0 lets the operating system pick a free port. After Start, Urls holds the address
        // that was actually bound, which the next lines use.
        var server = ProfileServerApp.Build("http://127.0.0.1:0");
        server.Start();
        try
        {
            PlayerPrefs.SetString("Backend.ApiBaseUrl", server.Urls.First() + "/api");
            PlayerIdentity.TrySetUsername("Ann", out _, out _);
            StartGame("Reno", "Corvina");
            // Spending 80000 followed by one advance triggers the losing check: the lose popup
            // opens and the time scale drops to 0.
            PlayerManager.Instance.SpendMoney(80000);

            GameTimeManager.Instance.AdvanceOneDay();
            Assert.True(Host.Find("Canvas/LosePopup").activeSelf);
            Assert.Contains("Game Over: Low Sustainability Income", Text("Canvas/LosePopup/Message"));
            Assert.Equal(0f, Time.timeScale);
            // The score post finishes in real time, so the test polls until the cached stats count
            // one run.
            ProfileTests.WaitUntil(() => PlayerRunStatsCache.TotalRuns == 1);

            Run("click Canvas/LosePopup/BackToLobbyButton");
            Assert.Equal("Lobby_Scene", SceneManager.GetActiveScene().name);
            Assert.Equal(1f, Time.timeScale);
            float firstGhg = PlayerRunStatsCache.AvgGhgPerRun;

            // A run the player quits to the lobby is posted too, with its emissions.
            StartGame("Reno", "Corvina");
            PlayerManager.Instance.AddGHG(40f);
            ReturnToLobby();
            ProfileTests.WaitUntil(() => PlayerRunStatsCache.TotalRuns == 2);
            // The second run adds 40 emissions to a new run, so the average over two runs is
            // (first + 40) / 2, compared to three decimals.
            Assert.Equal((firstGhg + 40f) / 2f, PlayerRunStatsCache.AvgGhgPerRun, 3);
            Assert.Empty(Engine.Errors);
        }
        finally
        {
            // Stopping the server in finally keeps a failed assertion from leaving it listening
            // for later tests.
            await server.StopAsync();
        }
    }

    [Fact]
    public void SalesWinOnlyWithinTheThirtyDayWindow()
    {
        StartGame("Reno", "Corvina");
        var score = ScoreboardSystem.Instance;
        var time = GameTimeManager.Instance;
        // This first sale happens on day 0, and thirty advances push it out of the window.
        score.RegisterFishSold(300000, "Corvina", 300000f);
        for (int i = 0; i < 30; i++) time.AdvanceOneDay();

        score.RegisterFishSold(300000, "Corvina", 300000f);
        // Only the sale just made counts: 300000 kg, which does not win.
        Assert.Equal(300000f, score.soldBiomassWindowKg);
        Assert.False(Host.Find("Canvas/WinPopup").activeSelf);

        time.AdvanceOneDay();
        // One day later the day-30 sale still counts, so the window holds 300000 + 200000 = 500000
        // kg, and the win popup opens with that figure.
        score.RegisterFishSold(200000, "Corvina", 200000f);
        Assert.True(Host.Find("Canvas/WinPopup").activeSelf);
        Assert.Contains($"{500000:N0} kg", Text("Canvas/WinPopup/Message"));
    }

    [Fact]
    public void EachPanelOpensAloneAndTheBlockerHoldsUntilItCloses()
    {
        StartGame("Reno", "Corvina");
        // Opening Challenges closes Personnel, and opening Bills closes Challenges. The blocker
        // stays on while a panel is open and clears once it closes.
        Run("click Canvas/HUD/PersonnelButton", "click Canvas/HUD/ChallengesButton");
        Assert.False(Active("Canvas/PersonnelPanel"));
        Run("click Canvas/HUD/BillsButton");
        Assert.Equal((false, true), (Active("Canvas/ChallengesPanel"), UIBlockerManager.Instance.IsBlocked));
        Run("click Canvas/BillsPanel/CloseButton");
        Assert.False(UIBlockerManager.Instance.IsBlocked);
    }
}

/*
 * Tests of the player's profile against a local profile server. The constructor starts the server
 * on a free port, points the backend address at it, loads the lobby and waits until the
 * first-launch panel's Submit button is usable. WaitUntil runs frames, with a short sleep between
 * them, until a condition holds or 15 seconds pass. Dispose stops the server, waits for the reward
 * category to fall back to None, and removes the extra data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The player's profile and reward tier, with the backend stand-in on a free port.</summary>
public class ProfileTests : GameTest
{
    readonly WebApplication server;
    readonly string apiUrl;
    /// <summary>
    /// Each test instance gets a folder of its own, used only when a test simulates a fresh
    /// install.
    /// </summary>
    readonly string otherDataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    public ProfileTests()
    {
        server = ProfileServerApp.Build("http://127.0.0.1:0");
        server.Start();
        // Urls carries the port that was actually bound, since the server was asked for port 0.
        apiUrl = server.Urls.First() + "/api";
        PlayerPrefs.SetString("Backend.ApiBaseUrl", apiUrl);
        SceneManager.LoadScene("Lobby_Scene");
        Run("wait 0.1");
        WaitUntil(() => Find<Button>("Canvas/Profile/Panel/Submit").interactable);
    }

    public override void Dispose()
    {
        // Stopping the server first is what makes the refresh below run with no backend.
        server.StopAsync().Wait();
        // The reward category is static: a refresh without a backend takes it back to None for the next tests.
        BackendRewardFlagService.Instance.RefreshFromBackend();
        WaitUntil(() => BackendRewardFlagService.CurrentRewardCategory == RewardCategory.None);
        base.Dispose();
        if (Directory.Exists(otherDataPath)) Directory.Delete(otherDataPath, true);
    }

    /// <summary>Runs frames until the condition holds: web requests finish in real time.</summary>
    internal static void WaitUntil(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        // The loop polls for at most 15 seconds of wall time. The sleep gives pending requests
        // real time between frames.
        while (!condition() && clock.Elapsed.TotalSeconds < 15)
        {
            Run("wait 0.1");
            Thread.Sleep(5);
        }
        // The condition is checked again after the loop, so a timeout fails the test instead of
        // returning quietly.
        Assert.True(condition());
    }

    static T Find<T>(string path) where T : Component
    {
        return Host.Find(path).GetComponent<T>();
    }

    static void RegisterFromTheFirstLaunchPanel(string name)
    {
        // Run returns an empty string when every command succeeded. Two Next clicks move the
        // picker to avatar 2, which the fresh-start test reads back.
        Assert.Equal("", Run("set Canvas/Profile/Panel/Name " + name, "click Canvas/Profile/Panel/AvatarPicker/Next",
            "click Canvas/Profile/Panel/AvatarPicker/Next", "click Canvas/Profile/Panel/Submit"));
        WaitUntil(() => !Host.Find("Canvas/Profile/Panel").activeSelf);
    }

    [Fact]
    public void ANameAndAvatarRegisteredOnFirstLaunchAreReadBackOnAFreshStart()
    {
        RegisterFromTheFirstLaunchPanel("Ann Lee");
        Assert.Equal("Ann Lee", Find<TMP_Text>("Canvas/Avatar/Name").text);
        string deviceId = PlayerIdentity.DeviceId;

        // A fresh install on the same device: new data, only the device id and the backend address kept.
        Directory.CreateDirectory(otherDataPath);
        // Only the device id and the backend address are restored before Boot, so the name and
        // avatar can come only from the backend.
        Engine.Reset(otherDataPath);
        PlayerPrefs.SetString("PlayerIdentity.DeviceId", deviceId);
        PlayerPrefs.SetString("Backend.ApiBaseUrl", apiUrl);
        Host.Boot();
        Assert.True(Host.Find("Canvas/Profile/Panel").activeSelf);
        WaitUntil(() => !Host.Find("Canvas/Profile/Panel").activeSelf);

        Assert.Equal("Ann Lee", PlayerIdentity.Username);
        Assert.Equal(2, PlayerIdentity.AvatarId);
        Assert.Equal("Ann Lee", Find<TMP_Text>("Canvas/Avatar/Name").text);
        Assert.Equal("Avatar2", Find<Image>("Canvas/Avatar/Image").sprite.name);
    }

    [Fact]
    public void TheRewardTierReachesTheBonusesAndTheAvatarBorder()
    {
        RegisterFromTheFirstLaunchPanel("Ann");
        Assert.Equal(RewardCategory.None, BackendRewardFlagService.CurrentRewardCategory);
        Assert.Equal(1f, RewardBonusCalculator.GetSellPriceMultiplier());
        Assert.Equal("BlueBorder", Find<Image>("Canvas/Avatar/Border").sprite.name);

        // A scored run puts this player first, in the top three; the lobby reads the tier when it opens.
        bool posted = false;
        // This posts a winning run with score 500 for this device, and the callback's ok flag ends
        // the wait.
        GameSession.Instance.StartCoroutine(PlayerProfileApiClient.SubmitScoreboard(
            PlayerIdentity.DeviceId, 500, "win", "Corvina", "", (ok, player, message) => posted = ok));
        WaitUntil(() => posted);
        SceneManager.LoadScene("Lobby_Scene");
        WaitUntil(() => BackendRewardFlagService.CurrentRewardCategory == RewardCategory.Top3);

        // Top3 adds 1.5% to sell prices, takes 1.5% off production time, and turns the border from
        // blue to gold.
        Assert.Equal(1.015f, RewardBonusCalculator.GetSellPriceMultiplier(), 4);
        Assert.Equal(0.985f, RewardBonusCalculator.GetProductionTimeMultiplier(), 4);
        Assert.Equal("GoldBorder", Find<Image>("Canvas/Avatar/Border").sprite.name);
    }

    [Fact]
    public void SettingsSaveANewNameAndAvatarAtTheBackend()
    {
        RegisterFromTheFirstLaunchPanel("Ann");
        // One more Next after registration moves the avatar from 2 to 3.
        Assert.Equal("", Run("click Canvas/SettingsButton", "set Canvas/Settings/Name Bo",
            "click Canvas/Settings/AvatarPicker/Next", "click Canvas/Settings/SaveName"));
        WaitUntil(() => Find<TMP_Text>("Canvas/Settings/NameStatus").text == "Profile updated.");

        PlayerProfileApiClient.PlayerProfileData stored = null;
        GameSession.Instance.StartCoroutine(PlayerProfileApiClient.GetProfile(
            PlayerIdentity.DeviceId, (ok, player, message) => stored = player));
        WaitUntil(() => stored != null);
        Assert.Equal("Bo", stored.username);
        Assert.Equal(3, stored.avatarId);
        Assert.Equal("Bo", PlayerIdentity.Username);
    }
}

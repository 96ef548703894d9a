/*
 * Checks the lobby scene through typed commands: new, tutorial and sandbox games, continuing or
 * deleting a save, the first-launch profile panel, volume settings, credits, quitting and the
 * notice scene. Each test starts from GameTest's fresh data folder and boot, plus the
 * constructor's 0.1 wait. When a test changes the save file or the player's name, ReloadLobby
 * loads the lobby again the same way so the change is read. WriteSave writes a save holding only
 * the session's location and fish, at the path the save system uses. Results are read from the
 * active scene's name and from GameSession's fields.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The lobby's jobs, run with typed commands as a player would.</summary>
public class LobbyTests : GameTest
{
    // Host.Boot's one frame loads the lobby; the lobby's Start methods (which add some listeners) run in the next.
    public LobbyTests()
    {
        Run("wait 0.1");
    }

    /// <summary>
    /// The name of whichever scene is active when read.
    /// </summary>
    static string ActiveScene => SceneManager.GetActiveScene().name;

    static void ReloadLobby()
    {
        SceneManager.LoadScene("Lobby_Scene");
        Run("wait 0.1");
    }

    static void WriteSave(string locationId, string fishId)
    {
        // A save with only these two session fields is enough for the lobby to offer Continue and
        // for Continue to fill the session.
        File.WriteAllText(MainGameSaveSystem.GetSavePath(),
            "{\"session\":{\"selectedLocationId\":\"" + locationId + "\",\"selectedFishId\":\"" + fishId + "\"}}");
    }

    [Fact]
    public void AChosenLocationAndSpeciesStartANewGame()
    {
        // The session is left as a sandbox run would leave it, to show that a normal start clears
        // those flags.
        GameSession.Instance.StartSandboxRun("Rhode", "Corvina"); // as a sandbox run leaves the session
        // Empty output means every click landed. Two steps right in the location picker and one in
        // the fish picker lead to Reno and Red Drum.
        Assert.Equal("", Run("click Canvas/LocationPicker/Right", "click Canvas/LocationPicker/Right",
            "click Canvas/LocationPicker/ChooseFish", "click Canvas/FishPicker/Right", "click Canvas/FishPicker/Confirm"));
        Assert.Equal("Lobby_Scene", ActiveScene);
        // The main scene does not load at once: it is still the lobby right after Confirm and the
        // main game after 1.5 seconds.
        Run("wait 1.5");
        Assert.Equal("MainGame_Scene", ActiveScene);
        Assert.Equal("Reno", GameSession.Instance.selectedLocationId);
        Assert.Equal("Red Drum", GameSession.Instance.selectedFishId);
        Assert.False(GameSession.Instance.isTutorialRun);
        Assert.False(GameSession.Instance.isSandboxRun || GameSession.Instance.disableWinCondition);
    }

    [Fact]
    public void LocationZeroStartsTheTutorialWithoutThePopup()
    {
        // At the first location, ChooseFish loads the main scene straight away as a tutorial, with
        // fish id "0".
        Assert.Equal("", Run("click Canvas/LocationPicker/ChooseFish"));
        Assert.Equal("MainGame_Scene", ActiveScene);
        Assert.True(GameSession.Instance.isTutorialRun);
        Assert.Equal("0", GameSession.Instance.selectedFishId);
    }

    [Fact]
    public void SandboxStartsAtRhodeWithCorvinaAndNoWinCheck()
    {
        // A pending continue request is left in the session; the sandbox start is expected to
        // clear it.
        GameSession.Instance.RequestContinueLoad(); // as a continued game leaves the session
        Assert.Equal("", Run("click Canvas/Sandbox"));
        Assert.Equal("MainGame_Scene", ActiveScene);
        var session = GameSession.Instance;
        Assert.Equal("Rhode", session.selectedLocationId);
        Assert.Equal("Corvina", session.selectedFishId);
        Assert.True(session.isSandboxRun);
        Assert.True(session.disableWinCondition);
        Assert.False(session.loadFromSaveRequested);
    }

    [Fact]
    public void ContinueShowsOnlyWithASaveAndAsksTheMainSceneToLoadIt()
    {
        // The fresh data folder has no save, so Continue starts hidden.
        Assert.False(Host.Find("Canvas/SaveButtons/Continue").activeSelf);
        WriteSave("LA", "Gilthead Seabream");
        // The lobby checks for the save when it loads, so it is reloaded after writing one.
        ReloadLobby();

        Assert.Equal("", Run("click Canvas/SaveButtons/Continue"));
        Assert.Equal("MainGame_Scene", ActiveScene);
        var session = GameSession.Instance;
        Assert.Equal("LA", session.selectedLocationId);
        Assert.Equal("Gilthead Seabream", session.selectedFishId);
        // The lobby only records the request; loading the save is left to the main scene.
        Assert.True(session.loadFromSaveRequested);
    }

    [Fact]
    public void DeleteRemovesTheSaveAndHidesContinue()
    {
        WriteSave("LA", "Corvina");
        ReloadLobby();
        Assert.True(Host.Find("Canvas/SaveButtons/Continue").activeSelf);

        Run("click Canvas/SaveButtons/Delete");
        Assert.False(File.Exists(MainGameSaveSystem.GetSavePath()));
        Assert.False(Host.Find("Canvas/SaveButtons/Continue").activeSelf);
    }

    [Fact]
    public void ContinueAfterTheSaveVanishedStaysInTheLobby()
    {
        WriteSave("LA", "Corvina");
        ReloadLobby();
        // The save is removed after the lobby has already shown Continue.
        File.Delete(MainGameSaveSystem.GetSavePath());

        // Pressing Continue on a missing save stays in the lobby, sets no load request and hides
        // the button.
        Run("click Canvas/SaveButtons/Continue", "wait 0.1");
        Assert.Equal("Lobby_Scene", ActiveScene);
        Assert.False(GameSession.Instance.loadFromSaveRequested);
        Assert.False(Host.Find("Canvas/SaveButtons/Continue").activeSelf);
    }

    [Fact]
    public void AnEmptyNameOnTheFirstLaunchPanelIsRefusedWithItsMessage()
    {
        // Waits until the Submit button becomes interactable before pressing it with the name
        // field empty.
        ProfileTests.WaitUntil(() => Host.Find("Canvas/Profile/Panel/Submit").GetComponent<UnityEngine.UI.Button>().interactable);
        Run("click Canvas/Profile/Panel/Submit");

        var status = Host.Find("Canvas/Profile/Panel/Status").GetComponent<TMP_Text>();
        Assert.Equal("Username cannot be empty.", status.text);
        Assert.Equal(Color.red, status.color);
        // The refusal is shown in red, and no username is stored.
        Assert.False(PlayerIdentity.HasUsername);
        Assert.True(Host.Find("Canvas/Profile/Panel").activeInHierarchy);
    }

    [Fact]
    public void AKnownPlayerSkipsThePanelAndTheUserButtonOpensItToEdit()
    {
        // Storing a name first makes the reloaded lobby skip the first-launch panel.
        PlayerIdentity.TrySetUsername("Ann", out _, out _);
        ReloadLobby();
        Assert.False(Host.Find("Canvas/Profile/Panel").activeSelf);

        Run("click Canvas/User");
        Assert.True(Host.Find("Canvas/Profile/Panel").activeSelf);
        Assert.Equal("Ann", Host.Find("Canvas/Profile/Panel/Name").GetComponent<TMP_InputField>().text);
        Assert.Equal("Update your profile.", Host.Find("Canvas/Profile/Panel/Status").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void SettingsVolumesReachTheAudioManagersAndAreKept()
    {
        // The prompts toggle is set false and is stored as 0.
        Assert.Equal("", Run("click Canvas/SettingsButton", "set Canvas/Settings/Master 0.5",
            "set Canvas/Settings/Music 0.4", "set Canvas/Settings/Ambient 0.2", "set Canvas/Settings/Effects 0.8",
            "set Canvas/Settings/Prompts false"));

        // The master volume is the listener's alone; each source holds its own channel's volume.
        Assert.Equal(0.5f, AudioListener.volume, 4);
        Assert.Equal(0.4f, AudioManager.Instance.musicSource.volume, 4);
        Assert.Equal(0.2f, AudioManager.Instance.ambientSource.volume, 4);
        Assert.Equal(0.8f, UIAudioManager.Instance.audioSource.volume, 4);
        // The effects volume goes to both the UI and the effects sources.
        Assert.Equal(0.8f, FxSoundManager.Instance.GetComponent<AudioSource>().volume, 4);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("MasterVolume"));
        Assert.Equal(0.4f, PlayerPrefs.GetFloat("MusicVolume"));
        Assert.Equal(0.2f, PlayerPrefs.GetFloat("AmbientVolume"));
        Assert.Equal(0, PlayerPrefs.GetInt("PromptsEnabled"));

        ReloadLobby();
        // After a reload the effects source gets its stored volume back.
        Assert.Equal(0.8f, FxSoundManager.Instance.GetComponent<AudioSource>().volume, 4);
    }

    [Fact]
    public void CreditsOpenOverTheLobbyScrollAndClose()
    {
        Assert.Equal("", Run("click Canvas/SettingsButton", "click Canvas/Settings/Credits", "wait 1"));
        // Credits load as an extra scene, and the lobby stays the active scene.
        Assert.True(SceneManager.GetSceneByName("CreditsScene").isLoaded);
        Assert.Equal("Lobby_Scene", ActiveScene);
        // After a second the credits text must be above -500, which the test takes as the scroll
        // having run.
        Assert.True(Host.Find("CreditsCanvas/Credits").GetComponent<RectTransform>().anchoredPosition.y > -500f);

        Run("click CreditsCanvas/Close", "wait 0.1");
        Assert.False(SceneManager.GetSceneByName("CreditsScene").isLoaded);
        Assert.NotNull(Host.Find("Canvas/Settings"));
    }

    [Fact]
    public void QuitFromTheSettingsEndsTheGame()
    {
        Run("click Canvas/SettingsButton", "click Canvas/Settings/Quit");
        // Quit sets the engine's quit flag instead of closing the test process.
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void TheNoticeSceneLoadsOncePerDeviceAndReturnsToTheLobby()
    {
        Assert.Equal("", Run("click Canvas/Notice"));
        Assert.Equal("Notice_Scene", ActiveScene);
        // The notice stays for at least 9.5 seconds and hands back to the lobby before 10.5.
        Run("wait 9.5");
        Assert.Equal("Notice_Scene", ActiveScene);
        Run("wait 1");
        Assert.Equal("Lobby_Scene", ActiveScene);
        // After one showing, the Notice button can no longer be clicked.
        Assert.StartsWith("not clickable", Run("click Canvas/Notice"));
    }
}

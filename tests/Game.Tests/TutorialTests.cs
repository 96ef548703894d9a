/*
 * Tests of the tutorial run. Each test clears the tutorial flags, loads the main scene with
 * location "0", and follows either the overlay's messages or a hotspot's slide stages until the
 * lobby.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The tutorial run: its stages through the overlay, and the guided stages with their slides.</summary>
public class TutorialTests : GameTest
{
    public TutorialTests()
    {
        // Clearing the flags first makes every test open at the welcome stage.
        TutorialFlags.ClearAll();
        GameSession.Instance.SetLocation("0");
        SceneManager.LoadScene("MainGame_Scene");
        Run("wait 0.1");
    }

    static string Message => Text("Canvas/TutorialOverlay/Message");

    [Fact]
    public void TheTutorialRunWalksFromTheWelcomeToTheLobby()
    {
        Assert.StartsWith("Welcome", Message);
        Assert.True(Active("Canvas/TutorialOverlay/Robot"));
        Assert.False(Active("Canvas/TutorialOverlay/LobbyButton"));

        Run("click Canvas/TutorialOverlay/NextButton");
        Assert.StartsWith("Open the shop", Message);
        Assert.False(Active("Canvas/TutorialOverlay/Robot"));
        // The overlay's hole is aimed at the shop button, the control this stage asks for.
        Assert.Same(Host.Find("Canvas/HUD/ShopButton").transform, Host.Find("Canvas/TutorialOverlay/Hole").GetComponent<HoleOverlayMaterialController>().holeTarget);

        Run("click Canvas/HUD/ShopButton", "click Canvas/ShopPanel/Buildings/SmallCage/ChooseButton",
            "click Canvas/BuildConfirm/Buttons/ConfirmButton", "wait 2");
        Assert.StartsWith("Build a cage", Message);
        Run("click World/Grid/SmallCage(Clone)", "wait 0.1");
        Assert.StartsWith("Well done", Message);
        // The last stage hides Next and leaves only the lobby button.
        Assert.False(Active("Canvas/TutorialOverlay/NextButton"));

        Run("click Canvas/TutorialOverlay/LobbyButton");
        Assert.Equal("Lobby_Scene", SceneManager.GetActiveScene().name);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheGuidedStagesPlayTheirSlidesAndTheLastSlideGoesToTheLobby()
    {
        Run("click Canvas/TutorialOverlay/Hotspots/HarvestHotspot");
        Assert.True(Active("Canvas/TutorialStages/Stage18"));
        Assert.True(Active("Canvas/Slides/Panel/Intro1"));
        Assert.Equal("Next", Host.Find("Canvas/Slides/Panel/ActionButton/Label").GetComponent<TMP_Text>().text);
        // Opening a guided stage pauses the clock while its slides show.
        Assert.True(GameTimeManager.Instance.isPaused);

        Run("click Canvas/Slides/Panel/ActionButton");
        Assert.True(Active("Canvas/Slides/Panel/Intro2"));
        // On the last intro slide the button reads Continue, and clicking it closes the panel.
        Assert.Equal("Continue", Host.Find("Canvas/Slides/Panel/ActionButton/Label").GetComponent<TMP_Text>().text);
        Run("click Canvas/Slides/Panel/ActionButton");
        Assert.False(Active("Canvas/Slides/Panel"));

        Run("click Canvas/TutorialOverlay/Hotspots/FinalHotspot");
        // The final hotspot unpauses the clock. Its follow-up slides end on a Back to Lobby button
        // that loads the lobby.
        Assert.False(GameTimeManager.Instance.isPaused);
        Assert.True(Active("Canvas/Slides/Panel/FollowUp1"));
        Run("click Canvas/Slides/Panel/ActionButton");
        Assert.Equal("Back to Lobby", Host.Find("Canvas/Slides/Panel/ActionButton/Label").GetComponent<TMP_Text>().text);
        Run("click Canvas/Slides/Panel/ActionButton");
        Assert.Equal("Lobby_Scene", SceneManager.GetActiveScene().name);
    }
}

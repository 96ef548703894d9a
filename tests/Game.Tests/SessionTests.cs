using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SessionTests : GameTest
{
    [Fact]
    public void OneSessionSurvivesASceneLoad()
    {
        var session = GameSession.Instance;
        Assert.NotNull(session);
        SceneManager.LoadScene("Notice_Scene");
        Run("wait 0.1");
        Assert.Equal("Notice_Scene", SceneManager.GetActiveScene().name);
        Assert.Same(session, GameSession.Instance);
        Assert.Single(Object.FindObjectsOfType<GameSession>(true));
    }

    [Fact]
    public void LocationZeroIsATutorialRunAndAnotherIdANormalRun()
    {
        var session = GameSession.Instance;
        session.SetLocation("0");
        Assert.True(session.isTutorialRun);
        Assert.Equal("0", session.selectedFishId);

        session.SetLocation("Reno");
        Assert.False(session.isTutorialRun);
        Assert.Null(session.selectedFishId);
    }

    [Fact]
    public void SandboxRunTurnsTheWinCheckOffAndANewGameBackOn()
    {
        var session = GameSession.Instance;
        session.RequestContinueLoad();
        session.StartSandboxRun("Rhode", "Corvina");
        Assert.True(session.isSandboxRun);
        Assert.True(session.disableWinCondition);
        Assert.False(session.loadFromSaveRequested);

        session.StartNewGame();
        Assert.False(session.isSandboxRun);
        Assert.False(session.disableWinCondition);
    }

    [Fact]
    public void NoticeSceneBringsTheLobbyBackAfterTenSecondsOfScaledTime()
    {
        SceneManager.LoadScene("Notice_Scene");
        Run("wait 0.1");
        Time.timeScale = 0f;
        Run("wait 20");
        Assert.Equal("Notice_Scene", SceneManager.GetActiveScene().name);

        Time.timeScale = 1f;
        Run("wait 9.5");
        Assert.Equal("Notice_Scene", SceneManager.GetActiveScene().name);
        Run("wait 1");
        Assert.Equal("Lobby_Scene", SceneManager.GetActiveScene().name);
    }
}

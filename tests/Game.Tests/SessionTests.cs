/*
 * Checks that a single GameSession outlives scene loads, and that an enforcer made before a load
 * sets the reference resolution of the lobby's canvas.
 */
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
        // Passing true also counts inactive objects, so a disabled duplicate session would fail
        // this.
        Assert.Single(Object.FindObjectsOfType<GameSession>(true));
    }

    [Fact]
    public void AConfiguredEnforcerInASceneSetsHowEveryCanvasScales()
    {
        var prefab = Engine.CreatePrefab("Enforcer");
        prefab.AddComponent<GlobalCanvasScalerEnforcer>().referenceResolution = new Vector2(1280f, 720f);
        Object.Instantiate(prefab);
        SceneManager.LoadScene("Lobby_Scene");
        Run("wait 0.1");
        Assert.Equal(new Vector2(1280f, 720f), Host.Find("Canvas").GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution);
    }
}

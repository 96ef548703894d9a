/*
 * Lobby button that sets up a sandbox run on the shared GameSession with a fixed location and
 * fish, then loads the game scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LobbySandboxButton : MonoBehaviour
{
    [Header("Scene")]
    [SerializeField] private string gameSceneName = "MainGame_Scene";

    [Header("Sandbox Defaults")]
    [SerializeField] private string rhodeLocationId = "Rhode";
    [SerializeField] private string corvinaFishId = "Corvina";

    public void StartSandbox()
    {
        var session = GameSession.GetOrCreate();
        session.StartSandboxRun(rhodeLocationId, corvinaFishId);

        // If the scene name is empty or whitespace, no scene is loaded, but the sandbox run has
        // still been set up on the session.
        if (!string.IsNullOrWhiteSpace(gameSceneName))
        {
            SceneManager.LoadScene(gameSceneName);
        }
    }
}

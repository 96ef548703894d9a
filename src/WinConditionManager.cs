/*
 * A second singleton that hands sale reporting and the lobby return to ScoreboardSystem, creating
 * the scoreboard if needed. Fish counts are passed on without biomass, so they only add sale
 * points and never trigger a win. Its popup is hidden in Awake.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WinConditionManager : MonoBehaviour
{
    public static WinConditionManager Instance;

    [Header("🎯 Win Condition")]
    public int fishSellGoal = 1000000; // Total fish to sell to win
    public string lobbySceneName = "Lobby_Scene";

    [Header("📜 UI")]
    public GameObject winPopup; // UI panel to show when won
    private int totalSoldFish = 0;
    private bool hasWon = false;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // This runs even on a duplicate marked for destruction, because Destroy takes effect only
        // after Awake returns.
        if (winPopup != null)
            winPopup.SetActive(false);
    }

    public void RegisterFishSold(int fishCount)
    {
        var scoreboard = ScoreboardSystem.GetOrCreate();
        scoreboard?.RegisterFishSold(fishCount);
    }

    private void TriggerWin()
    {
        hasWon = true;
        Time.timeScale = 0f;
        Debug.Log("🏆 Win condition reached!");

        if (winPopup != null)
            winPopup.SetActive(true);
    }

    /// <summary>
    /// Defers to the scoreboard's lobby return, which restores time scale, saves and loads the
    /// lobby scene.
    /// </summary>
    public void ReturnToLobby()
    {
        var scoreboard = ScoreboardSystem.GetOrCreate();
        if (scoreboard != null)
        {
            scoreboard.ReturnToLobby();
            return;
        }

        Time.timeScale = 1f;
        var saveSystem = FindObjectOfType<MainGameSaveSystem>(true);
        if (saveSystem != null)
        {
            saveSystem.PrepareForSceneExit();
            saveSystem.SaveGameNow();
        }

        Debug.Log("➡️ Returning to lobby...");
        SceneManager.LoadScene(lobbySceneName);
    }
}

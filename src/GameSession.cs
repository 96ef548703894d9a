/*
 * A persistent singleton holding the chosen location, the chosen fish and the run-mode flags
 * across scene loads. Awake keeps the first instance and destroys later copies, while GetOrCreate
 * builds one on demand. SetLocation, SetFish, StartNewGame and StartSandboxRun each reset flags
 * that could leak from a previous run.
 */
using UnityEngine;

public class GameSession : MonoBehaviour
{
    public static GameSession Instance { get; private set; }

    [Header("Chosen values")]
    public string selectedLocationId;   
    public string selectedFishId;        

    [Header("Mode flags (runtime)")]
    public bool isTutorialRun;
    public bool loadFromSaveRequested;
    public bool disableWinCondition;
    public bool isSandboxRun;

    // Tutorial 是固定玩法，不應該由玩家選魚種。
    public const string TutorialLocationId = "Tutorial";
    public const string DefaultTutorialFishId = "0";

    private void Awake()
    {
        // A duplicate destroys its whole GameObject, so only the first session survives scene
        // changes.
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        // Clears the static only for the registered instance, so a destroyed duplicate never nulls
        // the real one.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public static GameSession GetOrCreate()
    {
        if (Instance != null)
        {
            return Instance;
        }

        var go = new GameObject("[GameSession]");
        // AddComponent runs Awake at once, which registers Instance and marks the object
        // DontDestroyOnLoad.
        return go.AddComponent<GameSession>();
    }

    public void SetLocation(string locationId)
    {
        selectedLocationId = locationId;
        loadFromSaveRequested = false;
        isSandboxRun = false;
        disableWinCondition = false;

        // 教學模式判斷改成比數字更穩定的方式。
        // 未來就算教學 location 不是 0，也不容易壞掉。
        isTutorialRun =
            locationId == "0" ||
            string.Equals(locationId, TutorialLocationId, System.StringComparison.OrdinalIgnoreCase);

        if (isTutorialRun)
        {
            // 教學 runtime 魚種固定由 GameSession 決定，不由 UI 傳入。
            selectedFishId = DefaultTutorialFishId;
            Debug.Log("🧪 Tutorial mode ENABLED");
        }
        else
        {
            // Normal locations clear the fish, so a fish chosen for a previous run is not carried
            // over.
            selectedFishId = null;
            Debug.Log("🎮 Normal mode ENABLED");
        }
    }

    public void SetFish(string fishId)
    {
        selectedFishId = fishId;
        loadFromSaveRequested = false; // new game always clean
    }

    public void RequestContinueLoad()
    {
        loadFromSaveRequested = true;
    }

    public void StartNewGame()
    {
        loadFromSaveRequested = false;
        disableWinCondition = false;
        isSandboxRun = false;
    }

    public void StartSandboxRun(string locationId, string fishId)
    {
        StartNewGame();
        selectedLocationId = locationId;
        selectedFishId = fishId;
        // A sandbox run is never a tutorial, and it turns off the win condition.
        isTutorialRun = false;
        isSandboxRun = true;
        disableWinCondition = true;
    }
}

/*
 * Tracks run points, sales and harvest totals, and decides when a run ends. Points come from sales
 * (one per 100 fish) and staff hires and losses. Each SimulateDay shrinks them for every new
 * 50-unit block of total emissions and for unpaid bills, then checks whether cash plus fish
 * liquidation value has fallen below a floor. Update checks every frame for a final-warning bill
 * past due. A win needs enough sold biomass within a rolling 30-day window. FinalizeRun ends the
 * run once, shows a popup and, outside sandbox runs, submits the profile and then the score.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ScoreboardSystem : MonoBehaviour, ISimulatable
{
    [Header("Score")]
    public float currentPoints = 0f;
    public int fishSoldTotal = 0;

    /// <summary>
    /// Running sum of the positive amounts passed to RegisterHarvest.
    /// </summary>
    public float harvestedBiomassKg = 0f;

    [Header("Win / Lose Rules")]
    public float winHarvestGoalKg = 500000f;
    /// <summary>
    /// Liquidation value below which the daily check ends the run; any value under 1 is treated as
    /// 1.
    /// </summary>
    public int minFishPurchaseCoins = 25000;

    /// <summary>
    /// Rebuilt from recentSales by RecalculateSalesWindow each time rather than added to directly.
    /// </summary>
    public float soldBiomassWindowKg = 0f;

    public int staffHiredTotal = 0;
    public int staffLostTotal = 0;

    [Header("UI")]
    public GameObject winPopup;
    public GameObject losePopup;
    public TMP_Text winMessageText;
    public TMP_Text loseMessageText;

    [TextArea]
    public string winMessageTemplate = "Congratulations! You sold 500,000 kg of fish within 30 days and built a high-performing farm.";
    [TextArea]
    public string loseMessageTemplate = "Game Over. Your farm could not be sustained this run.";
    public string lobbySceneName = "Lobby_Scene";

    /// <summary>
    /// Per-species fish counts, used only to pick the dominant species for the submitted tab.
    /// </summary>
    private readonly Dictionary<string, int> soldBySpecies = new Dictionary<string, int>();

    /// <summary>
    /// Number of 100-fish blocks already paid out, so each block adds its point exactly once.
    /// </summary>
    private int fishSalePointChunksAwarded = 0;
    /// <summary>
    /// Number of 50-unit emission blocks already penalized, so each block costs points only once.
    /// </summary>
    private int ghgPenaltyChunksApplied = 0;

    private string endReason = string.Empty;
    /// <summary>
    /// Starts at int.MinValue so the first daily check is never skipped.
    /// </summary>
    private int lastLowSustainabilityEvalDay = int.MinValue;
    private bool gameEnded = false;
    /// <summary>
    /// Guards the submission coroutine so one component submits at most once.
    /// </summary>
    private bool scoreboardSubmitted = false;
    private GameEndType endType = GameEndType.Quit;
    /// <summary>
    /// Doubles the whole, unpackaged price per kg when live fish are valued for the low-income
    /// check.
    /// </summary>
    private const float LiquidationSellMultiplier = 2f;

    /// <summary>
    /// Grows with unscaled real time, so pauses and speed changes do not affect it; it stops once
    /// the run has ended because Update returns early.
    /// </summary>
    private float sessionPlaySeconds = 0f;
    private int runStartAbsoluteDay = 0;
    private const int WinSalesWindowDays = 30;
    private readonly List<SaleRecord> recentSales = new List<SaleRecord>();

    public static ScoreboardSystem Instance;

    /// <summary>
    /// Returns the cached instance, else one found in the scene (including inactive objects), else
    /// a new object; AddComponent runs Awake on the new active object, and Awake stores it in
    /// Instance.
    /// </summary>
    public static ScoreboardSystem GetOrCreate()
    {
        if (Instance != null) return Instance;

        var found = FindObjectOfType<ScoreboardSystem>(true);
        if (found != null)
        {
            Instance = found;
            return found;
        }

        var obj = new GameObject("[ScoreboardSystem]");
        return obj.AddComponent<ScoreboardSystem>();
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // This destroys the whole duplicate GameObject, not just this component.
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        if (winPopup != null) winPopup.SetActive(false);
        if (losePopup != null) losePopup.SetActive(false);

        float ghgTotal = PlayerManager.Instance != null ? PlayerManager.Instance.GetTotalGHGEmissions() : 0f;
        // Seeding the counter with emissions already present means only blocks crossed later cost
        // points: 120 at start counts as 2 blocks, so the first penalty comes at 150.
        ghgPenaltyChunksApplied = Mathf.FloorToInt(ghgTotal / 50f);

        if (GameTimeManager.Instance != null)
        {
            GameTimeManager.Instance.RegisterSimulatable(this);
            // The run's first day, used to count elapsed days for points per day and the
            // submission.
            runStartAbsoluteDay = GameTimeManager.Instance.AbsoluteDay;
        }
        else
        {
            runStartAbsoluteDay = 0;
        }

        RecalculateSalesWindow();
    }

    private void OnDestroy()
    {
        GameTimeManager.Instance?.UnregisterSimulatable(this);
    }

    private void Update()
    {
        if (gameEnded) return;
        sessionPlaySeconds += Time.unscaledDeltaTime;

        // Checked every frame rather than daily, so the run ends as soon as a final-warning bill's
        // due day is reached.
        if (HasOverdueBillsGameOver())
        {
            FinalizeRun(GameEndType.Lose, "Game Over: Overdue Bills", pauseTime: true);
            return;
        }
    }

    public void SimulateDay()
    {
        // The window is pruned first so older sales drop out; the emission and bill penalties
        // apply before the low-cash check, which may end the run.
        if (gameEnded) return;
        RecalculateSalesWindow();
        ApplyGhgPenaltyFromTotals();
        ApplyLateBillsPenalty();
        EvaluateLowSustainabilityLoseDaily();
    }

    public void RegisterFishSold(int fishCount, string speciesName = null, float soldBiomassKg = 0f)
    {
        if (gameEnded) return;
        if (fishCount <= 0) return;

        RecalculateSalesWindow();
        fishSoldTotal += fishCount;

        // Points follow cumulative blocks of 100: going from 180 to 320 sold passes from block 1
        // to block 3 and awards 2 points.
        int currentChunk = fishSoldTotal / 100;
        int newChunks = currentChunk - fishSalePointChunksAwarded;
        if (newChunks > 0)
        {
            currentPoints += newChunks;
            fishSalePointChunksAwarded = currentChunk;
        }

        // Sales with a null or blank species count toward the totals but not toward any species.
        if (!string.IsNullOrWhiteSpace(speciesName))
        {
            if (!soldBySpecies.ContainsKey(speciesName)) soldBySpecies[speciesName] = 0;
            soldBySpecies[speciesName] += fishCount;
        }

        // Only sales with positive biomass enter the window and can trigger a win; count-only
        // calls, such as WinConditionManager's, never can.
        if (soldBiomassKg > 0f)
        {
            // Without a time manager the sale is stamped day 0, and RecalculateSalesWindow returns
            // early, so the window total is not updated.
            int soldDay = GameTimeManager.Instance != null ? GameTimeManager.Instance.AbsoluteDay : 0;
            recentSales.Add(new SaleRecord { day = soldDay, kg = soldBiomassKg });
            RecalculateSalesWindow();

            bool sandboxWinDisabled = GameSession.Instance != null && GameSession.Instance.disableWinCondition;
            if (!sandboxWinDisabled && soldBiomassWindowKg >= winHarvestGoalKg)
            {
                FinalizeRun(
                    GameEndType.Win,
                    $"Congratulations! You sold {soldBiomassWindowKg:N0} kg of fish in the last {WinSalesWindowDays} days.",
                    pauseTime: true);
            }
        }
    }

    public void RegisterHarvest(float biomassKg)
    {
        if (gameEnded) return;
        if (biomassKg <= 0f) return;
        harvestedBiomassKg += biomassKg;
    }

    public void RegisterStaffHired(int count = 1)
    {
        if (gameEnded) return;
        if (count <= 0) return;
        staffHiredTotal += count;
        // Each hire is worth 150 points; each loss takes 150 back and stops at zero, so a loss can
        // remove more than earlier hires added.
        currentPoints += 150f * count;
    }

    public void RegisterStaffLost(int count = 1)
    {
        if (gameEnded) return;
        if (count <= 0) return;
        staffLostTotal += count;
        currentPoints -= 150f * count;
        if (currentPoints < 0f) currentPoints = 0f;
    }

    public void FinalizeAsQuitAndReturnToLobby()
    {
        // A quit does not pause time, and the lobby load follows at once.
        FinalizeRun(GameEndType.Quit, "Run ended by player.", pauseTime: false);
        ReturnToLobby();
    }

    /// <summary>
    /// Only ends the run; the submission coroutine runs on the session object when there is one.
    /// </summary>
    public void FinalizeAsQuitAndCloseGame()
    {
        FinalizeRun(GameEndType.Quit, "Run ended by player.", pauseTime: false);
    }

    public void ReturnToLobby()
    {
        // Time scale is restored first because a win or loss set it to 0, and the next scene would
        // otherwise start frozen.
        Time.timeScale = 1f;
        var saveSystem = FindObjectOfType<MainGameSaveSystem>(true);
        if (saveSystem != null)
        {
            // The game is saved before the scene load tears this scene down.
            saveSystem.PrepareForSceneExit();
            saveSystem.SaveGameNow();
        }
        SceneManager.LoadScene(lobbySceneName);
    }

    public void OnWinBackToLobbyPressed() => ReturnToLobby();
    public void OnLoseBackToLobbyPressed() => ReturnToLobby();

    private void FinalizeRun(GameEndType type, string reason, bool pauseTime)
    {
        // Only the first ending counts; later calls, such as a quit after a loss, change neither
        // the end type nor the reason.
        if (gameEnded) return;
        gameEnded = true;
        endType = type;
        endReason = reason ?? string.Empty;

        if (pauseTime) Time.timeScale = 0f;

        if (type == GameEndType.Win && winPopup != null)
        {
            winPopup.SetActive(true);
            if (winMessageText != null)
                winMessageText.text = BuildWinMessage();
        }

        if (type == GameEndType.Lose && losePopup != null)
        {
            losePopup.SetActive(true);
            if (loseMessageText != null)
                loseMessageText.text = BuildLoseMessage();
        }

        // A loss or quit also raises a prompt with the reason; a win only shows its popup.
        if (type == GameEndType.Lose || type == GameEndType.Quit)
        {
            PromptsManager.Instance?.CreateNewPrompt(endReason);
        }

        bool isSandbox = GameSession.Instance != null && GameSession.Instance.isSandboxRun;
        if (!isSandbox)
        {
            // Run on the session, which outlives this scene, so a return to the lobby does not
            // stop the submission.
            MonoBehaviour runner = GameSession.Instance != null ? GameSession.Instance : this;
            runner.StartCoroutine(SubmitScoreboardRoutine());
        }
    }

    private IEnumerator SubmitScoreboardRoutine()
    {
        // The flag is set before the first yield, so a second start stops here.
        if (scoreboardSubmitted) yield break;
        scoreboardSubmitted = true;

        PlayerIdentity.Initialize();
        string username = string.IsNullOrWhiteSpace(PlayerIdentity.Username) ? "Player" : PlayerIdentity.Username;

        // Score, tab and run figures are captured before any wait, so the values sent do not
        // depend on how long the requests take.
        int frozenScore = Mathf.Max(0, Mathf.RoundToInt(currentPoints));
        string speciesTab = ResolveSpeciesTab();
        // The run's figures are read before the first wait too, while this scene still stands.
        int timePlayedSeconds = Mathf.Max(0, Mathf.RoundToInt(sessionPlaySeconds));
        int daysPlayed = GetRunElapsedDays();
        float emissions = PlayerManager.Instance != null
            ? Mathf.Max(0f, PlayerManager.Instance.GetTotalGHGEmissions())
            : 0f;

        bool done = false;
        // The profile call goes first, and the score is sent only after its callback fires; done
        // is set whatever the outcome, so a failed profile call still lets the score go out.
        yield return PlayerProfileApiClient.RegisterOrUpdateProfile(
            PlayerIdentity.DeviceId,
            username,
            (ok, player, msg) =>
            {
                if (ok && player != null)
                    PlayerRunStatsCache.UpdateFromProfile(player);
                done = true;
            });

        while (!done) yield return null;

        done = false;
        yield return PlayerProfileApiClient.SubmitScoreboard(
            PlayerIdentity.DeviceId,
            frozenScore,
            endType.ToString().ToLowerInvariant(),
            speciesTab,
            endReason,
            timePlayedSeconds,
            daysPlayed,
            emissions,
            (ok, player, msg) =>
            {
                if (ok && player != null)
                    PlayerRunStatsCache.UpdateFromProfile(player);
                done = true;
            });

        while (!done) yield return null;
    }

    private void ApplyGhgPenaltyFromTotals()
    {
        float totalEmissions = PlayerManager.Instance != null ? PlayerManager.Instance.GetTotalGHGEmissions() : 0f;
        // Each full 50 units of emissions multiplies points by 0.9 once: rising from 95 to 160
        // goes from block 1 to block 3, so 1,000 points become 810.
        int currentChunks = Mathf.FloorToInt(totalEmissions / 50f);
        int newChunks = currentChunks - ghgPenaltyChunksApplied;
        if (newChunks <= 0) return;

        for (int i = 0; i < newChunks; i++)
            currentPoints *= 0.90f;

        ghgPenaltyChunksApplied = currentChunks;
    }

    /// <summary>
    /// Averages staff mood clamped to 0–100 and cuts points by 1% for each full 5 points below 100:
    /// an average of 72 is 28 below, which gives 5 steps and 5%.
    /// </summary>
    private void ApplyStaffMoodPenalty()
    {
        var personnelManager = PersonnelManager.Instance;
        if (personnelManager == null || personnelManager.allPersonnel == null || personnelManager.allPersonnel.Count == 0) return;

        float moodSum = 0f;
        int count = 0;
        foreach (var p in personnelManager.allPersonnel)
        {
            if (p == null) continue;
            moodSum += Mathf.Clamp(p.mood, 0f, 100f);
            count++;
        }
        if (count == 0) return;

        float avgMood = moodSum / count;
        float moodLoss = Mathf.Clamp(100f - avgMood, 0f, 100f);
        int fivePointSteps = Mathf.FloorToInt(moodLoss / 5f);
        float lossFraction = fivePointSteps * 0.01f;
        if (lossFraction <= 0f) return;

        currentPoints *= Mathf.Max(0f, 1f - lossFraction);
    }

    private void ApplyLateBillsPenalty()
    {
        if (BillingManager.Instance == null) return;
        if (!BillingManager.Instance.HasUnpaidBills()) return;
        // Takes 0.2% a day while any bill is unpaid; thirty such days leave about 0.998^30 ≈ 0.94
        // of the points.
        currentPoints *= 0.998f;
    }

    private bool HasOverdueBillsGameOver()
    {
        if (BillingManager.Instance == null) return false;
        if (BillingManager.Instance.activeBills == null) return false;
        int day = GameTimeManager.Instance != null ? GameTimeManager.Instance.AbsoluteDay : 0;

        foreach (var bill in BillingManager.Instance.activeBills)
        {
            if (bill == null) continue;
            if (bill.isPaid) continue;
            if (bill.stage != BillStage.FinalWarning) continue;
            // Only an unpaid bill at its final warning stage ends the run, once the current day
            // reaches its due day; without a time manager the day counts as 0.
            if (day >= bill.dueDay) return true;
        }
        return false;
    }

    private bool IsLowSustainabilityIncome()
    {
        int totalCash = ComputeTotalLiquidationCoins();
        int minCash = Mathf.Max(1, minFishPurchaseCoins);
        return totalCash < minCash;
    }

    private void EvaluateLowSustainabilityLoseDaily()
    {
        int day = GameTimeManager.Instance != null ? GameTimeManager.Instance.AbsoluteDay : 0;
        // Keeps a second call on the same day from checking again.
        if (day == lastLowSustainabilityEvalDay) return;
        lastLowSustainabilityEvalDay = day;

        if (IsLowSustainabilityIncome())
        {
            FinalizeRun(GameEndType.Lose, "Game Over: Low Sustainability Income", pauseTime: true);
        }
    }

    private int ComputeTotalLiquidationCoins()
    {
        // Liquidation value is cash plus, for each pack with live fish, biomass × whole unpackaged
        // price per kg × 2 × the reward sell multiplier; 1,000 kg at 3 per kg with multiplier 1
        // adds 6,000.
        int total = PlayerManager.Instance != null ? PlayerManager.Instance.currentMoney : 0;

        var fishManager = FishPackManager.Instance;
        if (fishManager == null) return Mathf.Max(0, total);

        var fishList = fishManager.GetAllFish();
        if (fishList == null) return Mathf.Max(0, total);

        float sellMul = RewardBonusCalculator.GetSellPriceMultiplier();

        foreach (var fish in fishList)
        {
            if (fish == null) continue;
            if (fish.GetAliveFishCount() <= 0) continue;

            float biomassKg = Mathf.Max(0f, fish.GetTotalBiomassKg());
            float wholeNoPkgPerKg = Mathf.Max(0f, fish.GetPricePerKg(PackagingProductType.Whole_NoPackaging));
            float coins = biomassKg * wholeNoPkgPerKg * LiquidationSellMultiplier * sellMul;
            // Each pack's value is rounded on its own and negative amounts add nothing.
            total += Mathf.Max(0, Mathf.RoundToInt(coins));
        }
        return Mathf.Max(0, total);
    }

    private string ResolveSpeciesTab()
    {
        // Only a strictly larger count replaces the leader, so a tie keeps the species met first
        // in enumeration; with no named sales, the session's selected fish id is used, then "all".
        string dominant = null;
        int dominantValue = -1;
        foreach (var kvp in soldBySpecies)
        {
            if (kvp.Value > dominantValue)
            {
                dominant = kvp.Key;
                dominantValue = kvp.Value;
            }
        }

        if (!string.IsNullOrWhiteSpace(dominant)) return dominant;

        if (GameSession.Instance != null && !string.IsNullOrWhiteSpace(GameSession.Instance.selectedFishId))
            return GameSession.Instance.selectedFishId;

        return "all";
    }

    private string BuildWinMessage()
    {
        int totalScore = Mathf.Max(0, Mathf.RoundToInt(currentPoints));
        int daysPlayed = GetRunElapsedDays();
        // Elapsed days are counted inclusively and are at least 1; 900 points over 6 days shows
        // 150.0.
        float ppd = daysPlayed > 0 ? ((float)totalScore / daysPlayed) : totalScore;
        return $"{winMessageTemplate}\n\nSold Biomass ({WinSalesWindowDays}-day window): {soldBiomassWindowKg:N0} kg\nRun Points: {totalScore:N0} pts\nRun Avg Points/Day: {ppd:F1}";
    }

    private string BuildLoseMessage()
    {
        int totalScore = Mathf.Max(0, Mathf.RoundToInt(currentPoints));
        int daysPlayed = GetRunElapsedDays();
        float ppd = daysPlayed > 0 ? ((float)totalScore / daysPlayed) : totalScore;
        string reason = string.IsNullOrWhiteSpace(endReason) ? "Game Over." : endReason;
        return $"{loseMessageTemplate}\n\n{reason}\nRun Points: {totalScore:N0} pts\nRun Avg Points/Day: {ppd:F1}";
    }

    private void RecalculateSalesWindow()
    {
        var time = GameTimeManager.Instance;
        if (time == null) return;

        int currentDay = time.AbsoluteDay;
        // The window keeps the current day and the 29 before it: on day 40, sales from day 11
        // onward remain.
        int minDayInclusive = currentDay - (WinSalesWindowDays - 1);

        recentSales.RemoveAll(s => s.day < minDayInclusive);
        // A negative sale adds nothing to the window total.
        soldBiomassWindowKg = recentSales.Sum(s => Mathf.Max(0f, s.kg));
    }

    private int GetRunElapsedDays()
    {
        if (GameTimeManager.Instance == null)
            return 1;

        // Counts days inclusively, so a run still on its starting day has played 1 day.
        int dayDelta = GameTimeManager.Instance.AbsoluteDay - runStartAbsoluteDay + 1;
        return Mathf.Max(1, dayDelta);
    }

    /// <summary>
    /// One sale's day and kilograms, kept until it falls out of the 30-day window.
    /// </summary>
    private struct SaleRecord
    {
        public int day;
        public float kg;
    }
}

/*
 * Saves the main game's runtime state to one JSON file under the persistent data path, and
 * restores it when the session asks for a load. A save first has every grid write its own
 * placement data. It then snapshots the singleton managers into the nested serializable classes
 * below and writes them with JsonUtility. A load reads the file, restores session, time and player
 * values, reloads grid placements and waits for buildings to appear, then rebuilds the links in a
 * fixed order: buildings, feed, personnel, items, fish, billing, challenges, market and delayed
 * payments. Buildings are matched by a key made from type, cage size, rounded position and yaw,
 * while personnel and fish are matched by integer ids given out at save time. Private members of
 * other managers and of the grid library are reached through reflection helpers, which fall back
 * quietly when a member is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SoulGames.EasyGridBuilderPro;

public class MainGameSaveSystem : MonoBehaviour
{
    /// <summary>
    /// Start and IsNormalGameplayMode compare the active scene's name with this value, so in a
    /// scene with any other name this component neither loads nor saves.
    /// </summary>
    private const string MainSceneName = "MainGame_Scene";
    /// <summary>
    /// Only the manager snapshot goes into this file; grid placements are written separately,
    /// through each grid's TriggerGridSave call in SaveAllGrids.
    /// </summary>
    private const string SaveFileName = "main_game_save.json";

    /// <summary>
    /// Takes effect only when GameSession has also requested a load and the file exists; otherwise
    /// StartupRoutine starts a fresh run.
    /// </summary>
    [SerializeField] private bool autoLoadOnStart = true;
    /// <summary>
    /// Read in OnApplicationPause; only the transition into pause saves, and resuming does nothing.
    /// </summary>
    [SerializeField] private bool autoSaveOnPause = true;
    /// <summary>
    /// Even when this is off, OnApplicationQuit still sets isQuitting, so OnDestroy will not save
    /// during quit teardown either.
    /// </summary>
    [SerializeField] private bool autoSaveOnQuit = true;

    /// <summary>
    /// Public and non-public instance members, so the reflection helpers can reach private fields
    /// and methods of other managers; static members are not found with these flags.
    /// </summary>
    private static readonly BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// True while LoadRoutine runs. It rejects a second load and stops TryAutoSave and OnDestroy
    /// from writing a half-restored state over the file.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// Stays false until StartupRoutine finishes or a load ends. Until then neither autosave nor
    /// OnDestroy writes anything, so a scene torn down before startup cannot overwrite the file.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// OnApplicationQuit runs before OnDestroy, and setting this there keeps teardown from saving a
    /// second time right after the quit save.
    /// </summary>
    private bool isQuitting;
    /// <summary>
    /// Set only by PrepareForSceneExit and never cleared here, so once set it disables the teardown
    /// save for the rest of this instance's life.
    /// </summary>
    private bool suppressDestroySave;

    /// <summary>
    /// Root object that JsonUtility writes and reads. Each section is filled by one Capture method
    /// and consumed by one Apply or Restore step in LoadRoutine.
    /// </summary>
    [Serializable]
    private class GameSaveData
    {
        public SessionSaveData session = new SessionSaveData();
        public TimeSaveData time = new TimeSaveData();
        public PlayerSaveData player = new PlayerSaveData();
        public List<FeedSaveData> feedInventory = new List<FeedSaveData>();
        public List<ItemSaveData> items = new List<ItemSaveData>();
        /// <summary>
        /// Each entry's id is the person's index in PersonnelManager.allPersonnel at save time.
        /// Buildings, shift slots, sub-cages and bills refer to people by that id.
        /// </summary>
        public List<PersonnelSaveData> personnel = new List<PersonnelSaveData>();
        /// <summary>
        /// Buildings are not recreated from this list; the grid reload places them, and these
        /// entries are matched to them by key.
        /// </summary>
        public List<BuildingSaveData> buildings = new List<BuildingSaveData>();
        /// <summary>
        /// Fish ids come from BuildFishIdMapSnapshot, and market entries refer to fish by the same
        /// numbering.
        /// </summary>
        public List<FishSaveData> fish = new List<FishSaveData>();
        public BillingSaveData billing = new BillingSaveData();
        public List<ChallengeSaveData> challenges = new List<ChallengeSaveData>();
        public MarketSaveData market = new MarketSaveData();
        public List<DelayedPaymentSaveData> delayedPayments = new List<DelayedPaymentSaveData>();
    }

    /// <summary>
    /// Copied to and from GameSession. isSandboxRun is not stored, because SaveNow never writes a
    /// sandbox run.
    /// </summary>
    [Serializable]
    private class SessionSaveData
    {
        public string selectedLocationId;
        public string selectedFishId;
        public bool isTutorialRun;
    }

    /// <summary>
    /// These defaults are what gets written when GameTimeManager is missing at capture time.
    /// </summary>
    [Serializable]
    private class TimeSaveData
    {
        public int day = 1;
        public int month = 1;
        public int year = 2025;
        public int hour = 0;
        public int absoluteDay = 0;
        public float currentTemperature = 20f;
        /// <summary>
        /// Read from the time manager's private currentTime field; it is 0 if that field is absent
        /// or is not a float.
        /// </summary>
        public float currentTimeAccumulator = 0f;
        public bool isPaused;
    }

    [Serializable]
    private class PlayerSaveData
    {
        /// <summary>
        /// Restored through PlayerManager.SetMoney rather than by writing the field directly.
        /// </summary>
        public int currentMoney;
        public float totalEnergyConsumed;
        /// <summary>
        /// Read and written through the private field totalGHGEmissions, whose name is capitalised
        /// differently from this one.
        /// </summary>
        public float totalGhgEmissions;
        public int totalPackagedFish;
        public int totalPrePackagedFish;
    }

    [Serializable]
    private class FeedSaveData
    {
        public string feedName;
        public string description;
        /// <summary>
        /// Always true in files that CaptureFeedInventory writes. A file without the flag reads it
        /// as false, and ResolveSavedGrowthModifierPercent then derives the percent from
        /// growthMultiplier.
        /// </summary>
        public bool hasGrowthModifierPercent;
        public float growthModifierPercent;
        /// <summary>
        /// Written as 1 plus percent times 0.01, so 15 percent is stored as 1.15.
        /// </summary>
        public float growthMultiplier = 1f;
        /// <summary>
        /// On load, a zero or negative value is replaced by this same default.
        /// </summary>
        public float ghgImpactPerKg = 0.04f;
        public int totalQuantity;
        public int currentQuantity;
    }

    [Serializable]
    private class ItemSaveData
    {
        public string itemName;
        public string description;
        /// <summary>
        /// kind and state hold enum values as ints and are cast straight back to ItemKind and
        /// ItemState on load.
        /// </summary>
        public int kind;
        public int state;
        /// <summary>
        /// Key from BuildBuildingKey, or an empty string when the item has no assigned building.
        /// </summary>
        public string assignedBuildingKey;
        public float netHealthPercent;
        public bool netDestroyed;
    }

    [Serializable]
    private class PersonnelSaveData
    {
        /// <summary>
        /// Index in allPersonnel at capture time, including positions of skipped null entries, so
        /// the ids can have gaps.
        /// </summary>
        public int id;
        public string name;
        /// <summary>
        /// role, state, status and shiftDuration hold enum values as ints and are cast back on
        /// load.
        /// </summary>
        public int role;
        public int salary;
        public float mood;
        public float energy;
        public float experience;
        public int state;
        public int status;
        public int shiftStartHour;
        public int shiftDuration;
        // Number of cage slots this worker can fill.
        public int maxCageSlots = 1;
        // One entry per slot, in order. Empty string means the slot was free.
        public List<string> diverSlotBuildingKeys = new List<string>();
    }

    [Serializable]
    private class BuildingSaveData
    {
        /// <summary>
        /// Key from BuildBuildingKey. For example, type 2 and cage size 1 at position (3.456, 0,
        /// -1.2) with yaw 90 gives 2|1|346|0|-120|90.
        /// </summary>
        public string key;
        /// <summary>
        /// Always written as true. If it reads false, the building keeps its runtime type unless
        /// the RAS repair in ApplyBuildings applies.
        /// </summary>
        public bool hasBuildingType;
        public int buildingType;
        public string buildingName;
        public int level;
        public float maxFridgeCapacityKg;
        public int fishPerDayCapacity;
        public int buildIndex;
        public float lastRecordedTemperature;
        /// <summary>
        /// Left null when no feed is assigned. JsonUtility does not keep null for nested
        /// serializable objects, so it can come back with an empty feedName, and the load steps
        /// treat that as no feed as well.
        /// </summary>
        public FeedAssignmentSaveData feed;
        /// <summary>
        /// -1 means no assigned person; every real id is 0 or more.
        /// </summary>
        public int assignedPersonnelId = -1;
        public List<ShiftSlotSaveData> shiftSlots = new List<ShiftSlotSaveData>();
        /// <summary>
        /// One entry per non-null sub-cage, each carrying its index in the building's list. On
        /// load, a non-empty list also forces the building's type to RAS.
        /// </summary>
        public List<RasSubCageSaveData> rasSubCages = new List<RasSubCageSaveData>();
    }

    [Serializable]
    private class FeedAssignmentSaveData
    {
        public string feedName;
        public int dailyFeedAmount;
    }

    /// <summary>
    /// Only shift slots that have a worker are written, so empty slots vanish on reload.
    /// </summary>
    [Serializable]
    private class ShiftSlotSaveData
    {
        public int startHour;
        public int endHour;
        public int workerId = -1;
    }

    /// <summary>
    /// index points into the building's rasSubCages list. On load it is range-checked against the
    /// list as it exists then.
    /// </summary>
    [Serializable]
    private class RasSubCageSaveData
    {
        public int index;
        public FeedAssignmentSaveData feed;
        public int assignedPersonnelId = -1;
    }

    [Serializable]
    private class FishSaveData
    {
        /// <summary>
        /// Position in the map built by BuildFishIdMapSnapshot, not a lasting identity. Market
        /// entries in the same file use the same numbering.
        /// </summary>
        public int id;
        public string fishName;
        public string instanceName;
        /// <summary>
        /// The object name with "(Clone)" removed, so Pack(Clone) becomes Pack. ResolveFishPrefab
        /// uses it as the second lookup key, after fishName.
        /// </summary>
        public string prefabNameHint;
        public int fishState;
        public bool inRas;
        public int selectedProduct;
        public float packagingHoursPerFish;
        public int requiredPackagingDays;
        public int packagingDaysProgress;
        public float dailyGrowthRate;
        public int daysInStorage;

        /// <summary>
        /// Values from here down to isSpoiled are read from private fields by reflection, falling
        /// back to the public getters when a field cannot be read.
        /// </summary>
        public int aliveFish;
        public float averageWeight;
        public float averageHunger;
        public float averageStress;
        public float averageHealth;
        public int daysInCage;
        public int daysSinceFridgeEntry;
        public bool isSpoiled;

        /// <summary>
        /// Disease values come from a DiseaseTracker component when the fish has one; otherwise the
        /// defaults None, Mild, zero days and all flags false are written.
        /// </summary>
        public int diseaseType;
        public int diseaseSeverity;
        public int diseaseDays;
        public bool isVaccinated;
        public int vaccinationDaysRemaining;
        public bool alertPhase;
        public bool diagnosable;
        public bool diagnosisReported;

        /// <summary>
        /// 0 means no building, 1 a building's assignedFish, 2 a RAS sub-cage, 3 a building's
        /// storedFish, and 4 only currentBuilding. ResolveFishLocation sets it and
        /// ApplyFishLocations replays it.
        /// </summary>
        public int locationType;
        public string locationBuildingKey;
        /// <summary>
        /// -1 unless locationType is 2.
        /// </summary>
        public int locationRasSubIndex;
    }

    [Serializable]
    private class BillingSaveData
    {
        /// <summary>
        /// Written even when there are no active bills, and restored before the bill list is
        /// rebuilt.
        /// </summary>
        public float generalScore = 100f;
        public List<BillSaveData> bills = new List<BillSaveData>();
    }

    [Serializable]
    private class BillSaveData
    {
        public string id;
        public string label;
        public int amount;
        public int createdDay;
        public int dueDay;
        public bool isPaid;
        public bool increasedOnce;
        public bool warnedFinal;
        public int stage;
        public int type;
        /// <summary>
        /// -1 when the bill has no linked person, or when that person is not in allPersonnel at
        /// capture.
        /// </summary>
        public int linkedPersonnelId = -1;
    }

    [Serializable]
    private class ChallengeSaveData
    {
        public string id;
        public string title;
        public string prompt;
        public int type;
        public int rewardType;
        public int requiredAmount;
        public int currentAmount;
        public int rewardAmount;
        public bool isCompleted;
        public bool isClaimed;
    }

    /// <summary>
    /// Copy of a market entry's fish data, rebuilt through the FishData constructor on load.
    /// </summary>
    [Serializable]
    private class FishDataSaveData
    {
        public string fishName;
        public int fishWeight;
        public int fishCount;
        public int productType;
        public float averageHealth;
        public float averageStress;
        public float totalBiomassKg;
    }

    [Serializable]
    private class MarketBuyerSaveData
    {
        public string buyerName;
        public float priceMultiplier;
        public int paymentDelay;
        public int lifetime;
        public int daysAlive;
    }

    [Serializable]
    private class MarketEntrySaveData
    {
        /// <summary>
        /// -1 when the entry has no fish reference or its fish is not in the fish id map; the entry
        /// then loads with a null fishRef.
        /// </summary>
        public int fishId = -1;
        public int marketDays;
        public FishDataSaveData fishData = new FishDataSaveData();
        public List<MarketBuyerSaveData> buyers = new List<MarketBuyerSaveData>();
    }

    [Serializable]
    private class MarketSaveData
    {
        /// <summary>
        /// Clamped on load into the range of the restored entries.
        /// </summary>
        public int selectedIndex;
        public List<MarketEntrySaveData> entries = new List<MarketEntrySaveData>();
    }

    /// <summary>
    /// Mirrors the fields read by reflection from DelayedPaymentManager's pending payment objects.
    /// Their UI references are not stored.
    /// </summary>
    [Serializable]
    private class DelayedPaymentSaveData
    {
        public int amount;
        public int daysRemaining;
        public int originalDelay;
        public string source;
    }

    /// <summary>
    /// Static, so HasSaveFile and other callers can get the path without an instance in the scene.
    /// </summary>
    public static string GetSavePath()
    {
        return Path.Combine(Application.persistentDataPath, SaveFileName);
    }

    public static bool HasSaveFile()
    {
        // Tests only that the file exists, not that its contents parse.
        return File.Exists(GetSavePath());
    }

    private string SavePath => GetSavePath();

    /// <summary>
    /// In any other scene this returns before initialized is set, so neither autosave nor OnDestroy
    /// ever writes from there.
    /// </summary>
    private void Start()
    {
        Scene activeScene = SceneManager.GetActiveScene();
        if (activeScene.name != MainSceneName)
        {
            return;
        }

        StartCoroutine(StartupRoutine());
    }

    private IEnumerator StartupRoutine()
    {
        // Waits one frame so the scene's other Awake and Start calls have run before GameSession
        // and the managers are read.
        yield return null;

        // Tutorial and sandbox runs neither load nor reset. They are still marked initialized, and
        // the mode checks in the save paths keep them from writing.
        if (!IsNormalGameplayMode())
        {
            initialized = true;
            yield break;
        }

        bool shouldLoadSave = GameSession.Instance != null && GameSession.Instance.loadFromSaveRequested;

        // A load needs all three conditions: the inspector flag, a request from GameSession and an
        // existing file. If any one is missing, a fresh run starts instead.
        if (autoLoadOnStart && shouldLoadSave && File.Exists(SavePath))
        {
            // Runs as a nested coroutine, so startup resumes only after the whole load, including
            // its frame waits, has finished.
            yield return LoadRoutine();
        }
        else
        {
            ResetForNewGameRun();
        }

        if (GameSession.Instance != null)
        {
            // Cleared after either branch, so the next entry into the scene starts fresh unless a
            // load is requested again.
            GameSession.Instance.loadFromSaveRequested = false;
        }

        initialized = true;
    }

    /// <summary>
    /// Time.timeScale is global and outlives scene loads, so it is reset before the time manager
    /// check, even when there is no time manager.
    /// </summary>
    private static void ResetForNewGameRun()
    {
        Time.timeScale = 1f;

        if (GameTimeManager.Instance == null)
        {
            return;
        }

        GameTimeManager.Instance.ResetToNewGameDefaults();
    }

    private void OnApplicationPause(bool paused)
    {
        // Goes through TryAutoSave, so a pause during startup or during a load writes nothing.
        if (paused && autoSaveOnPause)
        {
            TryAutoSave();
        }
    }

    private void OnApplicationQuit()
    {
        // Set before the optional save so that OnDestroy skips its save whether or not
        // autoSaveOnQuit is on.
        isQuitting = true;

        if (autoSaveOnQuit)
        {
            TryAutoSave();
        }
    }

    private void OnDestroy()
    {
        // Skips the save before startup finishes, during a load, after a quit (which has already
        // saved) and after PrepareForSceneExit.
        if (!initialized || isLoading || isQuitting || suppressDestroySave)
        {
            return;
        }

        // Passes false because during teardown the active scene may no longer be the main scene.
        // The tutorial and sandbox check in SaveNow still applies.
        SaveNow(false);
    }

    /// <summary>
    /// Entry point for manual saves. It checks the mode here, and SaveNow checks it again.
    /// </summary>
    public void SaveGameNow()
    {
        if (!IsNormalGameplayMode())
        {
            return;
        }

        SaveNow(true);
    }

    /// <summary>
    /// Call this before leaving the scene when no save should happen during teardown.
    /// </summary>
    public void PrepareForSceneExit()
    {
        suppressDestroySave = true;
    }

    /// <summary>
    /// Starts LoadRoutine without waiting for it. LoadRoutine checks isLoading, the mode and the
    /// file again itself.
    /// </summary>
    public void LoadGameNow()
    {
        if (!IsNormalGameplayMode())
        {
            return;
        }

        if (!File.Exists(SavePath))
        {
            return;
        }

        StartCoroutine(LoadRoutine());
    }

    /// <summary>
    /// Removes only the JSON file; grid placement data written by TriggerGridSave is not touched
    /// here.
    /// </summary>
    public void DeleteSaveGame()
    {
        if (!IsNormalGameplayMode())
        {
            return;
        }

        if (File.Exists(SavePath))
        {
            File.Delete(SavePath);
        }
    }

    /// <summary>
    /// Shared by the pause and quit hooks. It writes nothing until startup or a load has finished.
    /// </summary>
    private void TryAutoSave()
    {
        if (!initialized || isLoading)
        {
            return;
        }

        if (!IsNormalGameplayMode())
        {
            return;
        }

        SaveNow(true);
    }

    /// <summary>
    /// With false, the scene check is skipped, but the tutorial and sandbox check below still
    /// applies.
    /// </summary>
    private void SaveNow(bool requireNormalGameplayMode)
    {
        if (requireNormalGameplayMode && !IsNormalGameplayMode())
        {
            return;
        }

        // Tutorial and sandbox runs are never written, even when SaveNow is called with false.
        if (GameSession.Instance != null && (GameSession.Instance.isTutorialRun || GameSession.Instance.isSandboxRun))
        {
            return;
        }

        try
        {
            // Grid placements are written before the snapshot. SaveAllGrids catches each grid's
            // failure, so one bad grid does not stop the JSON save.
            SaveAllGrids();

            GameSaveData data = CaptureState();
            // Pretty-printed, so the file can be read by hand.
            string json = JsonUtility.ToJson(data, true);
            // Replaces the whole file with the new snapshot.
            File.WriteAllText(SavePath, json);
        }
        catch (Exception ex)
        {
            // Any exception from the grid step, the capture or the write is only logged. If it
            // happens before WriteAllText, the previous file stays as it was.
            Debug.LogWarning($"[MainGameSaveSystem] Save failed: {ex.Message}");
        }
    }

    private IEnumerator LoadRoutine()
    {
        // Rejects a second load started while one is running, for example LoadGameNow called
        // during the startup load.
        if (isLoading)
        {
            yield break;
        }

        if (!IsNormalGameplayMode())
        {
            yield break;
        }

        isLoading = true;

        if (!File.Exists(SavePath))
        {
            // Clears the flag itself, because this early exit comes before the try whose finally
            // would otherwise clear it.
            isLoading = false;
            yield break;
        }

        try
        {
            string json = File.ReadAllText(SavePath);
            // A null result ends the load before any manager has been changed.
            GameSaveData data = JsonUtility.FromJson<GameSaveData>(json);
            if (data == null)
            {
                isLoading = false;
                yield break;
            }

            // Session, time and player values do not depend on buildings, so they are applied
            // before the grid waits.
            ApplySession(data.session);
            ApplyTime(data.time);
            ApplyPlayer(data.player);

            // Grid roots can take a few frames to restore user-placed objects in some scenes/scales.
            // Wait until grids are actually initialized before loading placements and relinking buildings.
            yield return WaitForGridSystemsToInitialize(4f);

            // Has each grid reload its own placements; the Building objects appear over the
            // following frames.
            LoadAllGrids();
            // Wait until the number of restored buildings stops changing.
            yield return WaitForBuildingsToStabilize(3.0f, 10); 

            // Re-registers every Building found in the scene with BuildingManager, so its list
            // matches the reloaded placements.
            RebuildBuildingManagerCache();

            // Recovery path: some projects occasionally restore placements a bit later than expected.
            // If we have saved building data and currently none are present, force one extra load/cache rebuild.
            if (data.buildings != null && data.buildings.Count > 0 && FindObjectsOfType<Building>(true).Length == 0)
            {
                LoadAllGrids();
                yield return WaitForBuildingsToStabilize(2.0f, 8);
                RebuildBuildingManagerCache();
            }

            // The lookup is built once here. ResolveBuildingBySavedKey may add alias entries to it
            // during the steps below.
            Dictionary<string, Building> buildingByKey = BuildBuildingLookup();
            // ApplyBuildings also clears every building's fish, personnel, feed, item and shift
            // links, so every linking step has to come after it.
            ApplyBuildings(data.buildings, buildingByKey);
            // Feed is restored first because ApplyBuildingPersonnelAndFeedLinks looks feed up by
            // name in the new list.
            ApplyFeedInventory(data.feedInventory);

            // Returns the map from saved id to new PersonnelData, which the building links, slot
            // links and bills all use.
            Dictionary<int, PersonnelData> personnelById = ApplyPersonnelInventory(data.personnel);
            ApplyBuildingPersonnelAndFeedLinks(data.buildings, buildingByKey, personnelById);
            ApplyPersonnelSlotLinks(data.personnel, personnelById, buildingByKey);
            // Items are only placed in storage here; they are attached to buildings later, in
            // ApplyItemAssignments.
            ApplyItemInventory(data.items);

            // Destroys the current fish objects and instantiates new ones from prefabs, returning
            // them keyed by saved id.
            Dictionary<int, FishPackSimulator> fishById = RestoreFish(data.fish, buildingByKey);
            ApplyFishLocations(data.fish, fishById, buildingByKey);
            ApplyItemAssignments(data.items, buildingByKey);

            // Runs after personnel so that each bill's linked person resolves to the new
            // PersonnelData.
            ApplyBilling(data.billing, personnelById);
            ApplyChallenges(data.challenges);
            // Runs after fish so that each market entry's fishRef points at a newly created fish.
            ApplyMarket(data.market, fishById);
            ApplyDelayedPayments(data.delayedPayments);

            PlayerManager.Instance?.UpdateUI();
            GameTimeManager.Instance?.UpdateTemperatureUI();
            // UpdateDateUI is called by name through reflection; nothing happens if the time
            // manager lacks it.
            InvokePrivate(GameTimeManager.Instance, "UpdateDateUI");

            GameUIManager.Instance?.RefreshBillsAlert();
            GuideManager.Instance?.CheckProgress();
        }
        finally
        {
            // Marks the system initialized after a manual load too, so autosave and OnDestroy
            // saving are enabled, also when a step of the load throws.
            initialized = true;
            // isLoading blocks TryAutoSave and OnDestroy saves while the load is under way.
            isLoading = false;
        }
    }

    /// <summary>
    /// Returns once the Building count has stayed the same for stableFrames consecutive frames; any
    /// change resets the run. With the defaults of 3 s and 10 frames, ten unchanged frames end the
    /// wait early. If the timeout passes first, it returns without an error and the load carries
    /// on.
    /// </summary>
    private IEnumerator WaitForBuildingsToStabilize(float timeoutSeconds = 3.0f, int stableFrames = 10)
    {
        // Real time is used, so the wait also ends when timeScale is 0. The timeout never drops
        // below 0.1 s.
        float endTime = Time.realtimeSinceStartup + Mathf.Max(0.1f, timeoutSeconds);
        int lastCount = FindObjectsOfType<Building>(true).Length;
        int stable = 0;

        while (Time.realtimeSinceStartup < endTime)
        {
            yield return null;
            int currentCount = FindObjectsOfType<Building>(true).Length;
            if (currentCount == lastCount)
            {
                stable++;
                // Treats a frame count below 1 as 1.
                if (stable >= Mathf.Max(1, stableFrames))
                {
                    yield break;
                }
            }
            else
            {
                stable = 0;
                lastCount = currentCount;
            }
        }
    }

    /// <summary>
    /// Checks before the first yield, so grids that are already ready cost no frame. On timeout it
    /// returns and the load proceeds anyway.
    /// </summary>
    private IEnumerator WaitForGridSystemsToInitialize(float timeoutSeconds = 4.0f)
    {
        float endTime = Time.realtimeSinceStartup + Mathf.Max(0.1f, timeoutSeconds);
        while (Time.realtimeSinceStartup < endTime)
        {
            if (AreGridSystemsReady())
            {
                yield break;
            }

            yield return null;
        }
    }

    private bool AreGridSystemsReady()
    {
        MultiGridManager manager = MultiGridManager.Instance;
        if (manager == null || manager.easyGridBuilderProList == null || manager.easyGridBuilderProList.Count == 0)
        {
            // With no manager or no grids there is nothing to wait for, so this reports ready
            // instead of stalling the load for the full timeout.
            return true;
        }

        foreach (var grid in manager.easyGridBuilderProList)
        {
            // Grids with save/load disabled or with no editor mode are never loaded from data, so
            // they do not hold up the wait.
            if (grid == null || !grid.enableSaveAndLoad || grid.gridEditorMode == GridEditorMode.None)
            {
                continue;
            }

            if (!IsGridRuntimeDataReady(grid, out _))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The fish and market sections each build their own fish id map from the same list, so their
    /// ids agree as long as the list does not change between the two calls.
    /// </summary>
    private GameSaveData CaptureState()
    {
        return new GameSaveData
        {
            session = CaptureSession(),
            time = CaptureTime(),
            player = CapturePlayer(),
            feedInventory = CaptureFeedInventory(),
            items = CaptureItems(),
            personnel = CapturePersonnel(),
            buildings = CaptureBuildings(),
            fish = CaptureFish(),
            billing = CaptureBilling(),
            challenges = CaptureChallenges(),
            market = CaptureMarket(),
            delayedPayments = CaptureDelayedPayments()
        };
    }

    private SessionSaveData CaptureSession()
    {
        if (GameSession.Instance == null)
        {
            // Without GameSession the ids are null and the tutorial flag is false.
            return new SessionSaveData();
        }

        return new SessionSaveData
        {
            selectedLocationId = GameSession.Instance.selectedLocationId,
            selectedFishId = GameSession.Instance.selectedFishId,
            isTutorialRun = GameSession.Instance.isTutorialRun
        };
    }

    private void ApplySession(SessionSaveData session)
    {
        if (GameSession.Instance == null || session == null)
        {
            return;
        }

        GameSession.Instance.selectedLocationId = session.selectedLocationId;
        GameSession.Instance.selectedFishId = session.selectedFishId;
        GameSession.Instance.isTutorialRun = session.isTutorialRun;
    }

    private TimeSaveData CaptureTime()
    {
        if (GameTimeManager.Instance == null)
        {
            return new TimeSaveData();
        }

        GameTimeManager t = GameTimeManager.Instance;
        // Private fields are read through GetField. It falls back to the public property value, or
        // to 0 for currentTime, when a field is missing or has another type.
        return new TimeSaveData
        {
            day = t.Day,
            month = t.Month,
            year = t.Year,
            hour = t.Hour,
            absoluteDay = GetField(t, "absoluteDay", t.AbsoluteDay),
            currentTemperature = GetField(t, "currentTemperature", t.CurrentTemperature),
            currentTimeAccumulator = GetField(t, "currentTime", 0f),
            isPaused = t.isPaused
        };
    }

    private void ApplyTime(TimeSaveData time)
    {
        if (GameTimeManager.Instance == null || time == null)
        {
            return;
        }

        GameTimeManager t = GameTimeManager.Instance;
        // Out-of-range values are pulled into range: month 0 becomes 1, month 13 becomes 12, and
        // hour 24 becomes 23. Day and year only get a floor of 1.
        t.Day = Mathf.Max(1, time.day);
        t.Month = Mathf.Clamp(time.month, 1, 12);
        t.Year = Mathf.Max(1, time.year);
        t.Hour = Mathf.Clamp(time.hour, 0, 23);
        t.isPaused = time.isPaused;

        SetField(t, "absoluteDay", Mathf.Max(0, time.absoluteDay));
        SetField(t, "currentTemperature", time.currentTemperature);
        // The displayed temperature is set to the restored value so the display starts there
        // rather than moving from an old reading.
        SetField(t, "displayedTemperature", time.currentTemperature);
        SetField(t, "currentTime", Mathf.Max(0f, time.currentTimeAccumulator));
    }

    private PlayerSaveData CapturePlayer()
    {
        if (PlayerManager.Instance == null)
        {
            return new PlayerSaveData();
        }

        PlayerManager p = PlayerManager.Instance;
        // The packaged counts need int fields and the emissions total a float field; a different
        // field type falls back to 0.
        return new PlayerSaveData
        {
            currentMoney = p.currentMoney,
            totalEnergyConsumed = p.totalEnergyConsumed,
            totalGhgEmissions = GetField(p, "totalGHGEmissions", 0f),
            totalPackagedFish = GetField(p, "totalPackagedFish", 0),
            totalPrePackagedFish = GetField(p, "totalPrePackagedFish", 0)
        };
    }

    private void ApplyPlayer(PlayerSaveData player)
    {
        if (PlayerManager.Instance == null || player == null)
        {
            return;
        }

        PlayerManager p = PlayerManager.Instance;
        // SetMoney is used here, while the other totals are written directly or by reflection.
        p.SetMoney(player.currentMoney);
        p.totalEnergyConsumed = player.totalEnergyConsumed;
        SetField(p, "totalGHGEmissions", player.totalGhgEmissions);
        SetField(p, "totalPackagedFish", player.totalPackagedFish);
        SetField(p, "totalPrePackagedFish", player.totalPrePackagedFish);
    }

    private bool IsNormalGameplayMode()
    {
        Scene scene = SceneManager.GetActiveScene();
        if (scene.name != MainSceneName)
        {
            return false;
        }

        // A missing GameSession counts as a normal run, as long as the scene name matches.
        if (GameSession.Instance != null && GameSession.Instance.isTutorialRun)
        {
            return false;
        }

        if (GameSession.Instance != null && GameSession.Instance.isSandboxRun)
        {
            return false;
        }

        return true;
    }

    private List<FeedSaveData> CaptureFeedInventory()
    {
        List<FeedSaveData> list = new List<FeedSaveData>();
        if (FeedManager.Instance == null || FeedManager.Instance.allFeed == null)
        {
            return list;
        }

        foreach (FeedData feed in FeedManager.Instance.allFeed)
        {
            if (feed == null)
            {
                continue;
            }

            list.Add(new FeedSaveData
            {
                feedName = feed.feedName,
                description = feed.description,
                hasGrowthModifierPercent = true,
                growthModifierPercent = feed.growthModifierPercent,
                growthMultiplier = 1f + (feed.growthModifierPercent * 0.01f),
                ghgImpactPerKg = feed.ghgImpactPerKg,
                totalQuantity = feed.totalQuantity,
                currentQuantity = feed.currentQuantity
            });
        }

        return list;
    }

    private void ApplyFeedInventory(List<FeedSaveData> savedFeed)
    {
        if (FeedManager.Instance == null)
        {
            return;
        }

        // Clears the list in place, so anything holding FeedManager.allFeed sees the restored
        // entries, and the old FeedData objects are dropped.
        FeedManager.Instance.allFeed.Clear();
        if (savedFeed == null)
        {
            return;
        }

        foreach (FeedSaveData saved in savedFeed)
        {
            if (saved == null)
            {
                continue;
            }

            FeedManager.Instance.allFeed.Add(new FeedData
            {
                feedName = saved.feedName,
                description = saved.description,
                growthModifierPercent = ResolveSavedGrowthModifierPercent(saved),
                ghgImpactPerKg = saved.ghgImpactPerKg > 0f ? saved.ghgImpactPerKg : 0.04f,
                totalQuantity = Mathf.Max(0, saved.totalQuantity),
                currentQuantity = Mathf.Max(0, saved.currentQuantity)
            });
        }
    }

    /// <summary>
    /// A stored flag returns the saved percent unchanged. Otherwise a multiplier of 1.25 gives
    /// (1.25 - 1) × 100 = 25. A zero or negative multiplier gives 0.
    /// </summary>
    private static float ResolveSavedGrowthModifierPercent(FeedSaveData saved)
    {
        if (saved == null)
        {
            return 0f;
        }

        if (saved.hasGrowthModifierPercent)
        {
            return saved.growthModifierPercent;
        }

        if (saved.growthMultiplier > 0f)
        {
            return (saved.growthMultiplier - 1f) * 100f;
        }

        return 0f;
    }

    private List<ItemSaveData> CaptureItems()
    {
        List<ItemSaveData> list = new List<ItemSaveData>();
        if (ItemManager.Instance == null || ItemManager.Instance.allItems == null)
        {
            return list;
        }

        foreach (ItemData item in ItemManager.Instance.allItems)
        {
            if (item == null)
            {
                continue;
            }

            // Every field is copied, including the icon-free data; the icon is not stored, and
            // ApplyItemInventory finds it again on load.
            list.Add(new ItemSaveData
            {
                itemName = item.itemName,
                description = item.description,
                kind = (int)item.kind,
                state = (int)item.state,
                assignedBuildingKey = item.assignedBuilding != null ? BuildBuildingKey(item.assignedBuilding) : string.Empty,
                netHealthPercent = item.netHealthPercent,
                netDestroyed = item.netDestroyed
            });
        }

        return list;
    }

    private void ApplyItemInventory(List<ItemSaveData> savedItems)
    {
        if (ItemManager.Instance == null)
        {
            return;
        }

        // Build icon lookups from the prefab ItemData definitions so inventory entries always show a proper icon.
        Dictionary<string, Sprite> iconByItemName = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
        Dictionary<ItemKind, Sprite> iconByKind = new Dictionary<ItemKind, Sprite>();
        if (ItemManager.Instance.allItems != null)
        {
            foreach (ItemData def in ItemManager.Instance.allItems)
            {
                if (def == null || def.icon == null)
                {
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(def.itemName) && !iconByItemName.ContainsKey(def.itemName))
                {
                    iconByItemName.Add(def.itemName, def.icon);
                }

                if (!iconByKind.ContainsKey(def.kind))
                {
                    iconByKind.Add(def.kind, def.icon);
                }
            }
        }

        // Resources.FindObjectsOfTypeAll also returns loaded assets that are not in the scene, so
        // prefab definitions count even without a scene instance. Names already taken by the
        // runtime list are not replaced.
        ItemPrefabData[] prefabDefinitions = Resources.FindObjectsOfTypeAll<ItemPrefabData>();
        foreach (ItemPrefabData prefabDef in prefabDefinitions)
        {
            if (prefabDef == null || prefabDef.icon == null)
            {
                continue;
            }

            if (!string.IsNullOrWhiteSpace(prefabDef.itemName) && !iconByItemName.ContainsKey(prefabDef.itemName))
            {
                iconByItemName.Add(prefabDef.itemName, prefabDef.icon);
            }

            if (!iconByKind.ContainsKey(prefabDef.kind))
            {
                iconByKind.Add(prefabDef.kind, prefabDef.icon);
            }
        }

        ItemManager.Instance.allItems.Clear();
        if (savedItems == null)
        {
            return;
        }

        foreach (ItemSaveData saved in savedItems)
        {
            if (saved == null)
            {
                continue;
            }

            Sprite restoredIcon = null;
            // Looks the icon up by item name first, ignoring case, then by kind. When neither
            // matches, the item has no icon.
            if (!string.IsNullOrWhiteSpace(saved.itemName) && iconByItemName.TryGetValue(saved.itemName, out Sprite exactIcon))
            {
                restoredIcon = exactIcon;
            }
            else if (iconByKind.TryGetValue((ItemKind)saved.kind, out Sprite kindIcon))
            {
                restoredIcon = kindIcon;
            }

            ItemManager.Instance.allItems.Add(new ItemData
            {
                itemName = saved.itemName,
                description = saved.description,
                icon = restoredIcon,
                kind = (ItemKind)saved.kind,
                state = ItemState.InStorage,
                assignedBuilding = null,
                netHealthPercent = Mathf.Clamp(saved.netHealthPercent, 0f, 100f),
                netDestroyed = saved.netDestroyed
            });
        }
    }

    private void ApplyItemAssignments(List<ItemSaveData> savedItems, Dictionary<string, Building> buildingByKey)
    {
        if (ItemManager.Instance == null || savedItems == null || buildingByKey == null)
        {
            return;
        }

        // Clear all assigned item lists first. The ItemManager instance persists across scene loads,
        // so items from a previous session could still be in these lists after a reload.
        foreach (Building building in buildingByKey.Values)
        {
            building?.assignedItems?.Clear();
        }

        // Saved entries and runtime items are paired by position. This relies on
        // ApplyItemInventory having added one runtime item per saved entry, in the same order.
        int count = Mathf.Min(savedItems.Count, ItemManager.Instance.allItems.Count);
        for (int i = 0; i < count; i++)
        {
            ItemSaveData saved = savedItems[i];
            ItemData itemData = ItemManager.Instance.allItems[i];
            if (saved == null || itemData == null)
            {
                continue;
            }

            // Health and destroyed state are written again here, before any reassignment.
            itemData.netHealthPercent = Mathf.Clamp(saved.netHealthPercent, 0f, 100f);
            itemData.netDestroyed = saved.netDestroyed;

            // Only items saved as Assigned are reattached. Every other saved state becomes
            // InStorage.
            if (saved.state != (int)ItemState.Assigned)
            {
                itemData.state = ItemState.InStorage;
                itemData.assignedBuilding = null;
                continue;
            }

            Building building = ResolveBuildingBySavedKey(saved.assignedBuildingKey, buildingByKey);
            if (building != null)
            {
                // Hands the link over to ItemManager. When the saved building cannot be found, the
                // item falls back to storage instead.
                ItemManager.Instance.AssignItemToBuilding(itemData, building);
            }
            else
            {
                itemData.state = ItemState.InStorage;
                itemData.assignedBuilding = null;
            }
        }
    }

    private List<PersonnelSaveData> CapturePersonnel()
    {
        List<PersonnelSaveData> list = new List<PersonnelSaveData>();
        if (PersonnelManager.Instance == null || PersonnelManager.Instance.allPersonnel == null)
        {
            return list;
        }

        for (int i = 0; i < PersonnelManager.Instance.allPersonnel.Count; i++)
        {
            PersonnelData person = PersonnelManager.Instance.allPersonnel[i];
            if (person == null)
            {
                continue;
            }

            PersonnelSaveData saveData = new PersonnelSaveData
            {
                id = i,
                name = person.name,
                role = (int)person.role,
                salary = person.salary,
                mood = person.mood,
                energy = person.energy,
                experience = person.experience,
                state = (int)person.state,
                status = (int)person.status,
                shiftStartHour = person.shiftStartHour,
                shiftDuration = (int)person.shiftDuration,
                maxCageSlots = person.maxCageSlots
            };

            // Snapshot the cage slots. Indexed positions are preserved verbatim
            // (empty slots as empty strings) so the slot layout round-trips exactly.
            person.EnsureSlots();
            // Free slots are written as empty strings, so the saved list has one entry per slot,
            // in slot order.
            foreach (Building slotBuilding in person.cageSlotBuildings)
            {
                saveData.diverSlotBuildingKeys.Add(slotBuilding != null ? BuildBuildingKey(slotBuilding) : string.Empty);
            }

            list.Add(saveData);
        }

        return list;
    }

    private Dictionary<int, PersonnelData> ApplyPersonnelInventory(List<PersonnelSaveData> savedPersonnel)
    {
        Dictionary<int, PersonnelData> personnelById = new Dictionary<int, PersonnelData>();
        if (PersonnelManager.Instance == null)
        {
            return personnelById;
        }

        // Recover sprite references from existing personnel or prefab definitions before clearing runtime personnel.
        Dictionary<PersonnelType, Sprite> portraitByRole = new Dictionary<PersonnelType, Sprite>();
        foreach (PersonnelData person in PersonnelManager.Instance.allPersonnel)
        {
            if (person == null || person.portrait == null)
            {
                continue;
            }

            if (!portraitByRole.ContainsKey(person.role))
            {
                portraitByRole.Add(person.role, person.portrait);
            }
        }

        PersonnelPrefabData[] prefabDefinitions = Resources.FindObjectsOfTypeAll<PersonnelPrefabData>();
        foreach (PersonnelPrefabData prefabDef in prefabDefinitions)
        {
            if (prefabDef == null || prefabDef.portrait == null)
            {
                continue;
            }

            if (!portraitByRole.ContainsKey(prefabDef.type))
            {
                portraitByRole.Add(prefabDef.type, prefabDef.portrait);
            }
        }

        // Clears in place, so anything holding the list sees only the restored people.
        PersonnelManager.Instance.allPersonnel.Clear();

        if (savedPersonnel == null)
        {
            return personnelById;
        }

        foreach (PersonnelSaveData saved in savedPersonnel)
        {
            if (saved == null)
            {
                continue;
            }

            PersonnelData created = new PersonnelData
            {
                name = saved.name,
                role = (PersonnelType)saved.role,
                salary = saved.salary,
                mood = Mathf.Clamp(saved.mood, 0f, 100f),
                energy = Mathf.Clamp(saved.energy, 0f, 100f),
                experience = Mathf.Clamp(saved.experience, 0f, 100f),
                state = (PersonnelState)saved.state,
                status = (WorkerStatus)saved.status,
                shiftStartHour = saved.shiftStartHour,
                shiftDuration = (WorkShiftDuration)saved.shiftDuration,
                maxCageSlots = Mathf.Max(1, saved.maxCageSlots)
            };

            if (portraitByRole.TryGetValue(created.role, out Sprite restoredPortrait))
            {
                created.portrait = restoredPortrait;
            }

            // Assignments start empty because the link steps fill them from the building and slot
            // data.
            created.assignedBuildings.Clear();
            // Start with empty assignments and slots; they are filled from the saved entries
            // by ApplyBuildingPersonnelAndFeedLinks and ApplyPersonnelSlotLinks.
            created.EnsureSlots();
            for (int s = 0; s < created.cageSlotBuildings.Count; s++)
            {
                created.cageSlotBuildings[s] = null;
            }
            PersonnelManager.Instance.allPersonnel.Add(created);
            // Keyed by the saved id, not the new index, so gaps in the saved ids still resolve
            // correctly. If two entries share an id, the later one wins.
            personnelById[saved.id] = created;
        }

        return personnelById;
    }

    private List<BuildingSaveData> CaptureBuildings()
    {
        List<BuildingSaveData> list = new List<BuildingSaveData>();
        // Includes inactive buildings, so a building that is switched off still keeps its data.
        Building[] buildings = FindObjectsOfType<Building>(true);
        foreach (Building building in buildings)
        {
            if (building == null)
            {
                continue;
            }

            BuildingSaveData data = new BuildingSaveData
            {
                key = BuildBuildingKey(building),
                hasBuildingType = true,
                buildingType = (int)building.buildingType,
                buildingName = building.buildingName,
                level = building.level,
                maxFridgeCapacityKg = building.maxFridgeCapacityKg,
                fishPerDayCapacity = building.fishPerDayCapacity,
                buildIndex = building.buildIndex,
                lastRecordedTemperature = building.lastRecordedTemperature,
                assignedPersonnelId = GetPersonnelId(building.assignedPersonnel)
            };

            if (building.feedAssignment != null && building.feedAssignment.feedReference != null)
            {
                data.feed = new FeedAssignmentSaveData
                {
                    feedName = building.feedAssignment.feedReference.feedName,
                    dailyFeedAmount = building.feedAssignment.dailyFeedAmount
                };
            }

            if (building.personnelShifts != null)
            {
                foreach (Building.PersonnelShiftSlot slot in building.personnelShifts)
                {
                    // Empty shift slots are dropped, so only filled slots come back on reload.
                    if (slot == null || slot.worker == null)
                    {
                        continue;
                    }

                    data.shiftSlots.Add(new ShiftSlotSaveData
                    {
                        workerId = GetPersonnelId(slot.worker),
                        startHour = slot.startHour,
                        endHour = slot.endHour
                    });
                }
            }

            if (building.rasSubCages != null)
            {
                for (int i = 0; i < building.rasSubCages.Count; i++)
                {
                    RASSubCage sub = building.rasSubCages[i];
                    if (sub == null)
                    {
                        continue;
                    }

                    RasSubCageSaveData subData = new RasSubCageSaveData
                    {
                        index = i,
                        assignedPersonnelId = GetPersonnelId(sub.assignedPersonnel)
                    };

                    if (sub.feedAssignment != null && sub.feedAssignment.feedReference != null)
                    {
                        subData.feed = new FeedAssignmentSaveData
                        {
                            feedName = sub.feedAssignment.feedReference.feedName,
                            dailyFeedAmount = sub.feedAssignment.dailyFeedAmount
                        };
                    }

                    data.rasSubCages.Add(subData);
                }
            }

            list.Add(data);
        }

        return list;
    }

    private void ApplyBuildings(List<BuildingSaveData> buildings, Dictionary<string, Building> buildingByKey)
    {
        if (buildings == null || buildingByKey == null)
        {
            return;
        }

        // Every runtime link on every building in the lookup is cleared first, so links from the
        // previous state cannot survive. The later Apply steps rebuild them from the saved data.
        foreach (Building building in buildingByKey.Values)
        {
            if (building == null)
            {
                continue;
            }

            building.assignedFish = null;
            building.assignedPersonnel = null;
            building.feedAssignment = null;
            building.storedFish?.Clear();
            building.assignedItems?.Clear();
            building.personnelShifts?.Clear();

            if (building.rasSubCages != null)
            {
                foreach (RASSubCage sub in building.rasSubCages)
                {
                    if (sub == null)
                    {
                        continue;
                    }

                    sub.assignedFish = null;
                    sub.assignedPersonnel = null;
                    sub.feedAssignment = null;
                }
            }
        }

        foreach (BuildingSaveData data in buildings)
        {
            if (data == null || string.IsNullOrWhiteSpace(data.key))
            {
                continue;
            }

            Building building = ResolveBuildingBySavedKey(data.key, buildingByKey);
            if (building == null)
            {
                continue;
            }

            // A case-insensitive substring test, so names such as RAS Tank or smallras both count.
            bool hasRasName = !string.IsNullOrWhiteSpace(data.buildingName) &&
                              data.buildingName.IndexOf("RAS", StringComparison.OrdinalIgnoreCase) >= 0;
            bool hasRasSubData = data.rasSubCages != null && data.rasSubCages.Count > 0;
            bool shouldRepairToRas = hasRasSubData || hasRasName;

            // Prefer explicit type and repair only obvious RAS misclassification caused by recovered indices.
            if (data.hasBuildingType && Enum.IsDefined(typeof(BuildingCategory), data.buildingType))
            {
                building.buildingType = (BuildingCategory)data.buildingType;
            }

            // Saved sub-cage data or a RAS name overrides even an explicitly saved type.
            if (shouldRepairToRas && building.buildingType != BuildingCategory.RAS)
            {
                building.buildingType = BuildingCategory.RAS;
            }

            // If a save says RAS but recovered runtime lost subcages, recreate default subtanks.
            EnsureBuildingTypeConsistencyAfterRecovery(building);

            building.buildingName = data.buildingName;
            // Level and packaging capacity get a floor of 1, and fridge capacity a floor of 0.
            building.level = Mathf.Max(1, data.level);
            building.maxFridgeCapacityKg = Mathf.Max(0f, data.maxFridgeCapacityKg);
            building.fishPerDayCapacity = Mathf.Max(1, data.fishPerDayCapacity);
            building.buildIndex = data.buildIndex;
            building.lastRecordedTemperature = data.lastRecordedTemperature;

            // These run after the saved level is written, followed by the visual update.
            building.SyncFridgeCapacityWithLevel();
            building.SyncPackagingCapacityWithLevel();
            building.UpdateLevelVisuals();
        }
    }

    private void ApplyBuildingPersonnelAndFeedLinks(List<BuildingSaveData> savedBuildings,
                                                    Dictionary<string, Building> buildingByKey,
                                                    Dictionary<int, PersonnelData> personnelById)
    {
        if (savedBuildings == null || buildingByKey == null)
        {
            return;
        }

        // Built from the feed list restored earlier in the load. Names are compared ignoring case,
        // and the first feed with a given name wins.
        Dictionary<string, FeedData> feedByName = new Dictionary<string, FeedData>(StringComparer.OrdinalIgnoreCase);
        if (FeedManager.Instance != null && FeedManager.Instance.allFeed != null)
        {
            foreach (FeedData feed in FeedManager.Instance.allFeed)
            {
                if (feed == null || string.IsNullOrWhiteSpace(feed.feedName) || feedByName.ContainsKey(feed.feedName))
                {
                    continue;
                }

                feedByName.Add(feed.feedName, feed);
            }
        }

        foreach (BuildingSaveData savedBuilding in savedBuildings)
        {
            if (savedBuilding == null || string.IsNullOrWhiteSpace(savedBuilding.key))
            {
                continue;
            }

            Building building = ResolveBuildingBySavedKey(savedBuilding.key, buildingByKey);
            if (building == null)
            {
                continue;
            }

            // Building-level personnel are also added to the person's assignedBuildings, which
            // ApplyPersonnelSlotLinks later uses to mark them as working.
            if (savedBuilding.assignedPersonnelId >= 0 && personnelById.TryGetValue(savedBuilding.assignedPersonnelId, out PersonnelData person))
            {
                building.assignedPersonnel = person;
                if (!person.assignedBuildings.Contains(building))
                {
                    person.assignedBuildings.Add(building);
                }
            }

            if (savedBuilding.feed != null && !string.IsNullOrWhiteSpace(savedBuilding.feed.feedName) && feedByName.TryGetValue(savedBuilding.feed.feedName, out FeedData feedRef))
            {
                building.feedAssignment = new FeedAssignment
                {
                    feedReference = feedRef,
                    dailyFeedAmount = Mathf.Max(0, savedBuilding.feed.dailyFeedAmount)
                };
            }

            if (savedBuilding.shiftSlots != null)
            {
                foreach (ShiftSlotSaveData slotData in savedBuilding.shiftSlots)
                {
                    if (slotData == null)
                    {
                        continue;
                    }

                    // A workerId of -1 or an unknown id finds no one, so that slot is not
                    // restored.
                    if (personnelById.TryGetValue(slotData.workerId, out PersonnelData worker) && worker != null)
                    {
                        building.personnelShifts.Add(new Building.PersonnelShiftSlot
                        {
                            worker = worker,
                            startHour = slotData.startHour,
                            endHour = slotData.endHour
                        });

                        if (!worker.assignedBuildings.Contains(building))
                        {
                            worker.assignedBuildings.Add(building);
                        }
                    }
                }
            }

            if (savedBuilding.rasSubCages != null && building.rasSubCages != null)
            {
                foreach (RasSubCageSaveData savedSub in savedBuilding.rasSubCages)
                {
                    // Indices are checked against the sub-cage list as it is now. If
                    // EnsureBuildingTypeConsistencyAfterRecovery created the default set, an index
                    // past its end is skipped.
                    if (savedSub == null || savedSub.index < 0 || savedSub.index >= building.rasSubCages.Count)
                    {
                        continue;
                    }

                    RASSubCage sub = building.rasSubCages[savedSub.index];
                    if (sub == null)
                    {
                        continue;
                    }

                    if (savedSub.assignedPersonnelId >= 0 && personnelById.TryGetValue(savedSub.assignedPersonnelId, out PersonnelData subPerson) && subPerson != null)
                    {
                        sub.assignedPersonnel = subPerson;
                        if (!subPerson.assignedBuildings.Contains(building))
                        {
                            subPerson.assignedBuildings.Add(building);
                        }
                    }

                    if (savedSub.feed != null && !string.IsNullOrWhiteSpace(savedSub.feed.feedName) && feedByName.TryGetValue(savedSub.feed.feedName, out FeedData subFeed))
                    {
                        sub.feedAssignment = new FeedAssignment
                        {
                            feedReference = subFeed,
                            dailyFeedAmount = Mathf.Max(0, savedSub.feed.dailyFeedAmount)
                        };
                    }
                }
            }
        }
    }

    // Resolve a personnel definition back to its index in PersonnelManager.allPersonnel.
    // Returns -1 if the worker is null or not registered there.
    private int GetPersonnelId(PersonnelData person)
    {
        if (person == null || PersonnelManager.Instance == null || PersonnelManager.Instance.allPersonnel == null)
        {
            return -1;
        }

        // IndexOf gives the first position of the person, which is the same index CapturePersonnel
        // writes as the id during the same save.
        return PersonnelManager.Instance.allPersonnel.IndexOf(person);
    }

    // Restores a personnel member's cage slots: re-reads each saved slot's building key and
    // places the worker back at the exact same cage slot index. Personnel with assigned
    // buildings are put back in a working state.
    private void ApplyPersonnelSlotLinks(List<PersonnelSaveData> savedPersonnel,
                                         Dictionary<int, PersonnelData> personnelById,
                                         Dictionary<string, Building> buildingByKey)
    {
        if (savedPersonnel == null || personnelById == null || buildingByKey == null)
        {
            return;
        }

        foreach (PersonnelSaveData saved in savedPersonnel)
        {
            if (saved == null || !personnelById.TryGetValue(saved.id, out PersonnelData person) || person == null)
            {
                continue;
            }

            // Every slot is emptied first, so slots without a usable key stay empty.
            person.EnsureSlots();
            for (int s = 0; s < person.cageSlotBuildings.Count; s++)
            {
                person.cageSlotBuildings[s] = null;
            }
            if (saved.diverSlotBuildingKeys != null)
            {
                // Stops at the shorter of the saved keys and the current slots. For example, three
                // saved keys with two slots restore only the first two.
                for (int s = 0; s < saved.diverSlotBuildingKeys.Count && s < person.cageSlotBuildings.Count; s++)
                {
                    string savedBuildingKey = saved.diverSlotBuildingKeys[s];
                    if (string.IsNullOrWhiteSpace(savedBuildingKey))
                    {
                        continue;
                    }

                    Building cage = ResolveBuildingBySavedKey(savedBuildingKey, buildingByKey);
                    if (cage != null)
                    {
                        person.cageSlotBuildings[s] = cage;
                        if (!person.assignedBuildings.Contains(cage))
                        {
                            person.assignedBuildings.Add(cage);
                        }
                    }
                }
                // Only reached when the save had a key list; the pass below covers people linked
                // through buildings, shifts or sub-cages alone.
                if (person.assignedBuildings.Count > 0)
                {
                    person.state = PersonnelState.Assigned;
                    person.status = WorkerStatus.Working;
                }
            }
        }

        // Any personnel with at least one assigned building is marked assigned/working.
        if (PersonnelManager.Instance != null && PersonnelManager.Instance.allPersonnel != null)
        {
            // People with no assigned building keep the state and status that were saved with
            // them.
            foreach (PersonnelData person in PersonnelManager.Instance.allPersonnel)
            {
                if (person == null)
                {
                    continue;
                }

                if (person.assignedBuildings != null && person.assignedBuildings.Count > 0)
                {
                    person.state = PersonnelState.Assigned;
                    person.status = WorkerStatus.Working;
                }
            }
        }
    }

    private List<FishSaveData> CaptureFish()
    {
        List<FishSaveData> list = new List<FishSaveData>();
        if (FishPackManager.Instance == null || FishPackManager.Instance.allFishPacks == null)
        {
            return list;
        }

        // Built once per capture, so every fish in this list gets the id the market section will
        // also give it.
        Dictionary<FishPackSimulator, int> fishIds = BuildFishIdMapSnapshot();
        foreach (FishPackSimulator fish in FishPackManager.Instance.allFishPacks)
        {
            if (fish == null)
            {
                continue;
            }

            ResolveFishLocation(fish, out int locationType, out string buildingKey, out int rasSubIndex);
            var diseaseTracker = fish.GetComponent<DiseaseTracker>();
            list.Add(new FishSaveData
            {
                id = fishIds[fish],
                fishName = fish.fishName,
                instanceName = fish.gameObject.name,
                prefabNameHint = fish.gameObject.name.Replace("(Clone)", "").Trim(),
                fishState = (int)fish.fishState,
                inRas = fish.inRAS,
                selectedProduct = (int)fish.selectedProduct,
                packagingHoursPerFish = fish.packagingHoursPerFish,
                requiredPackagingDays = fish.requiredPackagingDays,
                packagingDaysProgress = fish.packagingDaysProgress,
                dailyGrowthRate = fish.dailyGrowthRate,
                daysInStorage = fish.daysInStorage,
                aliveFish = GetField(fish, "aliveFish", fish.GetAliveFishCount()),
                averageWeight = GetField(fish, "averageWeight", fish.GetAverageWeight()),
                averageHunger = GetField(fish, "averageHunger", fish.GetAverageHunger()),
                averageStress = GetField(fish, "averageStress", fish.GetAverageStress()),
                averageHealth = GetField(fish, "averageHealth", fish.GetAverageHealth()),
                daysInCage = GetField(fish, "daysInCage", 0),
                daysSinceFridgeEntry = GetField(fish, "daysSinceFridgeEntry", 0),
                isSpoiled = GetField(fish, "isSpoiled", false),
                diseaseType = diseaseTracker != null ? (int)diseaseTracker.activeDisease : (int)DiseaseType.None,
                diseaseSeverity = diseaseTracker != null ? (int)diseaseTracker.severity : (int)DiseaseSeverity.Mild,
                diseaseDays = diseaseTracker != null ? Mathf.Max(0, diseaseTracker.diseaseDays) : 0,
                isVaccinated = diseaseTracker != null && diseaseTracker.isVaccinated,
                vaccinationDaysRemaining = diseaseTracker != null ? Mathf.Max(0, diseaseTracker.vaccinationDaysRemaining) : 0,
                alertPhase = diseaseTracker != null && diseaseTracker.alertPhase,
                diagnosable = diseaseTracker != null && diseaseTracker.diagnosable,
                diagnosisReported = diseaseTracker != null && diseaseTracker.diagnosisReported,
                locationType = locationType,
                locationBuildingKey = buildingKey,
                locationRasSubIndex = rasSubIndex
            });
        }

        return list;
    }

    /// <summary>
    /// Numbers fish in list order, skipping nulls and repeats. For example, a list of A, null, B, A
    /// maps A to 0 and B to 1.
    /// </summary>
    private Dictionary<FishPackSimulator, int> BuildFishIdMapSnapshot()
    {
        Dictionary<FishPackSimulator, int> map = new Dictionary<FishPackSimulator, int>();
        if (FishPackManager.Instance == null || FishPackManager.Instance.allFishPacks == null)
        {
            return map;
        }

        int counter = 0;
        foreach (FishPackSimulator fish in FishPackManager.Instance.allFishPacks)
        {
            if (fish != null && !map.ContainsKey(fish))
            {
                map[fish] = counter++;
            }
        }

        return map;
    }

    private Dictionary<int, FishPackSimulator> RestoreFish(List<FishSaveData> savedFish, Dictionary<string, Building> buildingByKey)
    {
        Dictionary<int, FishPackSimulator> byId = new Dictionary<int, FishPackSimulator>();
        if (FishPackManager.Instance == null)
        {
            return byId;
        }

        // Removes every fish object in the scene, including inactive ones, before any new one is
        // created.
        ClearAllExistingFish();

        if (savedFish == null || savedFish.Count == 0)
        {
            return byId;
        }

        Dictionary<string, GameObject> prefabLookup = BuildFishPrefabLookup();
        Transform parent = ResolveFishParent();

        foreach (FishSaveData saved in savedFish)
        {
            // A null entry or a name with no matching prefab skips that fish; ResolveFishPrefab
            // falls back to another prefab whenever the lookup is not empty.
            GameObject prefab = ResolveFishPrefab(saved, prefabLookup);
            if (prefab == null)
            {
                continue;
            }

            // A null parent, when neither parent source exists, places the instance at the scene
            // root.
            GameObject instance = Instantiate(prefab, parent);
            instance.name = string.IsNullOrWhiteSpace(saved.instanceName) ? prefab.name : saved.instanceName;

            FishPackSimulator fish = instance.GetComponent<FishPackSimulator>();
            if (fish == null)
            {
                // A prefab without FishPackSimulator cannot carry the saved state, so its instance
                // is removed again.
                Destroy(instance);
                continue;
            }

            // Set before the other fields, so the simulator is flagged as initialized by code
            // rather than by its own setup.
            fish.initializedManually = true;
            fish.fishName = saved.fishName;
            fish.fishState = (FishState)saved.fishState;
            fish.MarkInRAS(saved.inRas);
            fish.selectedProduct = (PackagingProductType)saved.selectedProduct;
            fish.packagingHoursPerFish = saved.packagingHoursPerFish;
            // Required packaging days have a floor of 1, while progress, growth rate and storage
            // days have a floor of 0.
            fish.requiredPackagingDays = Mathf.Max(1, saved.requiredPackagingDays);
            fish.packagingDaysProgress = Mathf.Max(0, saved.packagingDaysProgress);
            fish.dailyGrowthRate = Mathf.Max(0f, saved.dailyGrowthRate);
            fish.daysInStorage = Mathf.Max(0, saved.daysInStorage);

            SetField(fish, "aliveFish", Mathf.Max(0, saved.aliveFish));
            SetField(fish, "averageWeight", Mathf.Max(0f, saved.averageWeight));
            // Hunger, stress and health are clamped to 0 to 1, so a saved 1.3 becomes 1.
            SetField(fish, "averageHunger", Mathf.Clamp01(saved.averageHunger));
            SetField(fish, "averageStress", Mathf.Clamp01(saved.averageStress));
            SetField(fish, "averageHealth", Mathf.Clamp01(saved.averageHealth));
            SetField(fish, "daysInCage", Mathf.Max(0, saved.daysInCage));
            SetField(fish, "daysSinceFridgeEntry", Mathf.Max(0, saved.daysSinceFridgeEntry));
            SetField(fish, "isSpoiled", saved.isSpoiled);

            // Restore disease state and vaccination permission from the DiseaseTracker.
            var diseaseTracker = fish.GetComponent<DiseaseTracker>();
            if (diseaseTracker != null)
            {
                // Values are clamped into fixed ranges before the cast, so a saved 7 becomes 4 and
                // a saved -1 becomes 0.
                diseaseTracker.activeDisease = (DiseaseType)Mathf.Clamp(saved.diseaseType, 0, 4);
                diseaseTracker.severity = (DiseaseSeverity)Mathf.Clamp(saved.diseaseSeverity, 0, 2);
                diseaseTracker.diseaseDays = Mathf.Max(0, saved.diseaseDays);
                diseaseTracker.isVaccinated = saved.isVaccinated;
                diseaseTracker.vaccinationDaysRemaining = Mathf.Max(0, saved.vaccinationDaysRemaining);
                diseaseTracker.alertPhase = saved.alertPhase;
                diseaseTracker.diagnosable = saved.diagnosable;
                diseaseTracker.diagnosisReported = saved.diagnosisReported;
            }

            // Left empty here; ApplyFishLocations sets it from the saved location.
            fish.currentBuilding = null;
            // A repeated saved id replaces the earlier fish in the map, and the earlier instance
            // then drops out of the manager's list.
            byId[saved.id] = fish;
        }

        // The manager's list is rebuilt from the map, and each fish is registered with the time
        // manager so it is simulated.
        FishPackManager.Instance.allFishPacks.Clear();
        foreach (FishPackSimulator fish in byId.Values)
        {
            if (fish == null)
            {
                continue;
            }

            FishPackManager.Instance.allFishPacks.Add(fish);
            GameTimeManager.Instance?.RegisterSimulatable(fish);
        }

        return byId;
    }

    private void ApplyFishLocations(List<FishSaveData> savedFish, Dictionary<int, FishPackSimulator> fishById, Dictionary<string, Building> buildingByKey)
    {
        if (savedFish == null)
        {
            return;
        }

        foreach (FishSaveData saved in savedFish)
        {
            if (!fishById.TryGetValue(saved.id, out FishPackSimulator fish) || fish == null)
            {
                continue;
            }

            // An empty key covers both location type 0 and a fish whose building had no key.
            if (string.IsNullOrWhiteSpace(saved.locationBuildingKey))
            {
                fish.currentBuilding = null;
                continue;
            }

            Building building = ResolveBuildingBySavedKey(saved.locationBuildingKey, buildingByKey);
            if (building == null)
            {
                fish.currentBuilding = null;
                continue;
            }

            switch (saved.locationType)
            {
                case 1:
                    // This building link was cleared by ApplyBuildings, so it is set again here
                    // along with the fish's own fields.
                    building.assignedFish = fish;
                    fish.currentBuilding = building;
                    fish.MarkInRAS(false);
                    fish.fishState = FishState.InCage;
                    break;

                case 2:
                    // A sub-cage index outside the building's list leaves the fish with no
                    // building.
                    if (building.rasSubCages != null && saved.locationRasSubIndex >= 0 && saved.locationRasSubIndex < building.rasSubCages.Count)
                    {
                        building.rasSubCages[saved.locationRasSubIndex].assignedFish = fish;
                        fish.currentBuilding = building;
                        fish.MarkInRAS(true);
                        fish.fishState = FishState.InCage;
                    }
                    break;

                case 3:
                    // The Contains test keeps the fish from being added twice to the same store.
                    if (building.storedFish != null && !building.storedFish.Contains(fish))
                    {
                        building.storedFish.Add(fish);
                    }
                    fish.currentBuilding = building;
                    break;

                case 4:
                    // Sets only the fish's own link, because no building list held the fish at
                    // save time.
                    fish.currentBuilding = building;
                    break;
            }
        }
    }

    private BillingSaveData CaptureBilling()
    {
        BillingSaveData data = new BillingSaveData();
        if (BillingManager.Instance == null)
        {
            return data;
        }

        // The score is written even when there is no bill list to copy.
        data.generalScore = BillingManager.Instance.generalScore;
        if (BillingManager.Instance.activeBills == null)
        {
            return data;
        }

        foreach (Bill bill in BillingManager.Instance.activeBills)
        {
            if (bill == null)
            {
                continue;
            }

            data.bills.Add(new BillSaveData
            {
                id = bill.id,
                label = bill.label,
                amount = bill.amount,
                createdDay = bill.createdDay,
                dueDay = bill.dueDay,
                isPaid = bill.isPaid,
                increasedOnce = bill.increasedOnce,
                warnedFinal = bill.warnedFinal,
                stage = (int)bill.stage,
                type = (int)bill.type,
                linkedPersonnelId = GetPersonnelId(bill.linkedPerson)
            });
        }

        return data;
    }

    private void ApplyBilling(BillingSaveData savedBilling, Dictionary<int, PersonnelData> personnelById)
    {
        if (BillingManager.Instance == null || savedBilling == null)
        {
            return;
        }

        BillingManager.Instance.generalScore = savedBilling.generalScore;
        // generalScore is set first; the bill list is then cleared in place and refilled from the
        // save.
        BillingManager.Instance.activeBills.Clear();

        if (savedBilling.bills == null)
        {
            return;
        }

        foreach (BillSaveData bill in savedBilling.bills)
        {
            if (bill == null)
            {
                continue;
            }

            // The constructor takes label, amount, days and type, and the fields after it override
            // the id, status flags and stage with the saved values.
            Bill runtimeBill = new Bill(bill.label, bill.amount, bill.createdDay, bill.dueDay, (BillType)bill.type)
            {
                id = bill.id,
                isPaid = bill.isPaid,
                increasedOnce = bill.increasedOnce,
                warnedFinal = bill.warnedFinal,
                stage = (BillStage)bill.stage
            };

            // A linked id of -1, or one that matches no restored person, leaves the bill without a
            // linked person.
            if (bill.linkedPersonnelId >= 0 && personnelById != null && personnelById.TryGetValue(bill.linkedPersonnelId, out PersonnelData linkedPerson))
            {
                runtimeBill.linkedPerson = linkedPerson;
            }

            BillingManager.Instance.activeBills.Add(runtimeBill);
        }
    }

    private List<ChallengeSaveData> CaptureChallenges()
    {
        List<ChallengeSaveData> list = new List<ChallengeSaveData>();
        if (ChallengeManager.Instance == null || ChallengeManager.Instance.activeChallenges == null)
        {
            return list;
        }

        foreach (Challenge challenge in ChallengeManager.Instance.activeChallenges)
        {
            if (challenge == null)
            {
                continue;
            }

            list.Add(new ChallengeSaveData
            {
                id = challenge.id,
                title = challenge.title,
                prompt = challenge.prompt,
                type = (int)challenge.type,
                rewardType = (int)challenge.rewardType,
                requiredAmount = challenge.requiredAmount,
                currentAmount = challenge.currentAmount,
                rewardAmount = challenge.rewardAmount,
                isCompleted = challenge.isCompleted,
                isClaimed = challenge.isClaimed
            });
        }

        return list;
    }

    private void ApplyChallenges(List<ChallengeSaveData> savedChallenges)
    {
        if (ChallengeManager.Instance == null)
        {
            return;
        }

        if (savedChallenges == null || savedChallenges.Count == 0)
        {
            // An empty saved list keeps any challenges already active and only refreshes the UI;
            // monthly challenges are picked only when none are active.
            if (ChallengeManager.Instance.activeChallenges == null || ChallengeManager.Instance.activeChallenges.Count == 0)
            {
                ChallengeManager.Instance.PickMonthlyChallenges();
            }
            else
            {
                ChallengeUIController.Instance?.RefreshUI();
            }

            return;
        }

        // A non-empty saved list replaces the active challenges entirely.
        ChallengeManager.Instance.activeChallenges.Clear();
        foreach (ChallengeSaveData saved in savedChallenges)
        {
            if (saved == null)
            {
                continue;
            }

            // The constructor sets title, prompt, type, required amount and reward, and the fields
            // after it restore progress and claim state.
            Challenge challenge = new Challenge(
                saved.title,
                saved.prompt,
                (ChallengeType)saved.type,
                saved.requiredAmount,
                (ChallengeRewardType)saved.rewardType,
                saved.rewardAmount)
            {
                id = saved.id,
                currentAmount = saved.currentAmount,
                isCompleted = saved.isCompleted,
                isClaimed = saved.isClaimed
            };

            ChallengeManager.Instance.activeChallenges.Add(challenge);
        }

        ChallengeUIController.Instance?.RefreshUI();
    }

    private MarketSaveData CaptureMarket()
    {
        MarketSaveData data = new MarketSaveData();
        if (MarketManager.Instance == null)
        {
            return data;
        }

        Dictionary<FishPackSimulator, int> fishIds = BuildFishIdMapSnapshot();
        // Both fields are private and read by reflection. A missing field gives an empty list and
        // index 0.
        List<MarketEntry> entries = GetField(MarketManager.Instance, "activeMarketEntries", new List<MarketEntry>());
        data.selectedIndex = GetField(MarketManager.Instance, "selectedMarketIndex", 0);
        if (entries == null)
        {
            return data;
        }

        foreach (MarketEntry entry in entries)
        {
            if (entry == null)
            {
                continue;
            }

            MarketEntrySaveData savedEntry = new MarketEntrySaveData
            {
                fishId = entry.fishRef != null && fishIds.TryGetValue(entry.fishRef, out int id) ? id : -1,
                marketDays = entry.marketDays
            };

            if (entry.fishData != null)
            {
                savedEntry.fishData = new FishDataSaveData
                {
                    fishName = entry.fishData.fishName,
                    fishWeight = entry.fishData.fishWeight,
                    fishCount = entry.fishData.fishCount,
                    productType = (int)entry.fishData.productType,
                    averageHealth = entry.fishData.averageHealth,
                    averageStress = entry.fishData.averageStress,
                    totalBiomassKg = entry.fishData.totalBiomassKg
                };
            }

            if (entry.buyers != null)
            {
                foreach (MarketBuyerData buyer in entry.buyers)
                {
                    if (buyer == null)
                    {
                        continue;
                    }

                    savedEntry.buyers.Add(new MarketBuyerSaveData
                    {
                        buyerName = buyer.buyerName,
                        priceMultiplier = buyer.priceMultiplier,
                        paymentDelay = buyer.paymentDelay,
                        lifetime = buyer.lifetime,
                        daysAlive = buyer.daysAlive
                    });
                }
            }

            data.entries.Add(savedEntry);
        }

        return data;
    }

    private void ApplyMarket(MarketSaveData savedMarket, Dictionary<int, FishPackSimulator> fishById)
    {
        if (MarketManager.Instance == null || savedMarket == null)
        {
            return;
        }

        // Builds a new list and swaps it into the manager's private field, instead of editing the
        // old list.
        List<MarketEntry> entries = new List<MarketEntry>();
        if (savedMarket.entries != null)
        {
            foreach (MarketEntrySaveData savedEntry in savedMarket.entries)
            {
                if (savedEntry == null)
                {
                    continue;
                }

                FishPackSimulator fishRef = null;
                if (savedEntry.fishId >= 0 && fishById != null)
                {
                    fishById.TryGetValue(savedEntry.fishId, out fishRef);
                }

                FishData data = null;
                if (savedEntry.fishData != null)
                {
                    data = new FishData(
                        savedEntry.fishData.fishName,
                        savedEntry.fishData.fishWeight,
                        savedEntry.fishData.fishCount,
                        (PackagingProductType)savedEntry.fishData.productType,
                        savedEntry.fishData.averageHealth,
                        savedEntry.fishData.averageStress,
                        savedEntry.fishData.totalBiomassKg);
                }

                MarketEntry runtime = new MarketEntry
                {
                    fishData = data,
                    fishRef = fishRef,
                    marketDays = Mathf.Max(0, savedEntry.marketDays),
                    buyers = new List<MarketBuyerData>()
                };

                if (savedEntry.buyers != null)
                {
                    foreach (MarketBuyerSaveData savedBuyer in savedEntry.buyers)
                    {
                        if (savedBuyer == null)
                        {
                            continue;
                        }

                        runtime.buyers.Add(new MarketBuyerData
                        {
                            buyerName = savedBuyer.buyerName,
                            priceMultiplier = savedBuyer.priceMultiplier,
                            paymentDelay = savedBuyer.paymentDelay,
                            lifetime = savedBuyer.lifetime,
                            daysAlive = savedBuyer.daysAlive
                        });
                    }
                }

                entries.Add(runtime);
            }
        }

        SetField(MarketManager.Instance, "activeMarketEntries", entries);
        // The index is clamped to the restored entries. For example, a saved 5 with three entries
        // gives 2, and no entries gives 0.
        SetField(MarketManager.Instance, "selectedMarketIndex", Mathf.Clamp(savedMarket.selectedIndex, 0, Mathf.Max(0, entries.Count - 1)));
    }

    private List<DelayedPaymentSaveData> CaptureDelayedPayments()
    {
        List<DelayedPaymentSaveData> list = new List<DelayedPaymentSaveData>();
        if (DelayedPaymentManager.Instance == null)
        {
            return list;
        }

        // The pending list is private, so it is found by name. A missing field, or a value that is
        // not an IList, writes an empty section.
        FieldInfo pendingField = typeof(DelayedPaymentManager).GetField("pendingPayments", InstanceFlags);
        if (pendingField == null)
        {
            return list;
        }

        System.Collections.IList pending = pendingField.GetValue(DelayedPaymentManager.Instance) as System.Collections.IList;
        if (pending == null)
        {
            return list;
        }

        foreach (object item in pending)
        {
            if (item == null)
            {
                continue;
            }

            list.Add(new DelayedPaymentSaveData
            {
                amount = GetField(item, "amount", 0),
                daysRemaining = GetField(item, "daysRemaining", 0),
                originalDelay = GetField(item, "originalDelay", 0),
                source = GetField(item, "source", string.Empty)
            });
        }

        return list;
    }

    private void ApplyDelayedPayments(List<DelayedPaymentSaveData> savedPayments)
    {
        if (DelayedPaymentManager.Instance == null)
        {
            return;
        }

        FieldInfo pendingField = typeof(DelayedPaymentManager).GetField("pendingPayments", InstanceFlags);
        if (pendingField == null)
        {
            return;
        }

        System.Collections.IList pending = pendingField.GetValue(DelayedPaymentManager.Instance) as System.Collections.IList;
        if (pending == null)
        {
            return;
        }

        // The element type comes from the field's generic argument; a non-generic field stops the
        // restore before the list is cleared.
        Type itemType = pendingField.FieldType.GetGenericArguments().Length > 0 ? pendingField.FieldType.GetGenericArguments()[0] : null;
        if (itemType == null)
        {
            return;
        }

        // Cleared only after every lookup has succeeded, so a failed lookup leaves the current
        // payments in place.
        pending.Clear();
        if (savedPayments == null)
        {
            return;
        }

        foreach (DelayedPaymentSaveData saved in savedPayments)
        {
            if (saved == null)
            {
                continue;
            }

            // The true argument lets Activator use a non-public parameterless constructor.
            object created = Activator.CreateInstance(itemType, true);
            if (created == null)
            {
                continue;
            }

            SetField(created, "amount", saved.amount);
            SetField(created, "daysRemaining", saved.daysRemaining);
            SetField(created, "originalDelay", saved.originalDelay);
            SetField(created, "source", saved.source);
            // The UI references are set to null, because sliders and labels are not stored in the
            // save.
            SetField(created, "slider", null);
            SetField(created, "label", null);

            pending.Add(created);
        }
    }

    /// <summary>
    /// Scans every building for each fish it is called on. Within a building it checks the cage,
    /// then the RAS sub-cages, then the store, and the first match across buildings wins.
    /// currentBuilding is used only when no list holds the fish.
    /// </summary>
    private static void ResolveFishLocation(FishPackSimulator fish, out int locationType, out string buildingKey, out int rasSubIndex)
    {
        locationType = 0;
        buildingKey = string.Empty;
        rasSubIndex = -1;

        Building[] buildings = FindObjectsOfType<Building>(true);
        foreach (Building building in buildings)
        {
            if (building == null)
            {
                continue;
            }

            if (building.assignedFish == fish)
            {
                locationType = 1;
                buildingKey = BuildBuildingKey(building);
                return;
            }

            if (building.rasSubCages != null)
            {
                for (int i = 0; i < building.rasSubCages.Count; i++)
                {
                    RASSubCage sub = building.rasSubCages[i];
                    if (sub != null && sub.assignedFish == fish)
                    {
                        locationType = 2;
                        buildingKey = BuildBuildingKey(building);
                        rasSubIndex = i;
                        return;
                    }
                }
            }

            if (building.storedFish != null && building.storedFish.Contains(fish))
            {
                locationType = 3;
                buildingKey = BuildBuildingKey(building);
                return;
            }
        }

        if (fish.currentBuilding != null)
        {
            locationType = 4;
            buildingKey = BuildBuildingKey(fish.currentBuilding);
        }
    }

    private Dictionary<string, Building> BuildBuildingLookup()
    {
        // Keys compare ordinally. When two buildings produce the same key, only the first one
        // found can be reached through the lookup.
        Dictionary<string, Building> lookup = new Dictionary<string, Building>(StringComparer.Ordinal);
        Building[] buildings = FindObjectsOfType<Building>(true);
        foreach (Building building in buildings)
        {
            if (building == null)
            {
                continue;
            }

            string key = BuildBuildingKey(building);
            if (!lookup.ContainsKey(key))
            {
                lookup.Add(key, building);
            }
        }

        return lookup;
    }

    private static string BuildBuildingKey(Building b)
    {
        // Positions are stored in hundredths and yaw in whole degrees. x = 3.456 becomes 346, so
        // two positions that round to the same hundredth give the same key.
        Vector3 p = b.transform.position;
        return $"{(int)b.buildingType}|{(int)b.cageSize}|{Mathf.RoundToInt(p.x * 100f)}|{Mathf.RoundToInt(p.y * 100f)}|{Mathf.RoundToInt(p.z * 100f)}|{Mathf.RoundToInt(b.transform.eulerAngles.y)}";
    }

    // Tolerant key used ONLY for RAS topology recovery.
    // Intentionally excludes BuildingCategory so runtime misclassification still maps.
    private static string BuildLooseBuildingKey(Building b)
    {
        if (b == null)
        {
            return string.Empty;
        }

        // Has the same fields as BuildBuildingKey minus the leading type, so it matches the output
        // of BuildLooseBuildingKeyFromParts for a parsed full key.
        Vector3 p = b.transform.position;
        return $"{(int)b.cageSize}|{Mathf.RoundToInt(p.x * 100f)}|{Mathf.RoundToInt(p.y * 100f)}|{Mathf.RoundToInt(p.z * 100f)}|{Mathf.RoundToInt(b.transform.eulerAngles.y)}";
    }

    private static bool TryParseBuildingKey(string key, out int buildingType, out int cageSize, out int x, out int y, out int z, out int yaw)
    {
        buildingType = 0;
        cageSize = 0;
        x = 0;
        y = 0;
        z = 0;
        yaw = 0;

        if (string.IsNullOrWhiteSpace(key))
        {
            return false;
        }

        string[] parts = key.Split('|');
        // Only full six-part keys parse. A five-part loose key or any non-integer part fails, and
        // the caller gives up.
        if (parts.Length != 6)
        {
            return false;
        }

        return int.TryParse(parts[0], out buildingType)
            && int.TryParse(parts[1], out cageSize)
            && int.TryParse(parts[2], out x)
            && int.TryParse(parts[3], out y)
            && int.TryParse(parts[4], out z)
            && int.TryParse(parts[5], out yaw);
    }

    private static string BuildLooseBuildingKeyFromParts(int cageSize, int x, int y, int z, int yaw)
    {
        return $"{cageSize}|{x}|{y}|{z}|{yaw}";
    }

    /// <summary>
    /// Tries an exact key match first. If that fails, it matches on cage size, position and yaw
    /// alone. For example, saved 3|1|500|0|200|0 finds a type-0 building at the same place through
    /// loose key 1|500|0|200|0, and that building's type is then set back to 3.
    /// </summary>
    private Building ResolveBuildingBySavedKey(string savedKey, Dictionary<string, Building> buildingByKey)
    {
        if (string.IsNullOrWhiteSpace(savedKey) || buildingByKey == null)
        {
            return null;
        }

        if (buildingByKey.TryGetValue(savedKey, out Building exactMatch) && exactMatch != null)
        {
            return exactMatch;
        }

        if (!TryParseBuildingKey(savedKey, out int savedType, out int savedCageSize, out int savedX, out int savedY, out int savedZ, out int savedYaw))
        {
            return null;
        }

        // Fallback matching ignores building type so wrong runtime classification does not break load.
        string looseKey = BuildLooseBuildingKeyFromParts(savedCageSize, savedX, savedY, savedZ, savedYaw);
        Building looseMatch = null;
        bool exactTypeFound = false;

        // Returns at once on a candidate whose type also matches; otherwise it keeps the first
        // loose hit.
        foreach (Building candidate in buildingByKey.Values)
        {
            if (candidate == null)
            {
                continue;
            }

            if (!string.Equals(BuildLooseBuildingKey(candidate), looseKey, StringComparison.Ordinal))
            {
                continue;
            }

            // Prefer candidate with matching type; if none matches, keep first loose hit and repair type below.
            if ((int)candidate.buildingType == savedType)
            {
                looseMatch = candidate;
                exactTypeFound = true;
                break;
            }

            if (looseMatch == null)
            {
                looseMatch = candidate;
            }
        }

        if (looseMatch == null)
        {
            return null;
        }

        // Retypes the building only when the saved type is a defined category, then creates RAS
        // tanks if the new type needs them.
        if (!exactTypeFound && Enum.IsDefined(typeof(BuildingCategory), savedType) && (int)looseMatch.buildingType != savedType)
        {
            looseMatch.buildingType = (BuildingCategory)savedType;
            EnsureBuildingTypeConsistencyAfterRecovery(looseMatch);
        }

        // Cache resolved alias with the saved key so follow-up references resolve directly.
        if (!buildingByKey.ContainsKey(savedKey))
        {
            // The alias is added after the scan ends, so the dictionary is never changed while it
            // is being enumerated.
            buildingByKey.Add(savedKey, looseMatch);
        }

        return looseMatch;
    }

    private static void EnsureBuildingTypeConsistencyAfterRecovery(Building building)
    {
        if (building == null)
        {
            return;
        }

        // Only RAS buildings are touched. A RAS building that has no tanks gets six new ones named
        // Tank 1 to Tank 6, while existing tanks are left alone.
        if (building.buildingType == BuildingCategory.RAS)
        {
            if (building.rasSubCages == null)
            {
                building.rasSubCages = new List<RASSubCage>();
            }

            // A RAS building without subtanks gets a default set so feed/personnel
            // assignment links can be restored.
            if (building.rasSubCages.Count == 0)
            {
                for (int i = 1; i <= 6; i++)
                {
                    building.rasSubCages.Add(new RASSubCage($"Tank {i}"));
                }
            }
        }
    }

    private void ClearAllExistingFish()
    {
        // Includes inactive fish, so none survive the restore.
        FishPackSimulator[] allFish = FindObjectsOfType<FishPackSimulator>(true);
        foreach (FishPackSimulator fish in allFish)
        {
            if (fish == null)
            {
                continue;
            }

            GameTimeManager.Instance?.UnregisterSimulatable(fish);
            // Destroy takes effect at the end of the frame, which is why the manager's list is
            // cleared right away below instead of waiting for the objects to disappear.
            Destroy(fish.gameObject);
        }

        if (FishPackManager.Instance != null)
        {
            FishPackManager.Instance.allFishPacks.Clear();
        }
    }

    private void SaveAllGrids()
    {
        MultiGridManager manager = MultiGridManager.Instance;
        if (manager == null || manager.easyGridBuilderProList == null)
        {
            return;
        }

        for (int i = 0; i < manager.easyGridBuilderProList.Count; i++)
        {
            EasyGridBuilderPro grid = manager.easyGridBuilderProList[i];
            if (grid == null)
            {
                continue;
            }

            // A grid whose scene is invalid or not loaded is skipped.
            if (!grid.gameObject.scene.IsValid() || !grid.gameObject.scene.isLoaded)
            {
                continue;
            }

            // The name is set from the same inputs before each save and each load, so both use the
            // same save name for a given grid at a given list position.
            ApplyDeterministicGridSaveName(grid, i);

            if (!TryPrepareGridForSave(grid, out string skipReason))
            {
                if (!string.IsNullOrEmpty(skipReason))
                {
                    Debug.Log($"[MainGameSaveSystem] Skipping grid save '{grid.name}': {skipReason}");
                }
                continue;
            }

            try
            {
                // Each grid's failure is caught on its own, so the remaining grids and the JSON
                // save still run.
                grid.TriggerGridSave();
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[MainGameSaveSystem] Grid save skipped for '{grid.name}' due to error: {ex.Message}");
            }
        }
    }

    private void LoadAllGrids()
    {
        MultiGridManager manager = MultiGridManager.Instance;
        if (manager == null || manager.easyGridBuilderProList == null)
        {
            return;
        }

        for (int i = 0; i < manager.easyGridBuilderProList.Count; i++)
        {
            EasyGridBuilderPro grid = manager.easyGridBuilderProList[i];
            if (grid == null)
            {
                continue;
            }

            if (!grid.gameObject.scene.IsValid() || !grid.gameObject.scene.isLoaded)
            {
                continue;
            }

            // No readiness check happens here; LoadRoutine waited for grid data before calling
            // this.
            ApplyDeterministicGridSaveName(grid, i);

            try
            {
                grid.TriggerGridLoad();
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[MainGameSaveSystem] Grid load skipped for '{grid.name}' due to error: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Returns false with a reason for a null grid, for save/load being off, or for runtime data
    /// that is not ready. The free-object list and cells are cleaned only when all checks pass.
    /// </summary>
    private bool TryPrepareGridForSave(EasyGridBuilderPro grid, out string skipReason)
    {
        skipReason = null;

        if (grid == null)
        {
            skipReason = "grid is null";
            return false;
        }

        if (!grid.enableSaveAndLoad)
        {
            skipReason = "save/load disabled on grid";
            return false;
        }

        if (!IsGridRuntimeDataReady(grid, out skipReason))
        {
            return false;
        }

        // Remove null or invalid entries from the free object list before saving.
        SanitizeFreeObjectListForGridSave(grid);

        // Clear placed-object references on cells whose object has no type SO or no save object,
        // so the grid save does not fail on them.
        SanitizePlacedCellReferencesForGridSave(grid);

        return true;
    }

    /// <summary>
    /// A grid in GridLite mode is ready when its single grid field for the current axis is set. Any
    /// other mode needs the layer list for that axis to be non-empty with no null layers.
    /// </summary>
    private bool IsGridRuntimeDataReady(EasyGridBuilderPro grid, out string reason)
    {
        reason = null;
        if (grid == null)
        {
            reason = "grid is null";
            return false;
        }

        if (grid.gridEditorMode == GridEditorMode.None)
        {
            reason = "gridEditorMode is None";
            return false;
        }

        // LITE mode stores a single grid object directly.
        if (grid.gridEditorMode == GridEditorMode.GridLite)
        {
            // The axis decides which private field is read, for example gridXZ for the XZ axis.
            string liteFieldName = grid.gridAxis == GridAxis.XZ ? "gridXZ" : "gridXY";
            FieldInfo liteField = typeof(EasyGridBuilderPro).GetField(liteFieldName, InstanceFlags);
            if (liteField == null)
            {
                reason = $"missing runtime field '{liteFieldName}'";
                return false;
            }

            object liteValue = liteField.GetValue(grid);
            if (liteValue == null)
            {
                reason = $"grid data not initialized yet (mode: {grid.gridEditorMode})";
                return false;
            }

            return true;
        }

        string fieldName = grid.gridAxis == GridAxis.XZ ? "gridXZList" : "gridXYList";
        FieldInfo gridListField = typeof(EasyGridBuilderPro).GetField(fieldName, InstanceFlags);
        if (gridListField == null)
        {
            reason = $"missing runtime field '{fieldName}'";
            return false;
        }

        System.Collections.IList gridList = gridListField.GetValue(grid) as System.Collections.IList;
        if (gridList == null || gridList.Count == 0)
        {
            reason = $"grid data not initialized yet (mode: {grid.gridEditorMode})";
            return false;
        }

        for (int i = 0; i < gridList.Count; i++)
        {
            if (gridList[i] == null)
            {
                reason = "grid contains null layer data";
                return false;
            }
        }

        return true;
    }

    private void SanitizeFreeObjectListForGridSave(EasyGridBuilderPro grid)
    {
        FieldInfo listField = typeof(EasyGridBuilderPro).GetField("builtBuildableFreeObjectList", InstanceFlags);
        if (listField == null)
        {
            return;
        }

        System.Collections.IList list = listField.GetValue(grid) as System.Collections.IList;
        if (list == null)
        {
            return;
        }

        // Runs backward so that RemoveAt does not shift entries that have not been checked yet.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            Transform entry = list[i] as Transform;
            bool shouldRemove = false;

            if (entry == null)
            {
                shouldRemove = true;
            }
            else
            {
                BuildableFreeObject freeObject = entry.GetComponent<BuildableFreeObject>();
                // An entry is removed when it is destroyed, lacks BuildableFreeObject, or has no
                // type SO.
                if (freeObject == null || freeObject.GetBuildableFreeObjectTypeSO() == null)
                {
                    shouldRemove = true;
                }
            }

            if (shouldRemove)
            {
                list.RemoveAt(i);
            }
        }
    }

    private void SanitizePlacedCellReferencesForGridSave(EasyGridBuilderPro grid)
    {
        if (grid == null)
        {
            return;
        }

        bool isXZ = grid.gridAxis == GridAxis.XZ;
        List<object> gridLayers = GetGridLayersForSanitization(grid, isXZ);

        foreach (object gridObject in gridLayers)
        {
            if (gridObject == null)
            {
                continue;
            }

            // A width or length of 0, which is also what a failed reflection call returns, skips
            // the layer.
            int width = GetIntByReflection(gridObject, "GetWidth");
            int length = GetIntByReflection(gridObject, "GetLength");
            if (width <= 0 || length <= 0)
            {
                continue;
            }

            string cellGetterName = isXZ ? "GetGridObjectXZ" : "GetGridObjectXY";

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < length; y++)
                {
                    // Cells are fetched through the axis-specific getter with the column and row
                    // as arguments.
                    object cell = InvokeMethod(gridObject, cellGetterName, x, y);
                    if (cell == null)
                    {
                        continue;
                    }

                    SanitizeSingleCell(cell);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors the mode and axis choice of IsGridRuntimeDataReady, but returns the layers
    /// themselves and leaves out nulls.
    /// </summary>
    private static List<object> GetGridLayersForSanitization(EasyGridBuilderPro grid, bool isXZ)
    {
        List<object> layers = new List<object>();

        if (grid.gridEditorMode == GridEditorMode.GridLite)
        {
            string liteFieldName = isXZ ? "gridXZ" : "gridXY";
            FieldInfo liteField = typeof(EasyGridBuilderPro).GetField(liteFieldName, InstanceFlags);
            object liteObj = liteField != null ? liteField.GetValue(grid) : null;
            if (liteObj != null)
            {
                layers.Add(liteObj);
            }

            return layers;
        }

        string fieldName = isXZ ? "gridXZList" : "gridXYList";
        FieldInfo gridListField = typeof(EasyGridBuilderPro).GetField(fieldName, InstanceFlags);
        System.Collections.IList gridList = gridListField != null ? gridListField.GetValue(grid) as System.Collections.IList : null;
        if (gridList == null)
        {
            return layers;
        }

        for (int i = 0; i < gridList.Count; i++)
        {
            if (gridList[i] != null)
            {
                layers.Add(gridList[i]);
            }
        }

        return layers;
    }

    private static void SanitizeSingleCell(object cell)
    {
        BuildableGridObject placed = InvokeMethod(cell, "GetPlacedObject") as BuildableGridObject;
        if (placed != null)
        {
            // A placed object is dropped from the cell when it has no type SO or GetSaveObject
            // returns null; a failed reflection call also counts as null.
            bool invalidPlaced = placed.GetBuildableGridObjectTypeSO() == null ||
                                 InvokeMethod(placed, "GetSaveObject") == null;
            if (invalidPlaced)
            {
                InvokeMethod(cell, "ClearPlacedObject");
            }
        }

        // The same test is applied to each of the cell's four edge slots.
        SanitizeEdgeOnCell(cell, "GetPlacedDownEdgeObject", "ClearPlacedDownEdgeObject");
        SanitizeEdgeOnCell(cell, "GetPlacedLeftEdgeObject", "ClearPlacedLeftEdgeObject");
        SanitizeEdgeOnCell(cell, "GetPlacedUpEdgeObject", "ClearPlacedUpEdgeObject");
        SanitizeEdgeOnCell(cell, "GetPlacedRightEdgeObject", "ClearPlacedRightEdgeObject");
    }

    private static void SanitizeEdgeOnCell(object cell, string getterName, string clearerName)
    {
        BuildableEdgeObject edge = InvokeMethod(cell, getterName) as BuildableEdgeObject;
        if (edge == null)
        {
            return;
        }

        bool invalidEdge = edge.GetBuildableEdgeObjectTypeSO() == null ||
                           InvokeMethod(edge, "GetSaveObject") == null;
        if (invalidEdge)
        {
            InvokeMethod(cell, clearerName);
        }
    }

    private static int GetIntByReflection(object target, string methodName)
    {
        object value = InvokeMethod(target, methodName);
        // Any result that is not an int, including null from a failed call, becomes 0.
        return value is int i ? i : 0;
    }

    /// <summary>
    /// A missing method and a method that throws both return null, so callers cannot tell the two
    /// apart.
    /// </summary>
    private static object InvokeMethod(object target, string methodName, params object[] args)
    {
        if (target == null || string.IsNullOrEmpty(methodName))
        {
            return null;
        }

        if (args == null)
        {
            args = Array.Empty<object>();
        }

        MethodInfo method = ResolveMethod(target.GetType(), methodName, args);
        if (method == null)
        {
            return null;
        }

        try
        {
            return method.Invoke(target, args);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Scores each overload with a matching name and parameter count: 3 per exact type, 2 per
    /// assignable type, 0 per null argument. An (int, int) overload called with two ints scores 6.
    /// On a tie, the first method found is kept.
    /// </summary>
    private static MethodInfo ResolveMethod(Type type, string methodName, object[] args)
    {
        MethodInfo[] methods = type.GetMethods(InstanceFlags);
        MethodInfo best = null;
        int bestScore = -1;

        foreach (MethodInfo method in methods)
        {
            if (!string.Equals(method.Name, methodName, StringComparison.Ordinal))
            {
                continue;
            }

            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length != args.Length)
            {
                continue;
            }

            int score = 0;
            bool compatible = true;

            for (int i = 0; i < parameters.Length; i++)
            {
                object arg = args[i];
                Type parameterType = parameters[i].ParameterType;

                if (arg == null)
                {
                    // A null argument cannot fill a value-type parameter unless that parameter is
                    // nullable.
                    if (parameterType.IsValueType && Nullable.GetUnderlyingType(parameterType) == null)
                    {
                        compatible = false;
                        break;
                    }

                    continue;
                }

                Type argType = arg.GetType();
                if (parameterType == argType)
                {
                    score += 3;
                    continue;
                }

                if (parameterType.IsAssignableFrom(argType))
                {
                    score += 2;
                    continue;
                }

                compatible = false;
                break;
            }

            if (compatible && score > bestScore)
            {
                best = method;
                bestScore = score;
            }
        }

        return best;
    }

    /// <summary>
    /// For scene MainGame_Scene, grid Grid A, axis XZ, path World/Grid A and index 0, the name is
    /// MainGameGrid_MainGame_Scene_Grid_A_XZ_World_Grid_A_0_. Renaming, moving or reordering a grid
    /// changes its name, and with it which save data it uses.
    /// </summary>
    private static void ApplyDeterministicGridSaveName(EasyGridBuilderPro grid, int listIndex)
    {
        if (grid == null)
        {
            return;
        }

        string scenePath = GetTransformHierarchyPath(grid.transform);
        string source = $"MainGameGrid_{grid.gameObject.scene.name}_{grid.name}_{grid.gridAxis}_{scenePath}_{listIndex}";
        grid.uniqueSaveName = SanitizeSaveToken(source) + "_";
    }

    /// <summary>
    /// Builds the path from the root down. For example, Grid under Root/Child gives
    /// Root/Child/Grid.
    /// </summary>
    private static string GetTransformHierarchyPath(Transform t)
    {
        if (t == null)
        {
            return "UnknownGrid";
        }

        StringBuilder sb = new StringBuilder(t.name);
        Transform parent = t.parent;
        while (parent != null)
        {
            sb.Insert(0, "/");
            sb.Insert(0, parent.name);
            parent = parent.parent;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Every character that is not a letter or digit becomes an underscore, so a b/c becomes a_b_c.
    /// An empty input gives GridSave.
    /// </summary>
    private static string SanitizeSaveToken(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "GridSave";
        }

        StringBuilder sb = new StringBuilder(value.Length);
        foreach (char c in value)
        {
            sb.Append(char.IsLetterOrDigit(c) ? c : '_');
        }

        return sb.ToString();
    }

    private static void RebuildBuildingManagerCache()
    {
        if (BuildingManager.Instance == null)
        {
            return;
        }

        BuildingManager manager = BuildingManager.Instance;
        Building[] buildings = FindObjectsOfType<Building>(true);
        // The list is cleared and refilled with every Building in the scene, including inactive
        // ones, before any of them is registered.
        manager.allBuildings.Clear();

        for (int i = 0; i < buildings.Length; i++)
        {
            Building building = buildings[i];
            if (building == null)
            {
                continue;
            }

            manager.allBuildings.Add(building);
        }

        for (int i = 0; i < manager.allBuildings.Count; i++)
        {
            Building building = manager.allBuildings[i];
            if (building == null)
            {
                continue;
            }

            // RegisterBuilding is called only after the list is complete.
            manager.RegisterBuilding(building);
        }
    }

    private static Transform ResolveFishParent()
    {
        // Prefers the fish parent of the first FishStoreManager found, including inactive ones,
        // and falls back to the FishPackManager object.
        FishStoreManager sceneStoreManager = FindObjectOfType<FishStoreManager>(true);
        if (sceneStoreManager != null && sceneStoreManager.fishParent != null)
        {
            return sceneStoreManager.fishParent;
        }

        if (FishPackManager.Instance != null)
        {
            return FishPackManager.Instance.transform;
        }

        return null;
    }

    private static Dictionary<string, GameObject> BuildFishPrefabLookup()
    {
        // Keys compare ignoring case, and later entries overwrite earlier ones, so a
        // ShopFishBinder entry replaces a FishStoreManager entry with the same name.
        Dictionary<string, GameObject> lookup = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

        FishStoreManager[] managers = FindObjectsOfType<FishStoreManager>(true);
        foreach (FishStoreManager manager in managers)
        {
            if (manager == null || manager.fishPrefabs == null)
            {
                continue;
            }

            for (int i = 0; i < manager.fishPrefabs.Length; i++)
            {
                GameObject prefab = manager.fishPrefabs[i];
                if (prefab == null)
                {
                    continue;
                }

                lookup[prefab.name] = prefab;

                FishPackSimulator sim = prefab.GetComponent<FishPackSimulator>();
                if (sim != null && !string.IsNullOrWhiteSpace(sim.fishName))
                {
                    // The same prefab is also entered under its simulator's fishName and under the
                    // matching species name, so any of the three names finds it.
                    lookup[sim.fishName] = prefab;
                }

                if (manager.speciesNames != null && i < manager.speciesNames.Length)
                {
                    string alias = manager.speciesNames[i];
                    if (!string.IsNullOrWhiteSpace(alias))
                    {
                        lookup[alias] = prefab;
                    }
                }
            }
        }

        ShopFishBinder[] binders = FindObjectsOfType<ShopFishBinder>(true);
        foreach (ShopFishBinder binder in binders)
        {
            if (binder == null || binder.fish == null)
            {
                continue;
            }

            foreach (ShopFishBinder.FishDef def in binder.fish)
            {
                if (def == null || def.prefab == null)
                {
                    continue;
                }

                lookup[def.prefab.name] = def.prefab;
                if (!string.IsNullOrWhiteSpace(def.displayName))
                {
                    lookup[def.displayName] = def.prefab;
                }
            }
        }

        return lookup;
    }

    private static GameObject ResolveFishPrefab(FishSaveData saved, Dictionary<string, GameObject> prefabs)
    {
        if (saved == null || prefabs == null || prefabs.Count == 0)
        {
            return null;
        }

        // The fish name is tried first, then the prefab hint. If neither matches, the first prefab
        // the dictionary enumerates is used, so a fish whose prefab is missing comes back as some
        // other species.
        if (!string.IsNullOrWhiteSpace(saved.fishName) && prefabs.TryGetValue(saved.fishName, out GameObject byName))
        {
            return byName;
        }

        if (!string.IsNullOrWhiteSpace(saved.prefabNameHint) && prefabs.TryGetValue(saved.prefabNameHint, out GameObject byPrefabHint))
        {
            return byPrefabHint;
        }

        foreach (GameObject fallback in prefabs.Values)
        {
            return fallback;
        }

        return null;
    }

    private static T GetField<T>(object target, string fieldName, T fallback)
    {
        if (target == null)
        {
            return fallback;
        }

        // Only fields on the object's runtime type are searched; private fields declared on a base
        // type are not found.
        FieldInfo field = target.GetType().GetField(fieldName, InstanceFlags);
        if (field == null)
        {
            return fallback;
        }

        object value = field.GetValue(target);
        // The fallback is returned when the stored value is not exactly a T. For example, reading
        // an int field with a float fallback gives the fallback.
        return value is T typed ? typed : fallback;
    }

    private static void SetField(object target, string fieldName, object value)
    {
        if (target == null)
        {
            return;
        }

        FieldInfo field = target.GetType().GetField(fieldName, InstanceFlags);
        // A missing field is silently ignored, while a value of the wrong type makes SetValue
        // throw, which ends the current load step.
        field?.SetValue(target, value);
    }

    private static void InvokePrivate(object target, string methodName)
    {
        if (target == null)
        {
            return;
        }

        // Looks up a method by name only and calls it with no arguments.
        MethodInfo method = target.GetType().GetMethod(methodName, InstanceFlags);
        method?.Invoke(target, null);
    }
}

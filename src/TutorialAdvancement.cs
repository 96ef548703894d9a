/*
 * Moves a stage-based tutorial forward in response to game events. Other scripts call its
 * notification methods; each one checks its condition and one-time flags, then stops the current
 * stage and plays a stage by index, or calls PlayStage with no index. Every entry point returns at
 * once when TutorialIsON is false. The flags record progress, so a condition met a second time
 * does not replay its stage. Several methods also start slide packs or pause the game through the
 * slider and pause button references, and the building checks scan BuildingManager's list.
 */
using UnityEngine;
using HSVStudio.Tutorial;
using TMPro;

public class TutorialAdvancement : MonoBehaviour
{
    public bool hasStorage = false;
    public bool hasFridge = false;
    public bool hasOffice = false;
    public bool hasCage = false;
    public bool hasPackage = false;
    public bool hasOpenCage = false;
    public bool harvestTutorialShown = false;
    public bool upgradeTutorialShown = false;
    /// <summary>
    /// When false, every notification method below returns immediately.
    /// </summary>
    public bool TutorialIsON = true;

    public HSVTutorialManager tutorialManager;

    public static TutorialAdvancement Instance { get; private set; }

    private Building currentCage;

    [SerializeField] public TwoPhaseSlideController slider;

    public GameObject PauseButton;

    private void Awake()
    {
        // Make this a singleton so other scripts can find it easily
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void HasStorage()
    {
        if (!TutorialIsON) return;

        // The flag is set only when a manager is assigned, so without one hasStorage stays false.
        if (tutorialManager != null)
        {
            tutorialManager.StopStage();
            hasStorage = true;
        }
    }

    public void HasCage()
    {
        if (!TutorialIsON) return;

        if (tutorialManager != null)
        {
            tutorialManager.StopStage();
            // HasCage and HasPackage both jump to stage 9, and neither checks its flag first, so
            // repeated calls replay it.
            tutorialManager.PlayStage(9);
            hasCage = true;
        }
    }

    public void HasPackage()
    {
        if (!TutorialIsON) return;

        if (tutorialManager != null)
        {
            tutorialManager.StopStage();
            tutorialManager.PlayStage(9);
            hasPackage = true;
        }
    }

    /// <summary>
    /// Returns on the first building of the category at or above minLevel; null entries are
    /// skipped.
    /// </summary>
    bool HasBuildingAtLeastLevel(BuildingCategory category, int minLevel)
    {
        foreach (var b in BuildingManager.Instance.allBuildings)
        {
            if (b == null) continue;
            if (b.buildingType == category && b.level >= minLevel)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Advances only when storage, fridge and office all reach level 2; any one short leaves the
    /// flags unchanged, so this can be called after every upgrade. upgradeTutorialShown keeps the
    /// stage from replaying on later upgrades.
    /// </summary>
    public void CheckUpgrades()
    {
        if (!TutorialIsON) return;
        if (upgradeTutorialShown) return;

        bool storageReady = HasBuildingAtLeastLevel(BuildingCategory.Storage, 2);
        bool fridgeReady = HasBuildingAtLeastLevel(BuildingCategory.Fridge, 2);
        bool officeReady = HasBuildingAtLeastLevel(BuildingCategory.Office, 2);

        if (storageReady && fridgeReady && officeReady)
        {
            // All three flags are set together here, which also makes later CheckFridgeAndOffice
            // calls return early.
            hasStorage = true;
            hasFridge = true;
            hasOffice = true;
            upgradeTutorialShown = true;
            Debug.Log("All core buildings upgraded to Level 2");

            tutorialManager.StopStage();
            tutorialManager.PlayStage();
        }
    }

    bool HasBuilding(BuildingCategory category)
    {
        foreach (var b in BuildingManager.Instance.allBuildings)
        {
            if (b != null && b.buildingType == category)
                return true;
        }
        return false;
    }

    public void PlayNextSound()
    {
    }

    public void CheckFridgeAndOffice()
    {
        if (!TutorialIsON) return;

        // Once both flags are set, here or by CheckUpgrades, later calls stop here, so stage 8
        // plays at most once through this path.
        if (hasFridge && hasOffice)
        {
            Debug.Log("test1");
            return;
        }

        // Level is ignored here: any fridge and any office, even level 1, meet the condition.
        bool fridgeReady = HasBuilding(BuildingCategory.Fridge);
        bool officeReady = HasBuilding(BuildingCategory.Office);

        if (fridgeReady && officeReady)
        {
            hasFridge = true;
            hasOffice = true;
            Debug.Log("test2");
            tutorialManager.StopStage();
            tutorialManager.PlayStage(8);
        }
    }

    public void NotifyBuildingPanelOpened(Building building)
    {
        if (!TutorialIsON) return;

        if (building == null) return;

        // 1️⃣ If tutorial hasn't already progressed past this point
        if (hasOpenCage) return;

        // 2️⃣ Only CAGE-type buildings
        if (building.buildingType != BuildingCategory.Cage) return;

        currentCage = building;

        Debug.Log("🐟 Cage panel opened (tutorial condition met)");
        hasOpenCage = true;
        tutorialManager.StopStage();
        tutorialManager.PlayStage(14);
    }

    public void CheckCageItemsAssigned(Building cage)
    {
        if (!TutorialIsON) return;

        // No flag guards this, so each call made while both items are present restarts stage 15.
        bool hasCamera = cage.HasItem(ItemKind.Camera);
        bool hasFishnet = cage.HasItem(ItemKind.Fishnet);

        Debug.Log($"[Cage Check] Camera: {hasCamera}, Fishnet: {hasFishnet}");

        if (hasCamera && hasFishnet)
        {
            Debug.Log("📸🪢 Camera + Fishnet assigned → advancing tutorial");
            tutorialManager.StopStage();
            tutorialManager.PlayStage(15);
        }
    }

    public void FishReadyForHarvest()
    {
        if (!TutorialIsON) return;

        // harvestTutorialShown keeps stage 18 and its intro pack from starting again on later
        // harvests.
        if (harvestTutorialShown) return;

        Debug.Log("🐟 Fish harvest tutorial triggered");
        harvestTutorialShown = true;
        tutorialManager.StopStage();
        tutorialManager.PlayStage(18);
        slider.StartIntroPack();

        // Pause here goes through the pause button's controller, so the button's own state flips
        // with it.
        PauseButton.GetComponent<PausePlayButtonController>().TogglePause();

    }

    public void AfterHarvest()
    {
        if (!TutorialIsON) return;

        // This path pauses through GameTimeManager directly rather than through the pause button.
        slider.StartIntroPack();
        GameTimeManager.Instance.PauseTime();
    }

    public void FinalSlider()
    {
        if (!TutorialIsON) return;

        // Starts the follow-up pack and flips the pause button's state again.
        slider.StartFollowUpPack();

        PauseButton.GetComponent<PausePlayButtonController>().TogglePause();
    }
}

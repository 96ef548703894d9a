// MainGame_Scene as its scene file would hold it: the managers, the HUD and the panels that the game's
// code looks up, with the plainest data. Each area's detail comes from host/MainGame.<Area>.cs through
// the partial methods called at the end of BuildMainGame.
using System.Collections.Generic;
using SoulGames.EasyGridBuilderPro;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    // Month temperatures (°C, min and max for January to December) of each location of the lobby.
    static readonly Dictionary<string, float[]> LocationTemperatures = new Dictionary<string, float[]>
    {
        { "Tutorial", new float[] { 18, 22, 18, 22, 18, 22, 18, 22, 18, 22, 18, 22, 18, 22, 18, 22, 18, 22, 18, 22, 18, 22, 18, 22 } },
        { "Rhode", new float[] { 2, 5, 1, 4, 3, 6, 6, 10, 10, 15, 15, 20, 19, 23, 20, 24, 17, 22, 13, 17, 8, 12, 4, 8 } },
        { "Reno", new float[] { -1, 7, 1, 10, 4, 14, 7, 18, 11, 23, 15, 29, 18, 33, 17, 32, 12, 27, 7, 20, 2, 12, -1, 7 } },
        { "LA", new float[] { 14, 16, 14, 16, 14, 17, 15, 18, 16, 19, 18, 21, 19, 22, 20, 23, 19, 22, 18, 21, 16, 19, 15, 17 } },
    };

    /// <summary>
    /// Written into PlayerManager.currentMoney each time BuildMainManagers runs, so every new main
    /// game starts with this amount.
    /// </summary>
    const int MainStartMoney = 100000;

    // The main scene's key objects, for the area builders.
    static Transform mainWorld, mainCanvas, mainHud, mainManagers;
    /// <summary>
    /// The only grid. BuildMainWorld adds it to the MultiGridManager's list and makes it that
    /// manager's active grid.
    /// </summary>
    static EasyGridBuilderPro mainGrid;
    static GameUIManager mainUi;
    static FishUIPanelController mainBuildingPanel;
    /// <summary>
    /// The area builders reach these panels here. BuildMainPanels also copies them onto the
    /// matching GameUIManager fields once they are all built.
    /// </summary>
    static GameObject shopPanel, wikiPanel, guidePanel, marketPanel, settingsPanel, personnelPanel, billsPanel, challengesPanel;

    /// <summary>
    /// Cache for PromptPrefab. Because it is static, the first build of the prompt object is reused
    /// by every later call.
    /// </summary>
    static GameObject promptPrefab;

    /// <summary>
    /// These are partial methods with no body here. If no other declaration implements one, C#
    /// removes the call to it at the end of BuildMainGame.
    /// </summary>
    static partial void BuildBuildingsArea();
    static partial void BuildFishArea();
    static partial void BuildStaffArea();
    static partial void BuildEventsArea();

    /// <summary>
    /// The order matters. The HUD, panels and popups look up managers with GetComponentInChildren
    /// under mainManagers, so BuildMainManagers must run before them. BuildMainPanels also needs
    /// mainUi and mainHud. The area builders come last so every static field above is already set.
    /// </summary>
    static void BuildMainGame()
    {
        mainWorld = Ui.Obj("World").transform;
        // The Canvas is a scene root, so Host.Find paths for UI begin with "Canvas", for example
        // "Canvas/HUD/ShopButton".
        mainCanvas = Ui.Add<Canvas>(Ui.Obj("Canvas")).transform;
        mainManagers = Ui.Obj("Managers").transform;
        // Host.Click selects the clicked button through EventSystem.current only when an
        // EventSystem exists, so this object gives clicks that selection step.
        Ui.Add<EventSystem>(Ui.Obj("EventSystem"));

        BuildMainWorld();
        BuildMainManagers();
        BuildMainHud();
        BuildMainPanels();
        BuildMainPopups();

        BuildBuildingsArea();
        BuildFishArea();
        BuildStaffArea();
        BuildEventsArea();
    }

    /// <summary>
    /// Each call makes a new child of Managers, named after the type, holding a fresh T, because
    /// Ui.Child always creates an object. A second call for the same type would add a second
    /// manager. Later code finds managers with GetComponentInChildren, so call this once per type.
    /// </summary>
    static T Manager<T>() where T : Component
    {
        return Ui.Child<T>(mainManagers, typeof(T).Name);
    }

    static void BuildMainWorld()
    {
        Ui.Child<Camera>(mainWorld, "Main Camera");
        // Where the fish packs live (the fish shop's parent).
        Ui.Obj("Fish", mainWorld);

        mainGrid = Ui.Child<EasyGridBuilderPro>(mainWorld, "Grid");
        var grids = Ui.Child<MultiGridManager>(mainWorld, "GridManager");
        // The grid goes into the list and becomes the active grid before the input manager and
        // selector are added to the same object.
        grids.easyGridBuilderProList.Add(mainGrid);
        grids.activeGridSystem = mainGrid;
        // Ui.Add reuses a component already on the object and adds one only when none is found.
        Ui.Add<MultiGridInputManager>(grids.gameObject);
        Ui.Add<GridObjectSelector>(grids.gameObject);

        var lights = Ui.Child<FarmLightsController>(mainWorld, "FarmLights");
        lights.lightsRig = Ui.Obj("LightsRig", lights.transform);
    }

    static void BuildMainManagers()
    {
        var time = Manager<GameTimeManager>();
        // The shared ranges list starts empty. Each location's months go into its own
        // LocationProfile in locationProfiles.
        time.temperatureRanges = new List<MonthTemperatureRange>();
        foreach (var location in LocationTemperatures)
        {
            var profile = new LocationProfile { id = location.Key };
            // Month m reads its min from index 2m and its max from 2m+1. For Reno, m = 6 gives
            // month 7 with min value[12] = 18 and max value[13] = 33. Each array must hold 24
            // values, or the read past the end throws.
            for (int m = 0; m < 12; m++)
                profile.ranges.Add(new MonthTemperatureRange { month = m + 1, minTemp = location.Value[2 * m], maxTemp = location.Value[2 * m + 1] });
            time.locationProfiles.Add(profile);
        }

        // Only PlayerManager gets a value here. The other managers are created bare with their
        // default fields.
        Manager<PlayerManager>().currentMoney = MainStartMoney;
        Manager<BuildingManager>();
        Manager<BuildingUnlockManager>();
        Manager<BillingManager>();
        Manager<ChallengeManager>();
        Manager<FeedManager>();
        Manager<FishPackManager>();
        Manager<ItemManager>();
        Manager<PersonnelManager>();
        Manager<PersonnelMoodSystem>();
        Manager<PersonnelSimManager>();
        Manager<TreatmentInventory>();
        Manager<PowerManager>();
        Manager<OilBoomManager>();
        Manager<RandomEventManager>();
        Manager<TimelineManager>();
        Manager<MarketManager>();
        Manager<DelayedPaymentManager>();
        Manager<ScoreboardSystem>();
        Manager<WinConditionManager>();
        Manager<MainGameSaveSystem>();
        Manager<GuideManager>();
        Manager<TutorialManager>();
        Manager<Helper>();
        Manager<ItemIconLibrary>();
        Manager<TreatmentIconDatabase>();
        Manager<UIBlockerManager>();
        Manager<UIAudioManager>();
        // FxSoundManager's object also gets an AudioSource. Ui.Add keeps one that is already
        // there.
        Ui.Add<AudioSource>(Manager<FxSoundManager>().gameObject);
        Manager<PromptsManager>();
        // GameUIManager is kept in mainUi because BuildMainPanels wires every panel's open and
        // close calls to it.
        mainUi = Manager<GameUIManager>();
    }

    static void BuildMainHud()
    {
        mainHud = Ui.Obj("HUD", mainCanvas).transform;

        // This finds the PlayerManager that Manager created under mainManagers, which is why
        // BuildMainManagers must run before this method.
        var player = mainManagers.GetComponentInChildren<PlayerManager>();
        // Ui.Set searches by name up the class chain, including private fields, and throws
        // MissingFieldException if no class in that chain has the field.
        Ui.Set(player, "moneyText", Ui.Text(mainHud, "Money"));
        Ui.Set(player, "energyText", Ui.Text(mainHud, "Energy"));
        Ui.Set(player, "ghgText", Ui.Text(mainHud, "GHG"));
        Ui.Set(player, "todayEnergyText", Ui.Text(mainHud, "TodayEnergy"));
        Ui.Set(player, "todayGhgText", Ui.Text(mainHud, "TodayGHG"));

        var time = mainManagers.GetComponentInChildren<GameTimeManager>();
        time.dateText = Ui.Text(mainHud, "Date");
        time.dayText = Ui.Text(mainHud, "Day");
        time.temperatureLabel = Ui.Text(mainHud, "Temperature");
        time.temperatureSlider = Ui.Child<Slider>(mainHud, "TemperatureSlider");
        // The range of -10 to 40 covers every value in LocationTemperatures, whose lowest is -1
        // and highest is 33.
        time.temperatureSlider.minValue = -10f;
        time.temperatureSlider.maxValue = 40f;

        var pause = Ui.Button(mainHud, "PauseButton");
        var pauseControl = Ui.Add<PausePlayButtonController>(pause.gameObject);
        pauseControl.buttonImage = Ui.Add<Image>(pause.gameObject);
        pauseControl.backgroundImage = Ui.Child<Image>(pause.transform, "Background");
        pauseControl.glowObject = Ui.Obj("Glow", pause.transform);
        pause.onClick.AddListener(pauseControl.TogglePause);
        // Helper gets the same object whose click listener calls TogglePause.
        mainManagers.GetComponentInChildren<Helper>().PauseButton = pause.gameObject;
    }

    /// <summary>The full-screen panels of GameUIManager, each opened by a HUD button and shut by its own.</summary>
    static void BuildMainPanels()
    {
        // For "Shop", MainPanel makes HUD/ShopButton, which calls OpenShopUI, and
        // Canvas/ShopPanel/CloseButton, which calls CloseShopUI.
        shopPanel = MainPanel("Shop", mainUi.OpenShopUI, mainUi.CloseShopUI);
        mainUi.ItemsTabButtonShop = Ui.Button(shopPanel.transform, "ItemsTab");
        wikiPanel = MainPanel("Wiki", mainUi.OpenWikiUI, mainUi.CloseWikiUI);
        guidePanel = MainPanel("Guide", mainUi.OpenGuideUI, mainUi.CloseGuideUI);
        var market = mainManagers.GetComponentInChildren<MarketManager>();
        marketPanel = MainPanel("Market", mainUi.OpenMarketUI, mainUi.CloseMarketUI);
        // MarketButton exists only because MainPanel created it on the line before. This listener
        // is added after OpenMarketUI, so RefreshUI runs second on a click.
        mainHud.Find("MarketButton").GetComponent<Button>().onClick.AddListener(market.RefreshUI);
        personnelPanel = MainPanel("Personnel", mainUi.OpenPersonelUI, mainUi.ClosePersonelUI);
        billsPanel = MainPanel("Bills", mainUi.OpenBillslUI, mainUi.CloseBillslUI);
        // The dot hangs under the BillsButton that MainPanel just made and starts hidden.
        mainUi.billsAlertDot = Ui.Obj("AlertDot", mainHud.Find("BillsButton"));
        mainUi.billsAlertDot.SetActive(false);
        challengesPanel = MainPanel("Challenges", mainUi.OpenChallengeslUI, mainUi.CloseChallengeslUI);
        // ChallengeUIController sits on the panel object itself, and its rows go under the panel's
        // Content child.
        var challenges = Ui.Add<ChallengeUIController>(challengesPanel);
        challenges.contentParent = Ui.Obj("Content", challengesPanel.transform).transform;

        settingsPanel = MainPanel("Settings", mainUi.OpenSettingsUI, mainUi.CloseSettingsUI);
        var settings = Ui.Add<SettingsUI>(settingsPanel);
        var s = settingsPanel.transform;
        settings.masterVolumeSlider = Ui.Child<Slider>(s, "MasterVolume");
        settings.musicVolumeSlider = Ui.Child<Slider>(s, "MusicVolume");
        settings.ambientVolumeSlider = Ui.Child<Slider>(s, "AmbientVolume");
        settings.promptsToggle = Ui.Child<Toggle>(s, "PromptsToggle");
        settings.promptsToggleLabel = Ui.Text(settings.promptsToggle.transform, "Label");
        Ui.Button(s, "ReturnToLobbyButton", settings.ReturnToLobby);
        Ui.Button(s, "QuitButton", settings.QuitGame);

        // These fields are set only after all eight panels exist, so GameUIManager never sees a
        // partly built set.
        mainUi.shopPanel = shopPanel;
        mainUi.settingsPanel = settingsPanel;
        mainUi.wikiPanel = wikiPanel;
        mainUi.GuidePanel = guidePanel;
        mainUi.marketPanel = marketPanel;
        mainUi.personelPanel = personnelPanel;
        mainUi.billsPanel = billsPanel;
        mainUi.challengesPanel = challengesPanel;

        // The building panel, the fish assignment and the build confirmation, the lab's queue and
        // reports, and the generator hub: their controllers wake with the scene, their detail is the
        // areas'.
        mainBuildingPanel = Ui.Child<FishUIPanelController>(mainCanvas, "BuildingPanel");

        var assign = Ui.Child<FishAssignPanel>(mainCanvas, "FishAssign");
        // Every assign widget sits under panelRoot, so toggling that one object shows or hides
        // them all.
        assign.panelRoot = Ui.Obj("Panel", assign.transform);
        var a = assign.panelRoot.transform;
        assign.titleText = Ui.Child<TextMeshProUGUI>(a, "Title");
        assign.countSlider = Ui.Child<Slider>(a, "Count");
        assign.countLabel = Ui.Child<TextMeshProUGUI>(a, "CountLabel");
        assign.confirmButton = Ui.Button(a, "ConfirmButton");
        assign.cancelButton = Ui.Button(a, "CancelButton");

        var confirm = Ui.Child<ConfirmationBuildingButtons>(mainCanvas, "BuildConfirm");
        confirm.ParentCanvas = Ui.Obj("Buttons", confirm.transform);
        // The Buttons object holds the two buttons, and hiding it hides both until the confirm
        // controller shows it.
        Ui.Button(confirm.ParentCanvas.transform, "ConfirmButton", confirm.OnBuildButtonPressed);
        Ui.Button(confirm.ParentCanvas.transform, "CancelButton", confirm.OnCancelButtonPressed);
        confirm.ParentCanvas.SetActive(false);

        var queue = Ui.Child<DiagnosisQueuePanelUI>(mainCanvas, "DiagnosisQueue");
        // Each of the two panels gets a Content child as the container for its entries.
        queue.queueContainer = Ui.Obj("Content", queue.transform).transform;
        var reports = Ui.Child<ReportsPanelUI>(mainCanvas, "Reports");
        reports.reportsContainer = Ui.Obj("Content", reports.transform).transform;

        var hub = Ui.Child<GeneratorHubUI>(mainCanvas, "GeneratorHub");
        // All hub widgets sit under hub.panel rather than on the hub object.
        hub.panel = Ui.Obj("Panel", hub.transform);
        hub.titleText = Ui.Text(hub.panel.transform, "Title");
        hub.availableList = Ui.Obj("Available", hub.panel.transform).transform;
        hub.assignedList = Ui.Obj("Assigned", hub.panel.transform).transform;
        hub.closeButton = Ui.Button(hub.panel.transform, "CloseButton");
    }

    /// <summary>
    /// Creates a HUD button named "&lt;name&gt;Button" that opens the panel, and a panel named
    /// "&lt;name&gt;Panel" under the canvas with a CloseButton that shuts it. The panel starts
    /// inactive, so Host.Click answers "not clickable" for anything inside it until the open call
    /// activates it.
    /// </summary>
    static GameObject MainPanel(string name, UnityAction open, UnityAction close)
    {
        Ui.Button(mainHud, name + "Button", open);
        var panel = Ui.Obj(name + "Panel", mainCanvas);
        Ui.Button(panel.transform, "CloseButton", close);
        panel.SetActive(false);
        return panel;
    }

    static void BuildMainPopups()
    {
        var score = mainManagers.GetComponentInChildren<ScoreboardSystem>();
        // The out argument fills ScoreboardSystem's message field directly. EndPopup assigns it
        // before it returns.
        score.winPopup = EndPopup("WinPopup", score.OnWinBackToLobbyPressed, out score.winMessageText);
        score.losePopup = EndPopup("LosePopup", score.OnLoseBackToLobbyPressed, out score.loseMessageText);

        var events = Ui.Child<EventPopupUI>(mainCanvas, "EventPopup");
        events.panel = Ui.Obj("Panel", events.transform);
        var e = events.panel.transform;
        events.titleText = Ui.Text(e, "Title");
        events.descriptionText = Ui.Text(e, "Description");
        events.eventIcon = Ui.Child<Image>(e, "Icon");
        events.okButton = Ui.Button(e, "OkButton");
        events.actionButton = Ui.Button(e, "ActionButton");
        events.actionButtonText = Ui.Text(events.actionButton.transform, "Label");
        // The event popup gets its own AudioSource, separate from FxSoundManager's.
        events.audioSource = Ui.Add<AudioSource>(events.gameObject);

        var prompts = mainManagers.GetComponentInChildren<PromptsManager>();
        prompts.promptsParent = Ui.Obj("Prompts", mainCanvas);
        // PromptsManager receives the cached prompt object from PromptPrefab, not a new one built
        // for each scene.
        prompts.PromptGameObject = PromptPrefab();

        var overlay = Ui.Child<TutorialOverlayUI>(mainCanvas, "TutorialOverlay");
        var o = overlay.transform;
        overlay.messageText = Ui.Text(o, "Message");
        overlay.robot = Ui.Obj("Robot", o);
        var hole = Ui.Obj("Hole", o);
        overlay.holeController = Ui.Add<HoleOverlayMaterialController>(hole);
        // overlayRoot is the overlay's own transform, so the hole controller works inside the
        // overlay's rect.
        overlay.holeController.overlayRoot = (RectTransform)o;
        // The material controller and the raycast filter share the Hole object.
        overlay.holeFilter = Ui.Add<HoleRaycastFilter>(hole);
        overlay.nextButton = Ui.Button(o, "NextButton");
        overlay.lobbyButton = Ui.Button(o, "LobbyButton");
        mainManagers.GetComponentInChildren<TutorialManager>().UI = overlay;
        // The overlay starts inactive. Plain-name Host.Find paths still reach it, but Host.Click
        // rejects its buttons until it is active.
        overlay.gameObject.SetActive(false);
    }

    static GameObject EndPopup(string name, UnityAction backToLobby, out TMP_Text message)
    {
        var popup = Ui.Obj(name, mainCanvas);
        // The message text is handed back through out so each caller can store it on its own
        // field.
        message = Ui.Text(popup.transform, "Message");
        Ui.Button(popup.transform, "BackToLobbyButton", backToLobby);
        popup.SetActive(false);
        return popup;
    }

    /// <summary>A toast as Prompt auto-wires it: background/PromptText and background/Inner/XButton.</summary>
    static GameObject PromptPrefab()
    {
        // The first call builds the prompt object and every later call returns that same object.
        if (promptPrefab != null) return promptPrefab;
        promptPrefab = Engine.CreatePrefab("Prompt");
        Ui.Add<Prompt>(promptPrefab);
        // This builds the layout the summary names: background/PromptText and
        // background/Inner/XButton.
        var background = Ui.Obj("background", promptPrefab.transform).transform;
        Ui.Text(background, "PromptText");
        Ui.Button(Ui.Obj("Inner", background).transform, "XButton");
        return promptPrefab;
    }
}

// MainGame_Scene's events, challenges, journal, tutorial, guide, timeline, menus and effects, on the
// objects that BuildMainGame made.
using System.Collections.Generic;
using System.Reflection;
using HSVStudio.Tutorial;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Fills the events area in a fixed order. BuildEventPopup adds a button to the building
    /// panel's general part and relies on generalPanel already existing, as BuildBuildingPanel sets
    /// it, so the buildings area has to be built first.
    /// </summary>
    static partial void BuildEventsArea()
    {
        Manager<DevEventTester>();
        Manager<TestTimeline>();
        EventsArea.BuildEventPopup();
        EventsArea.BuildChallengeCards();
        EventsArea.BuildJournal();
        EventsArea.BuildTutorial();
        EventsArea.BuildTutorialSlides();
        EventsArea.BuildGuide();
        EventsArea.BuildMenus();
        EventsArea.BuildEffects();
    }

    // The area's own helpers, apart from the other areas' names.
    static class EventsArea
    {
        // The journal's topics (ActivatePanel) and the cage section's sub-pages (ActivateCagesPanel); its other
        // pages open through ActivateInfo or their own Open method.
        static readonly string[] JournalTopics = { "FeedPanel", "FishPanel", "BuildingsPanel", "ItemsPanel", "GeneralPanel", "HealthPanel" };
        /// <summary>
        /// Names that make BuildJournal route a page's button to ActivateCagesPanel instead of
        /// ActivatePanel; they take effect only when they match UI_Journal field names.
        /// </summary>
        static readonly string[] JournalCagePages = { "General", "Selecting", "Maintenance", "Transfering", "Density" };

        // The highest stage that TutorialAdvancement plays.
        const int HsvStageCount = 18;

        /// <summary>
        /// Built on the first call only and reused after that; the challenges controller receives
        /// it on every call.
        /// </summary>
        static GameObject challengeCardPrefab;

        /// <summary>The event popup's icons and sounds, and the office's button that deploys the oil boom.</summary>
        public static void BuildEventPopup()
        {
            // The deploy button gets no listener here; the building panel only keeps it as
            // deployOilBoomButton.
            var deploy = Ui.Button(mainBuildingPanel.generalPanel.transform, "DeployOilBoomButton");
            Ui.Text(deploy.transform, "Label", "Deploy Oil Boom");
            mainBuildingPanel.deployOilBoomButton = deploy;

            var popup = mainCanvas.Find("EventPopup").GetComponent<EventPopupUI>();
            // Each event kind gets a sprite and a clip that carry only a name.
            popup.oilSpillIcon = Blank("OilSpillIcon");
            popup.predatorIcon = Blank("PredatorIcon");
            popup.stormIcon = Blank("StormIcon");
            popup.powerShortageIcon = Blank("PowerShortageIcon");
            popup.oilSpillClip = new AudioClip { name = "OilSpill" };
            popup.predatorClip = new AudioClip { name = "Predator" };
            popup.stormClip = new AudioClip { name = "Storm" };
            popup.powerShortageClip = new AudioClip { name = "PowerShortage" };
        }

        /// <summary>The challenges panel's card: title, prompt, progress, reward and its Claim button.</summary>
        public static void BuildChallengeCards()
        {
            if (challengeCardPrefab == null)
            {
                challengeCardPrefab = Engine.CreatePrefab("ChallengeCard");
                var card = Ui.Add<ChallengeUIItem>(challengeCardPrefab);
                var c = challengeCardPrefab.transform;
                card.titleText = Ui.Text(c, "Title");
                card.promptText = Ui.Text(c, "Prompt");
                card.progressSlider = Ui.Child<Slider>(c, "Progress");
                card.rewardText = Ui.Text(c, "Reward");
                card.claimButton = Ui.Button(c, "ClaimButton");
                card.claimButtonText = Ui.Text(card.claimButton.transform, "Label");
            }
            challengesPanel.GetComponent<ChallengeUIController>().challengeCardPrefab = challengeCardPrefab;
        }

        /// <summary>
        /// The wiki panel is the journal: a Journal tab with its topic pages and an Info tab with UI_Info's
        /// pages, each page opened by a button named after it. Reading time counts while the panel is open.
        /// </summary>
        public static void BuildJournal()
        {
            var w = wikiPanel.transform;
            var journal = Ui.Child<UI_Journal>(mainCanvas, "Journal");
            // _elements is set before Pages runs, so Pages sees it as already set and does not
            // turn it into a page.
            journal._elements = wikiPanel;
            // Transform.Find returns null when CloseButton is missing under the wiki panel, and
            // GetComponent on that result then throws.
            Ui.Set(journal, "_closeButton", w.Find("CloseButton").GetComponent<Button>());

            var journalPage = Ui.Obj("JournalPage", w).transform;
            var buttons = Ui.Obj("Buttons", journalPage).transform;
            foreach (var name in Pages(journal, Ui.Obj("Pages", journalPage).transform))
            {
                string page = name;
                // GetMethod with a name finds public methods only, and Invoke passes a single
                // true, so a matching Open method must take one bool; several overloads of that
                // name make GetMethod throw.
                var open = typeof(UI_Journal).GetMethod("Open" + page);
                // Routing is checked in order: a journal topic goes to ActivatePanel, a cage page
                // to ActivateCagesPanel, a field with a public Open method to that method, and
                // anything else to ActivateInfo. For example, a field named FeedPanel calls
                // ActivatePanel("FeedPanel"), and one named Density calls
                // ActivateCagesPanel("Density").
                UnityAction click = System.Array.IndexOf(JournalTopics, page) >= 0 ? () => journal.ActivatePanel(page)
                    : System.Array.IndexOf(JournalCagePages, page) >= 0 ? () => journal.ActivateCagesPanel(page)
                    : open != null ? () => open.Invoke(journal, new object[] { true })
                    : () => journal.ActivateInfo(page);
                Ui.Button(buttons, page + "Button", click);
            }

            var infoPage = Ui.Obj("InfoPage", w).transform;
            // UI_Info lives on the Info page itself, and its pages are made the same way, from its
            // unset GameObject fields.
            var info = Ui.Add<UI_Info>(infoPage.gameObject);
            var infoButtons = Ui.Obj("Buttons", infoPage).transform;
            foreach (var name in Pages(info, Ui.Obj("Pages", infoPage).transform))
            {
                string page = name;
                Ui.Button(infoButtons, page + "Button", () => info.ActivatePanel(page));
            }
            // One more button closes every Info page at once through CloseAllPanels.
            Ui.Button(infoButtons, "CloseAllButton", info.CloseAllPanels);

            var tabs = Ui.Obj("Tabs", w).transform;
            // The journal's tabs list is replaced with exactly two tabs, Journal first.
            journal.tabs = new List<JournalSimpleTab> { JournalTab(tabs, "Journal", journalPage), JournalTab(tabs, "Info", infoPage) };
        }

        static JournalSimpleTab JournalTab(Transform tabs, string name, Transform panel)
        {
            // The underline and the label are children of the tab's button.
            var button = Ui.Button(tabs, name + "Tab");
            return new JournalSimpleTab
            {
                tabName = name,
                button = button,
                underline = Ui.Obj("Underline", button.transform),
                label = Ui.Text(button.transform, "Label", name),
                panel = panel.gameObject
            };
        }

        /// <summary>An inactive child page for each unset GameObject field of a component, named after the field.</summary>
        static List<string> Pages(Component owner, Transform parent)
        {
            var names = new List<string>();
            // Public and non-public instance fields are scanned. Reflection does not promise an
            // order, so the order of pages and buttons follows whatever GetFields returns.
            foreach (var f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Only GameObject fields that are still empty count. The cast makes Unity's ==
                // apply, so a field that points at a destroyed object counts as empty too.
                if (f.FieldType != typeof(GameObject) || (GameObject)f.GetValue(owner) != null) continue;
                var page = Ui.Obj(f.Name, parent);
                Ui.Text(page.transform, "Title", f.Name);
                page.SetActive(false);
                // The new page is written back into the field, so the component holds it from then
                // on.
                f.SetValue(owner, page);
                names.Add(f.Name);
            }
            return names;
        }

        /// <summary>
        /// The tutorial run: a welcome, a click on the shop, a wait for the first opened cage, and the way
        /// back to the lobby. The shop button that the steps highlight is registered by its id.
        /// </summary>
        public static void BuildTutorial()
        {
            // The cast needs ShopButton under the HUD to carry a RectTransform; if the child is
            // missing, Find returns null and null is registered.
            TutorialUIRegistry.Register("ShopButton", (RectTransform)mainHud.Find("ShopButton"));

            // The condition watches the flag key "OpenCage", and the second stage's wait step is
            // given this condition.
            var openCage = ScriptableObject.CreateInstance<BoolFlagCondition>();
            openCage.flagKey = "OpenCage";
            var tutorial = mainManagers.GetComponentInChildren<TutorialManager>();
            // Two stages of two steps each. Stage one is a dialog followed by a click on the shop
            // button; stage two is a wait on the flag, with the shop button still highlighted,
            // followed by a closing dialog.
            tutorial.stages = new List<TutorialStage>
            {
                new TutorialStage { steps = new List<TutorialStep>
                {
                    Step<TutorialDialogStep>("Welcome to your fish farm! I will show you around.", null),
                    ClickStep("Open the shop: buildings, fish, feed and items are bought there.", "ShopButton"),
                } },
                new TutorialStage { steps = new List<TutorialStep>
                {
                    WaitStep("Build a cage and open it to look after its fish.", "ShopButton", openCage),
                    Step<TutorialDialogStep>("Well done! That is the farm's daily work. Back to the lobby when you are ready.", null),
                } },
            };
        }

        static T Step<T>(string message, string highlightId) where T : TutorialStep
        {
            var step = ScriptableObject.CreateInstance<T>();
            step.message = message;
            step.highlightId = highlightId;
            // Every step, dialog or action, blocks all UI except the highlighted hole; a dialog
            // step with a null highlight id gets that same mode.
            step.lockMode = TutorialLockMode.BlockAllUIExceptHole;
            return step;
        }

        static TutorialActionStep ClickStep(string message, string highlightId)
        {
            var step = Step<TutorialActionStep>(message, highlightId);
            // Click steps advance when clicked; wait steps get a condition instead and leave
            // advanceOnClick at the step's default.
            step.advanceOnClick = true;
            return step;
        }

        static TutorialActionStep WaitStep(string message, string highlightId, TutorialCondition condition)
        {
            var step = Step<TutorialActionStep>(message, highlightId);
            step.condition = condition;
            return step;
        }

        /// <summary>
        /// The guided tutorial's stage hints (HSV Tutorial), the slide packs and the hotspots on the tutorial
        /// overlay that play them through TutorialAdvancement.
        /// </summary>
        public static void BuildTutorialSlides()
        {
            var slides = Ui.Child<TwoPhaseSlideController>(mainCanvas, "Slides");
            var s = Ui.Obj("Panel", slides.transform).transform;
            Ui.Set(slides, "panel", s.gameObject);
            // Two intro slides and two follow-up slides, all inactive pages in one shared panel.
            slides.introSlides = new[] { Slide(s, "Intro1"), Slide(s, "Intro2") };
            slides.followUpSlides = new[] { Slide(s, "FollowUp1"), Slide(s, "FollowUp2") };
            slides.actionButton = Ui.Button(s, "ActionButton");
            slides.buttonLabel = Ui.Text(slides.actionButton.transform, "Label");

            var hsv = Ui.Child<HSVTutorialManager>(mainCanvas, "TutorialStages");
            // The loop runs from 1 to 18 inclusive, giving one hint each, Stage1 to Stage18,
            // appended to whatever list hsv.stages already holds.
            for (int i = 1; i <= HsvStageCount; i++)
            {
                var hint = Slide(hsv.transform, "Stage" + i);
                hsv.stages.Add(new HSVTutorialManager.Stage { objects = new List<GameObject> { hint } });
            }

            // TutorialAdvancement links the HSV manager, the slide controller and the pause
            // button.
            var advancement = Manager<TutorialAdvancement>();
            advancement.tutorialManager = hsv;
            advancement.slider = slides;
            advancement.PauseButton = mainHud.Find("PauseButton").gameObject;

            // The hotspots are grouped under the existing TutorialOverlay, and each one's click
            // calls one advancement method.
            var hotspots = Ui.Obj("Hotspots", mainCanvas.Find("TutorialOverlay")).transform;
            Hotspot(hotspots, "HarvestHotspot", advancement.FishReadyForHarvest);
            Hotspot(hotspots, "FinalHotspot", advancement.FinalSlider);
        }

        /// <summary>A slide or a stage's hint: an inactive page with its name as its text.</summary>
        static GameObject Slide(Transform parent, string name)
        {
            var slide = Ui.Obj(name, parent);
            Ui.Text(slide.transform, "Text", name);
            slide.SetActive(false);
            return slide;
        }

        static void Hotspot(Transform parent, string name, UnityAction play)
        {
            var hotspot = Ui.Button(parent, name, play).gameObject;
            // Each hotspot gets an Image and the PulseGlowCross effect on the button's own object.
            Ui.Add<Image>(hotspot);
            Ui.Add<PulseGlowCross>(hotspot);
        }

        /// <summary>The guide's stages: the first buildings, a large cage, then the buildings at level 2.</summary>
        public static void BuildGuide()
        {
            var tasks = Ui.Obj("Tasks", guidePanel.transform).transform;
            // All task cards share one Tasks parent on the guide panel. Start asks for storage,
            // office and fridge at level 1, Grow for a cage count of one, and Upgrade for the same
            // three buildings at level 2.
            mainManagers.GetComponentInChildren<GuideManager>().stages = new List<GuideStage>
            {
                GuideStageOf("Start", GuideTask(tasks, BuildingCategory.Storage, 1), GuideTask(tasks, BuildingCategory.Office, 1), GuideTask(tasks, BuildingCategory.Fridge, 1)),
                GuideStageOf("Grow", CageGuideTask(tasks, 1)),
                GuideStageOf("Upgrade", GuideTask(tasks, BuildingCategory.Storage, 2), GuideTask(tasks, BuildingCategory.Office, 2), GuideTask(tasks, BuildingCategory.Fridge, 2)),
            };
        }

        static GuideStage GuideStageOf(string name, params GuideTaskCard[] tasks)
        {
            return new GuideStage { stageName = name, tasks = new List<GuideTaskCard>(tasks) };
        }

        static GuideTaskCard GuideTask(Transform tasks, BuildingCategory category, int level)
        {
            var card = Ui.Child<GuideTaskCard>(tasks, category + "Level" + level);
            card.requiredCategory = category;
            card.requiredLevel = level;
            card.statusImage = Ui.Child<Image>(card.transform, "Status");
            // The cast requires Ui.Text to return a TextMeshProUGUI here.
            card.statusText = (TextMeshProUGUI)Ui.Text(card.transform, "StatusText");
            return card;
        }

        static GuideTaskCard CageGuideTask(Transform tasks, int count)
        {
            // The cage task starts as a Cage level 1 card, then is renamed LargeCages1 and
            // switched to counting cages; setting name on a component renames its GameObject.
            var card = GuideTask(tasks, BuildingCategory.Cage, 1);
            card.name = "LargeCages" + count;
            card.checkForCageCount = true;
            card.requiredCageCount = count;
            return card;
        }

        /// <summary>
        /// The HUD's menu button and its sub-menu, the right side panel that slides in, and its buttons.
        /// </summary>
        public static void BuildMenus()
        {
            var menu = Ui.Button(mainHud, "MenuButton");
            var toggle = Ui.Add<MainButtonToggle>(menu.gameObject);
            // The toggle's animator and sound sit on the menu button itself, and the sub-menu
            // starts hidden.
            toggle.mainButtonAnimator = Ui.Add<Animator>(menu.gameObject);
            toggle.mainButtonSound = Ui.Add<AudioSource>(menu.gameObject);
            toggle.subMenu = Ui.Obj("SubMenu", mainHud);
            toggle.subMenuAnimator = Ui.Add<Animator>(toggle.subMenu);
            toggle.subMenu.SetActive(false);
            menu.onClick.AddListener(toggle.OnMainButtonPressed);
            SubMenuButton(toggle, "JournalButton", mainUi.OpenWikiUI);
            SubMenuButton(toggle, "GuideButton", mainUi.OpenGuideUI);
            SubMenuButton(toggle, "ChallengesButton", mainUi.OpenChallengeslUI);

            var side = Ui.Obj("RightSidePanel", mainHud);
            var slide = Ui.Add<SlidePanelToggle>(side);
            slide.containerPanel = (RectTransform)side.transform;
            // The side panel slides between x = 400 (hidden) and 0 (shown), and it starts at the
            // hidden position.
            slide.hiddenPosition = new Vector2(400f, 0f);
            slide.shownPosition = Vector2.zero;
            slide.containerPanel.anchoredPosition = slide.hiddenPosition;
            slide.toggleSound = Ui.Add<AudioSource>(side);
            slide.containerAnimator = Ui.Add<Animator>(side);
            Ui.Button(mainHud, "RightSideButton", slide.TogglePanel);
            var panel = Ui.Add<RIghtSidePanel>(side);
            // NextEventButton runs three listeners in the order added: the button animation, the
            // side panel's toggle sound, then the timeline's jump to the next event.
            var next = Ui.Button(side.transform, "NextEventButton");
            var animator = Ui.Add<Animator>(next.gameObject);
            next.onClick.AddListener(() => panel.OnButtonPressedAnimate(animator));
            next.onClick.AddListener(() => panel.OnButtonPressedPlaySound(slide.toggleSound));
            next.onClick.AddListener(() => TimelineManager.Instance.JumpToNextEvent());
        }

        /// <summary>
        /// Each sub-menu button opens its screen, plays its own Animator through the toggle, and
        /// plays the main button's sound.
        /// </summary>
        static void SubMenuButton(MainButtonToggle toggle, string name, UnityAction open)
        {
            var button = Ui.Button(toggle.subMenu.transform, name, open);
            var animator = Ui.Add<Animator>(button.gameObject);
            button.onClick.AddListener(() => toggle.OnSubMenuButtonPressed(animator));
            button.onClick.AddListener(() => toggle.OnSubMenuButtonPressedSound(toggle.mainButtonSound));
        }

        /// <summary>
        /// The effects on the scene's objects they animate (the building prefabs carry theirs).
        /// </summary>
        public static void BuildEffects()
        {
            // Each Find path must exist in the built hierarchy; otherwise reading gameObject from
            // the null result throws.
            Ui.Add<GlowPulse>(mainHud.Find("PauseButton/Glow").gameObject);
            // The alert dot gets an Image before UIRedPulse is added to it.
            Ui.Add<Image>(mainUi.billsAlertDot);
            Ui.Add<UIRedPulse>(mainUi.billsAlertDot);
            Ui.Add<ScaleInY>(mainCanvas.Find("EventPopup/Panel").gameObject);
            Ui.Add<LightsScale>(mainWorld.Find("FarmLights/LightsRig").gameObject);
        }
    }
}

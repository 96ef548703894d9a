// MainGame_Scene's buildings area as its scene file would hold it: a building prefab for each category the
// shop sells and the grid's buildables, the shop's cards and items, the unlock conditions, the building panel,
// the tooltip and the building list, the generator hub's rows, the farm lights, the bills list and the camera.
using System.Collections.Generic;
using Exoa.Cameras.Demos;
using SoulGames.EasyGridBuilderPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // What the shop sells: the grid's buildable (also the prefab's and the card's name), the building's name, its
    // category, cage size and purchase cost.
    static readonly (string key, string name, BuildingCategory category, CageSize size, int cost)[] ShopBuildings =
    {
        ("SmallCage", "Small Cage", BuildingCategory.Cage, CageSize.Small, 5000),
        ("MediumCage", "Medium Cage", BuildingCategory.Cage, CageSize.Medium, 10000),
        ("LargeCage", "Large Cage", BuildingCategory.Cage, CageSize.Large, 20000),
        ("ExtraLargeCage", "Extra Large Cage", BuildingCategory.Cage, CageSize.ExtraLarge, 40000),
        ("RAS", "RAS", BuildingCategory.RAS, CageSize.Small, 60000),
        ("Office", "Office", BuildingCategory.Office, CageSize.Small, 8000),
        ("Storage", "Storage", BuildingCategory.Storage, CageSize.Small, 6000),
        ("Fridge", "Fridge", BuildingCategory.Fridge, CageSize.Small, 12000),
        ("PackagingUnit", "Packaging Unit", BuildingCategory.PackagingUnit, CageSize.Small, 15000),
        ("Laboratory", "Laboratory", BuildingCategory.Laboratory, CageSize.Small, 20000),
        ("GeneratorHub", "Generator Hub", BuildingCategory.Other, CageSize.Small, 10000),
    };

    // The items the shop sells: kind, name and price (SpotlightSystem is the farm lights' purchase).
    static readonly (ItemKind kind, string name, int price)[] ShopItems =
    {
        (ItemKind.Fishnet, "Fishnet", 2000),
        (ItemKind.DeceasedFishNet, "Deceased Fish Net", 1500),
        (ItemKind.CollectionNet, "Collection Net", 1500),
        (ItemKind.AutoFeeder, "Auto Feeder", 3000),
        (ItemKind.Camera, "Camera", 2500),
        (ItemKind.Thermometer, "Thermometer", 500),
        (ItemKind.OxiGuard, "OxiGuard", 4000),
        (ItemKind.AntiPredator, "Anti-Predator System", 3500),
        (ItemKind.Light, "Light", 1000),
        (ItemKind.RAS_DrumFilter, "Drum Filter", 6000),
        (ItemKind.RAS_BeadFilter, "Bead Filter", 5000),
        (ItemKind.RAS_MBBR, "MBBR", 5000),
        (ItemKind.RAS_Ozone, "Ozone", 4000),
        (ItemKind.RAS_OxygenSystem, "Oxygen System", 7000),
        (ItemKind.OilBoom, "Oil Boom", 8000),
        (ItemKind.SpotlightSystem, "Spotlight System", 1800),
    };

    /// <summary>
    /// Start position of the main camera, 30 units above the origin. BuildCamera uses it both to
    /// place the camera and as the reset button's position, so a reset returns the camera to this
    /// point.
    /// </summary>
    static readonly Vector3 CameraStart = new Vector3(0f, 30f, 0f);

    /// <summary>
    /// Grid buildables, one per ShopBuildings row in that order; the list is static, so
    /// BuildingPrefabs fills it once and later builds of the scene reuse it.
    /// </summary>
    static List<BuildableGridObjectTypeSO> buildables;
    /// <summary>
    /// Item prefabs keyed by ItemKind, one per ShopItems row; BuildShop looks them up by kind for
    /// its buy buttons.
    /// </summary>
    static Dictionary<ItemKind, GameObject> itemPrefabs;
    /// <summary>
    /// Row and card templates that BuildingPrefabs makes and that the building panel, tooltips,
    /// building list, bills list and generator hub receive.
    /// </summary>
    static GameObject itemButtonPrefab, itemRowPrefab, storageItemRowPrefab, addItemCardPrefab, tooltipPrefab,
        buildingCardPrefab, billRowPrefab, generatorRowPrefab;

    /// <summary>
    /// Wires the buildings area. BuildingPrefabs runs first because every later step reads what it
    /// makes, and the camera is built before the shop because the shop's choose buttons switch it
    /// into building mode.
    /// </summary>
    static partial void BuildBuildingsArea()
    {
        BuildingPrefabs();
        // AddRange appends, so any buildables the grid already lists stay in front of these
        // eleven.
        mainGrid.buildableGridObjectTypeSOList.AddRange(buildables);
        // Replaces whatever conditions the unlock manager held with the list built below.
        mainManagers.GetComponentInChildren<BuildingUnlockManager>().unlockConditions = UnlockConditions();

        var camera = BuildCamera();
        BuildShop(camera);
        BuildBuildingPanel();

        var tooltips = Ui.Child<BuildingsInfo>(mainCanvas, "Tooltips");
        tooltips.tooltipPrefab = tooltipPrefab;
        // The tooltips component serves as its own container.
        tooltips.tooltipContainer = tooltips.transform;
        // The selector comes from the world hierarchy, where the grid's GridObjectSelector lives.
        tooltips.selector = mainWorld.GetComponentInChildren<GridObjectSelector>();

        // The building list sits under the personnel panel, and its cards go into a child named
        // List.
        var list = Ui.Child<BuildingListUI>(personnelPanel.transform, "Buildings");
        list.contentParent = Ui.Obj("List", list.transform).transform;
        list.buildingCardPrefab = buildingCardPrefab;

        // Passing true includes inactive objects, so this finds the generator hub UI even while
        // its object is inactive.
        mainCanvas.GetComponentInChildren<GeneratorHubUI>(true).rowPrefab = generatorRowPrefab;

        // The bills alert dot gets a "!" label.
        Ui.Text(mainUi.billsAlertDot.transform, "Label", "!");
        var bills = Ui.Add<BillingListUI>(billsPanel);
        bills.billsContainer = Ui.Obj("List", billsPanel.transform).transform;
        bills.billPrefab = billRowPrefab;
        // Each press of the HUD's BillsButton rebuilds the bills list through RefreshBills, in
        // addition to whatever the button already does.
        mainHud.Find("BillsButton").GetComponent<Button>().onClick.AddListener(bills.RefreshBills);
    }

    /// <summary>
    /// A tap on a placed building: the grid's selector chooses it and the building panel opens over the camera
    /// (CloseBuilding releases both).
    /// </summary>
    static void Tap(this Building building)
    {
        // The selector is looked up with FindObjectOfType on every tap rather than stored on the
        // prefab; that returns the first active one, and in a scene without one the Select call
        // throws.
        Object.FindObjectOfType<GridObjectSelector>().Select(building.gameObject);
        UIBlockerManager.Instance.Block();
        FishUIPanelController.Instance.OpenBuilding(building);
    }

    static void BuildingPrefabs()
    {
        // Runs once. While the list exists and its first buildable is not destroyed (Unity's ==
        // treats destroyed objects as null), every prefab below, including the item and row
        // templates, is kept from the earlier run. Reading element 0 relies on the list never
        // being empty, which the eleven ShopBuildings rows ensure.
        if (buildables != null && buildables[0] != null) return;

        // One repair indicator prefab with FaceCamera on it, shared by every building's
        // BuildingRepairIndicator.
        var indicator = Engine.CreatePrefab("RepairIndicator");
        indicator.AddComponent<FaceCamera>();
        buildables = new List<BuildableGridObjectTypeSO>();
        // Each row becomes a prefab named by its key, carrying a Building with the row's name,
        // category, cage size and cost; for example, the LargeCage row gives a Cage of size Large
        // that costs 20000.
        foreach (var s in ShopBuildings)
        {
            var prefab = Engine.CreatePrefab(s.key);
            var building = prefab.AddComponent<Building>();
            building.buildingName = s.name;
            building.buildingType = s.category;
            building.cageSize = s.size;
            building.buildingCost = s.cost;
            // Every building gets health, the repair indicator, FocusOnClick and a Button that
            // runs Tap. The category adds the rest: GeneratorHub only for Other (the Generator Hub
            // row), LabController for the laboratory, and a disease indicator for the four cage
            // rows. RAS is its own category, so it gets no disease icon despite its Small cage
            // size.
            prefab.AddComponent<BuildingHealth>();
            prefab.AddComponent<BuildingRepairIndicator>().indicatorPrefab = indicator;
            prefab.AddComponent<FocusOnClick>();
            if (s.category == BuildingCategory.Other) prefab.AddComponent<GeneratorHub>();
            prefab.AddComponent<Button>().onClick.AddListener(building.Tap);
            if (s.category == BuildingCategory.Laboratory) prefab.AddComponent<LabController>();
            if (s.category == BuildingCategory.Cage)
            {
                // The icon that CageDiseaseIndicator shows while the cage's fish are sick.
                var icon = Ui.Obj("DiseaseIcon", prefab.transform);
                Ui.Text(icon.transform, "Label", "Sick fish");
                icon.AddComponent<BillboardToCamera>();
                Ui.Set(prefab.AddComponent<CageDiseaseIndicator>(), "iconRoot", icon);
            }
            // Level 1 is a plain active object; levels 2 and 3 start hidden, each with an
            // UpgradeAnimation.
            building.level1Object = Ui.Obj("Level1", prefab.transform);
            building.level2Object = LevelModel(prefab.transform, "Level2");
            building.level3Object = LevelModel(prefab.transform, "Level3");

            // The buildable's objectName is the key, which BuildShop also uses as the card's name.
            var buildable = ScriptableObject.CreateInstance<BuildableGridObjectTypeSO>();
            buildable.objectName = s.key;
            buildable.prefab = prefab;
            buildables.Add(buildable);
        }

        itemPrefabs = new Dictionary<ItemKind, GameObject>();
        foreach (var i in ShopItems)
        {
            // Each item prefab is named after its ItemKind, and its description is built from its
            // name, for example "Fishnet for the farm's buildings."
            var data = Engine.CreatePrefab(i.kind.ToString()).AddComponent<ItemPrefabData>();
            data.kind = i.kind;
            data.itemName = i.name;
            data.description = i.name + " for the farm's buildings.";
            data.price = i.price;
            itemPrefabs[i.kind] = data.gameObject;
        }

        itemButtonPrefab = Engine.CreatePrefab("ItemButton");
        itemButtonPrefab.AddComponent<Button>();
        // The button's text and icon sit one level down, under a child named Image, not directly
        // on the button.
        var image = Ui.Obj("Image", itemButtonPrefab.transform).transform;
        Ui.Text(image, "ItemNameText");
        Ui.Child<Image>(image, "Icon");

        // The row for an item assigned to a building: name, icon, an unassign button, and the net
        // health slider, text and repair button.
        var row = Engine.CreatePrefab("ItemRow").AddComponent<ItemUIEntry>();
        row.itemNameText = Ui.Text(row.transform, "Name");
        row.iconImage = Ui.Child<Image>(row.transform, "Icon");
        row.unassignButton = Ui.Button(row.transform, "UnassignButton");
        row.netHealthSlider = FilledSlider(row.transform, "NetHealth");
        row.netHealthText = Ui.Text(row.transform, "NetHealthText");
        row.repairNetButton = Ui.Button(row.transform, "RepairNetButton");
        itemRowPrefab = row.gameObject;

        // The row for an item held in storage, with assign and remove buttons.
        var storageRow = Engine.CreatePrefab("StorageItemRow").AddComponent<StorageItemUIEntry>();
        storageRow.itemNameText = Ui.Text(storageRow.transform, "Name");
        storageRow.itemDescriptionText = Ui.Text(storageRow.transform, "Description");
        storageRow.itemIcon = Ui.Child<Image>(storageRow.transform, "Icon");
        storageRow.assignButton = Ui.Button(storageRow.transform, "AssignButton");
        storageRow.removeButton = Ui.Button(storageRow.transform, "RemoveButton");
        storageItemRowPrefab = storageRow.gameObject;

        // The add-item card holds only its AddButton.
        addItemCardPrefab = Engine.CreatePrefab("AddItemCard");
        Ui.Button(addItemCardPrefab.transform, "AddButton");

        var tooltip = Engine.CreatePrefab("Tooltip").AddComponent<TooltipObject>();
        tooltip.titleText = Ui.Text(tooltip.transform, "Title");
        tooltip.detailsText = Ui.Text(tooltip.transform, "Details");
        tooltipPrefab = tooltip.gameObject;

        var card = Engine.CreatePrefab("BuildingCard").AddComponent<BuildingCardUI>();
        card.nameText = Ui.Text(card.transform, "Name");
        card.detailsText = Ui.Text(card.transform, "Details");
        card.iconImage = Ui.Child<Image>(card.transform, "Icon");
        buildingCardPrefab = card.gameObject;

        // The bill row's time bar is a filled slider, like the health bars.
        var bill = Engine.CreatePrefab("BillRow").AddComponent<BillUI>();
        bill.labelText = Ui.Text(bill.transform, "Label");
        bill.amountText = Ui.Text(bill.transform, "Amount");
        bill.timeLeftLabel = Ui.Text(bill.transform, "TimeLeft");
        bill.timeBar = FilledSlider(bill.transform, "TimeBar");
        bill.payButton = Ui.Button(bill.transform, "PayButton");
        bill.billIcon = Ui.Child<Image>(bill.transform, "Icon");
        billRowPrefab = bill.gameObject;

        // The generator hub's row for one building, with assign and remove buttons.
        var generatorRow = Engine.CreatePrefab("GeneratorRow").AddComponent<GeneratorBuildingEntry>();
        generatorRow.buildingIcon = Ui.Child<Image>(generatorRow.transform, "Icon");
        generatorRow.buildingNameText = Ui.Text(generatorRow.transform, "Name");
        generatorRow.assignButton = Ui.Button(generatorRow.transform, "AssignButton");
        generatorRow.removeButton = Ui.Button(generatorRow.transform, "RemoveButton");
        generatorRowPrefab = generatorRow.gameObject;
    }

    /// <summary>
    /// Level 1 of each category is open, but a packaging unit needs a fridge and a laboratory an office at
    /// level 2 and a large cage; level 2 needs another building (packaging a fridge at level 2), level 3 two
    /// large cages. RAS follows its own rule in BuildingUnlockManager.
    /// </summary>
    static List<UnlockCondition> UnlockConditions()
    {
        var office = BuildingCategory.Office;
        var storage = BuildingCategory.Storage;
        var fridge = BuildingCategory.Fridge;
        var packaging = BuildingCategory.PackagingUnit;
        var lab = BuildingCategory.Laboratory;
        // Each Unlock call takes the target category, its level, the number of large-or-XL cages
        // required, then any required (category, level) pairs. For instance, the laboratory at
        // level 1 needs one large cage and an office at level 2, while office level 3 needs two
        // large cages and nothing else. Cage and Other appear only at level 1, and RAS has no
        // entry here.
        return new List<UnlockCondition>
        {
            Unlock(BuildingCategory.Cage, 1, 0),
            Unlock(BuildingCategory.Other, 1, 0),
            Unlock(office, 1, 0),
            Unlock(storage, 1, 0),
            Unlock(fridge, 1, 0),
            Unlock(packaging, 1, 0, (fridge, 1)),
            Unlock(lab, 1, 1, (office, 2)),
            Unlock(office, 2, 0, (storage, 1)),
            Unlock(storage, 2, 0, (office, 1)),
            Unlock(fridge, 2, 0, (storage, 1)),
            Unlock(packaging, 2, 0, (fridge, 2)),
            Unlock(lab, 2, 0, (office, 2)),
            Unlock(office, 3, 2),
            Unlock(storage, 3, 2),
            Unlock(fridge, 3, 2),
            Unlock(packaging, 3, 2),
            Unlock(lab, 3, 2),
        };
    }

    /// <summary>
    /// The condition's name joins the enum member and the level, so PackagingUnit and 2 give
    /// "PackagingUnit level 2"; when no pairs are passed, nothing is added to requiredLevels.
    /// </summary>
    static UnlockCondition Unlock(BuildingCategory target, int level, int largeCages, params (BuildingCategory category, int level)[] required)
    {
        var condition = new UnlockCondition { name = target + " level " + level, targetBuilding = target, targetLevel = level, requiredLargeOrXLargeCages = largeCages };
        // requiredLevels is added to but never created here, so UnlockCondition must already hold
        // a list.
        foreach (var r in required)
            condition.requiredLevels.Add(new UnlockCondition.LevelRequirement { category = r.category, requiredLevel = r.level });
        return condition;
    }

    /// <summary>The camera pans and zooms from touches inside the limiter's bounds; a HUD button puts it back.</summary>
    static MobileCameraController BuildCamera()
    {
        // The camera is found by the name "Main Camera" under the world root, and the controller
        // takes the Camera component from that same object.
        var cameraObject = mainWorld.Find("Main Camera").gameObject;
        cameraObject.transform.position = CameraStart;
        var controller = Ui.Add<MobileCameraController>(cameraObject);
        controller.cam = cameraObject.GetComponent<Camera>();
        var limiter = Ui.Add<CameraMovementBoundsLimiter>(cameraObject);
        // The movement limits form a square from -40 to 40 on both X and Z around the origin.
        Ui.Set(limiter, "minXZ", new Vector2(-40f, -40f));
        Ui.Set(limiter, "maxXZ", new Vector2(40f, 40f));

        var reset = Ui.Button(mainHud, "ResetCameraButton");
        // The reset button puts the camera back at CameraStart and, with resetRotation on, at
        // Euler angles (45, -90, 0).
        var resetter = Ui.Add<ResetToInitialPositionButton>(reset.gameObject);
        Ui.Set(resetter, "target", cameraObject.transform);
        Ui.Set(resetter, "resetPosition", CameraStart);
        Ui.Set(resetter, "resetRotation", true);
        Ui.Set(resetter, "resetEulerAngles", new Vector3(45f, -90f, 0f));
        reset.onClick.AddListener(resetter.ResetTargetTransform);
        return controller;
    }

    /// <summary>
    /// The shop's Buildings tab holds a card per building (choosing it puts the camera in building mode and
    /// shows the confirm buttons); its Items tab a buy button per item. Opening the shop refreshes the cards' locks.
    /// </summary>
    static void BuildShop(MobileCameraController camera)
    {
        // Two containers on the shop panel act as tabs. Items starts hidden, and each tab's
        // listener shows its own container and hides the other.
        var buildings = Ui.Obj("Buildings", shopPanel.transform);
        var items = Ui.Obj("Items", shopPanel.transform);
        items.SetActive(false);
        Ui.Button(shopPanel.transform, "BuildingsTab", () => { buildings.SetActive(true); items.SetActive(false); });
        // The Items tab button already exists on mainUi, so only its listener is added here; the
        // Buildings tab button is created here.
        mainUi.ItemsTabButtonShop.onClick.AddListener(() => { buildings.SetActive(false); items.SetActive(true); });

        var cards = new List<BuildingShopCard>();
        // Cards follow the order of buildables, which is ShopBuildings' order, and each card's
        // category comes from its prefab's Building.
        foreach (var buildable in buildables)
        {
            var prefab = buildable.prefab.GetComponent<Building>();
            var card = Ui.Child<BuildingShopCard>(buildings.transform, buildable.objectName);
            card.category = prefab.buildingType;
            Ui.Text(card.transform, "Name", prefab.buildingName);
            // N0 drops decimals and groups thousands by the current culture, so 20000 shows as
            // "20,000 coins" under a culture that groups with commas.
            Ui.Text(card.transform, "Cost", $"{prefab.buildingCost:N0} coins");
            // Choosing selects this buildable on the grid, closes the shop and switches the camera
            // into building mode; the lambda captures this iteration's buildable.
            Ui.Button(card.transform, "ChooseButton", () =>
            {
                mainGrid.SelectBuildable(buildable);
                mainUi.CloseShopUI();
                camera.SetBuildingMode(true);
            });
            // The lock is an image stretched over the card and drawn last, so while shown it takes the card's taps.
            var cover = Ui.Child<Image>(card.transform, "Lock");
            cover.rectTransform.anchorMin = Vector2.zero;
            cover.rectTransform.anchorMax = new Vector2(1f, 1f);
            card.lockOverlay = cover.gameObject;
            Ui.Text(card.lockOverlay.transform, "Label", "Locked");
            cards.Add(card);
        }
        // BuildingManager receives all eleven cards as one array, in the same order as buildables.
        var buildingManager = mainManagers.GetComponentInChildren<BuildingManager>();
        buildingManager.allShopCards = cards.ToArray();
        mainHud.Find("ShopButton").GetComponent<Button>().onClick.AddListener(buildingManager.RefreshAllShopCards);

        // Confirm and Cancel both leave building mode, and these listeners are added next to
        // whatever the buttons already do. The path BuildConfirm/Buttons must exist under the
        // canvas, or Find returns null and the next line throws.
        var confirm = mainCanvas.Find("BuildConfirm/Buttons");
        confirm.Find("ConfirmButton").GetComponent<Button>().onClick.AddListener(() => camera.SetBuildingMode(false));
        confirm.Find("CancelButton").GetComponent<Button>().onClick.AddListener(() => camera.SetBuildingMode(false));

        var itemManager = mainManagers.GetComponentInChildren<ItemManager>();
        foreach (var i in ShopItems)
        {
            var prefab = itemPrefabs[i.kind];
            // Buy buttons are named after their ItemKind, which is how the spotlight button is
            // found again below; each click buys from that kind's prefab.
            var buy = Ui.Button(items.transform, i.kind.ToString(), () => itemManager.BuyItemFromPrefab(prefab));
            Ui.Text(buy.transform, "Label", $"{i.name} ({i.price:N0} coins)");
        }
        // The spotlights' button installs the farm lights once their purchase went through.
        var lights = mainWorld.GetComponentInChildren<FarmLightsController>();
        var spotlights = items.transform.Find(ItemKind.SpotlightSystem.ToString()).GetComponent<Button>();
        // RemoveAllListeners drops the generic buy listener added in the loop (it removes only
        // listeners added from script), so a click buys exactly once, through the lambda below.
        spotlights.onClick.RemoveAllListeners();
        spotlights.onClick.AddListener(() =>
        {
            // Success is read from the item count. If there were 7 items before the buy and 8
            // after, the purchase went through and the lights activate; an unchanged count leaves
            // them off.
            int owned = itemManager.allItems.Count;
            itemManager.BuyItemFromPrefab(itemPrefabs[ItemKind.SpotlightSystem]);
            if (itemManager.allItems.Count > owned) lights.Activate();
        });
        // The lights controller gets the spotlight button as its only buy button.
        Ui.Set(lights, "buyButtons", new[] { spotlights });
    }

    /// <summary>
    /// The building panel: its general part (name, info, upgrade, health and fix, fishnet repair, temperature checks,
    /// close) and six tabs whose panels are the fish, staff, feed, items, diagnosis and reports views (each tab's
    /// Button1..6 is its Focus mark, which opening a building turns off). The items view is filled here; the fish,
    /// feed, staff and lab areas give the rest their content.
    /// </summary>
    static void BuildBuildingPanel()
    {
        // p is the main building panel; everything in it goes under a General object that starts
        // hidden.
        var p = mainBuildingPanel;
        p.generalPanel = Ui.Obj("General", p.transform);
        p.generalPanel.SetActive(false);
        var g = p.generalPanel.transform;
        p.buildingNameText = Ui.Text(g, "Name");
        p.buildingInfoText = Ui.Text(g, "Info");
        p.buildingImage = Ui.Child<Image>(g, "Image");
        // Only the upgrade and close buttons get listeners here; the fix, fishnet repair and
        // temperature buttons are only handed to the panel.
        p.upgradeButton = Ui.Button(g, "UpgradeButton", p.OnUpgradeButtonPressed);
        p.upgradeCostText = Ui.Text(g, "UpgradeCost");
        p.buildingHealthText = Ui.Text(g, "Health");
        p.buildingHealthSlider = FilledSlider(g, "HealthSlider");
        p.fixBuildingButton = Ui.Button(g, "FixButton");
        p.repairFishnetButton = Ui.Button(g, "RepairFishnetButton");
        p.repairFishnetButtonLabel = Ui.Text(p.repairFishnetButton.transform, "Label");
        p.checkTemperatureButton = Ui.Button(g, "CheckTemperatureButton");
        p.checkTemperatureButtonLabel = Ui.Text(p.checkTemperatureButton.transform, "Label");
        p.checkCageWaterTemperatureButton = Ui.Button(g, "CheckWaterTemperatureButton");
        p.checkCageWaterTemperatureButtonLabel = Ui.Text(p.checkCageWaterTemperatureButton.transform, "Label");
        p.fishnetHealthPanelRoot = Ui.Obj("FishnetHealth", g);
        p.fishnetHealthSlider = FilledSlider(p.fishnetHealthPanelRoot.transform, "Slider");
        p.fishnetHealthText = Ui.Text(p.fishnetHealthPanelRoot.transform, "Text");
        Ui.Button(g, "CloseButton", p.CloseBuilding);

        var menu = Ui.Child<TapMenuManager>(g, "Tabs");
        string[] tabs = { "Fish", "Staff", "Feed", "Items", "Diagnosis", "Reports" };
        var panels = new Transform[tabs.Length];
        var buttons = new Button[tabs.Length];
        // tab is copied inside the loop so that each lambda keeps its own name, since the for
        // loop's i is a single variable all lambdas would share. The field names are 1-based: i =
        // 0 fills Panel1 and Button1, and i = 5 fills Panel6 and Button6.
        for (int i = 0; i < tabs.Length; i++)
        {
            string tab = tabs[i];
            // The panels are children of the general panel, not of the tab menu.
            panels[i] = Ui.Obj(tab, g).transform;
            buttons[i] = Ui.Button(menu.transform, tab + "Tab", () => menu.ActivatePanels(tab));
            Ui.Text(buttons[i].transform, "Label", tab);
            Ui.Set(menu, "Panel" + (i + 1), panels[i].gameObject);
            Ui.Set(menu, "Button" + (i + 1), Ui.Obj("Focus", buttons[i].transform));
        }
        menu.menuButtons = buttons;
        menu.normalTextColor = Color.white;
        menu.selectedTextColor = Color.yellow;
        p.tapMenuManager = menu;

        // The views below take their panels by index, so the order of tabs (Fish, Staff, Feed,
        // Items, Diagnosis, Reports) must stay as it is.
        p.fishPanel = panels[0].gameObject;
        p.addFishPanel = Ui.Obj("AddFish", panels[0]);
        p.availableFishPanel = Ui.Obj("AvailableFish", panels[0]);
        p.availableFishListContainer = Ui.Obj("List", p.availableFishPanel.transform).transform;
        p.fishInfoPanel = Ui.Obj("FishInfo", panels[0]);
        p.fishInfoContainer = Ui.Obj("List", p.fishInfoPanel.transform).transform;

        p.workerPanel = panels[1].gameObject;
        p.noPersonnelPanel = Ui.Obj("NoStaff", panels[1]);
        p.personnelListPanel = Ui.Obj("StaffList", panels[1]);
        p.availablePersonnelListContainer = Ui.Obj("List", p.personnelListPanel.transform).transform;
        p.assignedPersonnelPanel = Ui.Obj("AssignedStaff", panels[1]);

        p.feedPanel = panels[2].gameObject;
        p.noFeedPanel = Ui.Obj("NoFeed", panels[2]);
        p.feedListPanel = Ui.Obj("FeedList", panels[2]);
        p.availableFeedListContainer = Ui.Obj("List", p.feedListPanel.transform).transform;
        p.assignedFeedPanel = Ui.Obj("AssignedFeed", panels[2]);

        p.ItemsPanel = panels[3].gameObject;
        p.noItemPanel = Ui.Obj("NoItem", panels[3]);
        // The no-item view carries the button that starts adding an item.
        Ui.Button(p.noItemPanel.transform, "AddItemButton", p.OnAddItemButtonPressed);
        p.itemListPanel = Ui.Obj("ItemList", panels[3]);
        p.availableItemListContainer = Ui.Obj("List", p.itemListPanel.transform).transform;
        p.assignedItemPanel = Ui.Obj("AssignedItems", panels[3]);
        // The items view gets the four row and card templates made in BuildingPrefabs, so this
        // method must run after it.
        p.availableItemButtonPrefab = itemButtonPrefab;
        p.assignedItemInfoPrefab = itemRowPrefab;
        p.storageItemInfoPrefab = storageItemRowPrefab;
        p.addItemCardPrefab = addItemCardPrefab;

        p.labDiagnosisPanel = panels[4].gameObject;
        // The diagnosis content parent is handed over by name; it is a child named Content of the
        // Diagnosis panel.
        Ui.Set(p, "diagnosisContentParent", Ui.Obj("Content", panels[4]).transform);
        p.labReportsPanel = panels[5].gameObject;
    }

    /// <summary>A level's model, hidden until the building reaches it, growing in when shown.</summary>
    static GameObject LevelModel(Transform building, string name)
    {
        var model = Ui.Obj(name, building);
        model.AddComponent<UpgradeAnimation>();
        model.SetActive(false);
        return model;
    }

    static Slider FilledSlider(Transform parent, string name)
    {
        var slider = Ui.Child<Slider>(parent, name);
        // The cast needs the Fill child to carry a RectTransform; fillRect is the part the slider
        // resizes to show its value.
        slider.fillRect = (RectTransform)Ui.Child<Image>(slider.transform, "Fill").transform;
        return slider;
    }
}

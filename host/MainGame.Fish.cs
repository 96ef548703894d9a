// MainGame_Scene's fish area as its scene file would hold it: a fish prefab per species (FishPackSimulator and
// DiseaseTracker), the shop's Fish tab (FishStoreManager with ShopFishBinder) and Feed tab (the five feeds that
// FeedManager's table names), the building panel's fish, feed, storage, fridge, packaging and RAS parts, and the
// market panel with its buyers and pending payments.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // The five feeds of FeedManager's table (growth and GHG come from it), with their price per batch of 5,000 kg.
    static readonly (string key, string name, string description, int pricePerBatch)[] ShopFeeds =
    {
        ("PremiumMarineMax", "Premium Marine Max", "Marine protein: +7% growth, 0.08 kg CO2e per kg.", 2600),
        ("InsectBoost", "InsectBoost", "Insect meal: +5% growth, 0.03 kg CO2e per kg.", 2200),
        ("HybridPro", "Hybrid Pro", "Marine and plant blend: +3% growth, 0.05 kg CO2e per kg.", 2000),
        ("EcoVeg", "EcoVeg", "Plant based: -2% growth, 0.04 kg CO2e per kg.", 1500),
        ("AlgaeOmega", "Algae Omega+", "Algae oils: normal growth, 0.02 kg CO2e per kg.", 1800),
    };

    /// <summary>
    /// Filled once by FishPrefabs: fishPrefabs has one entry per LobbySpecies name at the same
    /// index, and feedPrefabs one per ShopFeeds row at the same index. BuildFishShop reads both
    /// arrays to make the shop's cards.
    /// </summary>
    static GameObject[] fishPrefabs, feedPrefabs;
    /// <summary>
    /// Templates that FishPrefabs makes and the later build steps hand out. BuildFishViews and
    /// BuildMarket only copy them into the building panel and the market, so they must exist before
    /// those steps run.
    /// </summary>
    static GameObject fishButtonPrefab, fishCardPrefab, storageFishRowPrefab, fridgeFishRowPrefab, packagingFishRowPrefab,
        feedButtonPrefab, feedCardPrefab, marketEntryRowPrefab, buyerRowPrefab, paymentRowPrefab;

    /// <summary>
    /// The order matters. FishPrefabs must run first, because BuildFishShop loops over fishPrefabs
    /// and feedPrefabs, and BuildFishViews and BuildMarket assign templates that only FishPrefabs
    /// creates.
    /// </summary>
    static partial void BuildFishArea()
    {
        FishPrefabs();
        BuildFishShop();
        BuildFishViews();
        BuildMarket();
    }

    static void FishPrefabs()
    {
        // A repeat call returns here once the first fish prefab is still there. Unity's null check
        // also counts a destroyed object as null, so prefabs that have been destroyed are built
        // again. On an early return, the button, card and row templates from the earlier call stay
        // in use.
        if (fishPrefabs != null && fishPrefabs[0] != null) return;

        // Species i's prefab goes in slot i, so binder.fish in the shop keeps the LobbySpecies
        // order.
        fishPrefabs = new GameObject[LobbySpecies.Length];
        for (int i = 0; i < LobbySpecies.Length; i++)
        {
            var prefab = Engine.CreatePrefab(LobbySpecies[i]);
            var pack = prefab.AddComponent<FishPackSimulator>();
            pack.fishName = LobbySpecies[i];
            // The logo comes from Blank, keyed by the species name. The shop card reuses the same
            // sprite through logoSprite.
            pack.logoSprite = Blank(LobbySpecies[i]);
            pack.description = LobbySpecies[i] + " fingerlings of 5 g, ready to harvest at 4 kg.";
            // The DiseaseTracker sits on the same prefab as the pack, and the pack holds a direct
            // reference to it.
            pack.diseaseTracker = prefab.AddComponent<DiseaseTracker>();
            fishPrefabs[i] = prefab;
        }

        feedPrefabs = new GameObject[ShopFeeds.Length];
        for (int i = 0; i < ShopFeeds.Length; i++)
        {
            // Each feed prefab is created under its table key. The Feed tab later names each card
            // after the prefab's name, so these keys decide the card names.
            var data = Engine.CreatePrefab(ShopFeeds[i].key).AddComponent<FeedPrefabData>();
            data.feedName = ShopFeeds[i].name;
            data.description = ShopFeeds[i].description;
            // The price per 5,000 kg batch goes straight from ShopFeeds onto the prefab. For
            // example, EcoVeg's prefab carries 1500.
            data.pricePerBatch = ShopFeeds[i].pricePerBatch;
            feedPrefabs[i] = data.gameObject;
        }

        // A pack in the building panel's list of fish to add, and a feed in its list of feeds.
        fishButtonPrefab = ListButton("FishButton", "FishNameText", "FishCountText");
        // Adds a second Image, also named Image, inside the button's Image child, next to the two
        // labels that ListButton puts there.
        Ui.Child<Image>(fishButtonPrefab.transform.Find("Image"), "Image");
        // The feed button uses the same Image/{name}/{count} layout, with QuantityText as its
        // count label.
        feedButtonPrefab = ListButton("FeedButton", "FeedNameText", "QuantityText");

        // The cage's fish card. Each slider, its text, and the harvest and remove buttons are
        // bound to fields, so the card script can fill them for each pack.
        var card = Engine.CreatePrefab("FishCard").AddComponent<FishUIEntry>();
        var c = card.transform;
        card.fishImage = Ui.Child<Image>(c, "Image");
        card.fishNameText = Ui.Text(c, "Name");
        card.fishCountText = Ui.Text(c, "Count");
        card.fishStatsText = Ui.Text(c, "Stats");
        card.statusSlider = Ui.Child<Slider>(c, "Status");
        card.stressSlider = Ui.Child<Slider>(c, "Stress");
        card.hungerSlider = Ui.Child<Slider>(c, "Hunger");
        card.statusText = Ui.Text(c, "StatusText");
        card.stressText = Ui.Text(c, "StressText");
        card.hungerText = Ui.Text(c, "HungerText");
        card.harvestButton = Ui.Button(c, "HarvestButton");
        card.removeButton = Ui.Button(c, "RemoveButton");
        fishCardPrefab = card.gameObject;

        var storage = Engine.CreatePrefab("StorageFishRow").AddComponent<StorageFishUIEntry>();
        var s = storage.transform;
        storage.fishImage = Ui.Child<Image>(s, "Image");
        storage.fishNameText = Ui.Text(s, "Name");
        storage.fishQuantityText = Ui.Text(s, "Quantity");
        storage.daysStoredText = Ui.Text(s, "DaysStored");
        storage.infoText = Ui.Text(s, "Info");
        storage.spoilageSlider = Ui.Child<Slider>(s, "Spoilage");
        storage.spoilagePercentText = Ui.Text(s, "SpoilageText");
        // The fridge button's click goes straight to MoveToFridge and nothing keeps a reference to
        // it. The sell and waste buttons are stored as GameObjects instead.
        Ui.Button(s, "FridgeButton", storage.MoveToFridge);
        storage.sellButton = Ui.Button(s, "SellButton", storage.SellThisFish).gameObject;
        storage.wasteButton = Ui.Button(s, "WasteButton", storage.WasteThisFish).gameObject;
        storageFishRowPrefab = storage.gameObject;

        var fridge = Engine.CreatePrefab("FridgeFishRow").AddComponent<FridgeFishUIEntry>();
        var f = fridge.transform;
        fridge.fishImage = Ui.Child<Image>(f, "Image");
        fridge.fishNameText = Ui.Text(f, "Name");
        fridge.fishQuantityText = Ui.Text(f, "Quantity");
        fridge.spoilagePercentText = Ui.Text(f, "SpoilageText");
        fridge.description = Ui.Text(f, "Description");
        fridge.spoilageSlider = Ui.Child<Slider>(f, "Spoilage");
        // The package and sell buttons are wired to the row's own methods and stored as
        // GameObjects.
        fridge.packageButton = Ui.Button(f, "PackageButton", fridge.MoveToPackaging).gameObject;
        fridge.sellButton = Ui.Button(f, "SellButton", fridge.SellFish).gameObject;
        fridgeFishRowPrefab = fridge.gameObject;

        var packaging = Engine.CreatePrefab("PackagingFishRow").AddComponent<PackagingFishUIEntry>();
        var p = packaging.transform;
        packaging.fishImage = Ui.Child<Image>(p, "Image");
        packaging.fishNameText = Ui.Text(p, "Name");
        packaging.Description = Ui.Text(p, "Description");
        packaging.packagingProgressText = Ui.Text(p, "Progress");
        packaging.packagingProgressSlider = Ui.Child<Slider>(p, "ProgressSlider");
        // None of the packaging buttons is given a listener here; they are only bound to the row's
        // fields.
        packaging.moveToFridgeButton = Ui.Button(p, "MoveToFridgeButton");
        packaging.wholeButton = Ui.Button(p, "WholeButton");
        // The whole-fish icon is a child of WholeButton, not of the row.
        packaging.wholeButtonFishIcon = Ui.Child<Image>(packaging.wholeButton.transform, "Icon");
        packaging.filletsButton = Ui.Button(p, "FilletsButton");
        packaging.cannedButton = Ui.Button(p, "CannedButton");
        packagingFishRowPrefab = packaging.gameObject;

        var feed = Engine.CreatePrefab("FeedCard").AddComponent<FeedUIEntry>();
        var e = feed.transform;
        feed.feedNameText = Ui.Text(e, "Name");
        feed.feedInfoText = Ui.Text(e, "Info");
        feed.totalAmountText = Ui.Text(e, "Total");
        feed.dailyAmountText = Ui.Text(e, "Daily");
        feed.optimalRangeText = Ui.Text(e, "Optimal");
        feed.remainingQuantitySlider = Ui.Child<Slider>(e, "Remaining");
        feed.dailyAmountSlider = Ui.Child<Slider>(e, "DailyAmount");
        // The optimal pin is a child of the daily-amount slider, so it moves and scales with that
        // slider.
        feed.optimalPinImage = Ui.Child<Image>(feed.dailyAmountSlider.transform, "OptimalPin");
        feed.removeFeedButton = Ui.Button(e, "RemoveButton");
        feedCardPrefab = feed.gameObject;

        // The market's rows: a Button and a label each; a pending payment's row is a Slider.
        marketEntryRowPrefab = Engine.CreatePrefab("EntryRow");
        // The entry and buyer rows have the same layout, a Button on the root and a Label child.
        // They are separate prefabs with different names.
        Ui.Add<Button>(marketEntryRowPrefab);
        Ui.Text(marketEntryRowPrefab.transform, "Label");
        buyerRowPrefab = Engine.CreatePrefab("BuyerRow");
        Ui.Add<Button>(buyerRowPrefab);
        Ui.Text(buyerRowPrefab.transform, "Label");
        paymentRowPrefab = Engine.CreatePrefab("PaymentRow");
        // A payment row carries a Slider on its root instead of a Button.
        Ui.Add<Slider>(paymentRowPrefab);
        Ui.Text(paymentRowPrefab.transform, "Label");
    }

    /// <summary>A list button as the building panel reads it: Image/{name} and Image/{count}.</summary>
    static GameObject ListButton(string prefabName, string nameText, string countText)
    {
        // Builds the Button, then an Image child, then both labels under that Image. The result
        // matches the Image/{name} and Image/{count} paths.
        var prefab = Engine.CreatePrefab(prefabName);
        Ui.Add<Button>(prefab);
        var image = Ui.Child<Image>(prefab.transform, "Image").transform;
        Ui.Text(image, nameText);
        Ui.Text(image, countText);
        return prefab;
    }

    /// <summary>
    /// The shop's Fish tab sells fingerlings of the session's species (ShopFishBinder picks it), its Feed tab the
    /// five feeds for one amount; the four tabs show one panel at a time.
    /// </summary>
    static void BuildFishShop()
    {
        // The Fish and Feed panels are added under the same shop panel as the existing Buildings
        // and Items panels.
        var shop = shopPanel.transform;
        var fish = Ui.Obj("Fish", shop);
        var f = fish.transform;
        var store = Ui.Add<FishStoreManager>(fish);
        // The fish parent is looked up by name under mainWorld. Transform.Find returns null if no
        // child called Fish exists.
        store.fishParent = mainWorld.Find("Fish");
        store.quantitySlider = Ui.Child<Slider>(f, "Quantity");
        store.quantityLabel = Ui.Text(f, "QuantityLabel");
        store.priceLabel = Ui.Text(f, "Price");
        store.notEnoughLabel = Ui.Text(f, "NotEnough", "Not enough coins");
        // The store gets an array of buy buttons, but only one is created.
        store.buyButtons = new[] { Ui.Button(f, "BuyButton") };
        // Registers the store with mainUi so other HUD code can reach it.
        mainUi.fishStoreManager = store;

        var binder = Ui.Add<ShopFishBinder>(fish);
        binder.store = store;
        binder.cardName = Ui.Text(f, "Name");
        binder.cardImage = Ui.Child<Image>(f, "Image");
        binder.infoButton = Ui.Button(f, "InfoButton");
        // binder.fish has the same length and order as fishPrefabs, so entry i describes species
        // i.
        binder.fish = new ShopFishBinder.FishDef[fishPrefabs.Length];
        for (int i = 0; i < fishPrefabs.Length; i++)
        {
            var pack = fishPrefabs[i].GetComponent<FishPackSimulator>();
            // One info popup per species, holding the pack's description. The info variable is
            // declared inside the loop body, so each close button hides only its own popup.
            var info = Ui.Obj(pack.fishName + " Info", f);
            Ui.Text(info.transform, "Text", pack.description);
            Ui.Button(info.transform, "CloseButton", () => info.SetActive(false));
            // Popups start hidden until something activates them.
            info.SetActive(false);
            // id and displayName are both the species name.
            binder.fish[i] = new ShopFishBinder.FishDef
            {
                id = pack.fishName,
                displayName = pack.fishName,
                image = pack.logoSprite,
                prefab = fishPrefabs[i],
                infoPopup = info
            };
        }

        var feed = Ui.Obj("Feed", shop);
        var feedShop = Ui.Add<FeedShopGlobalController>(feed);
        feedShop.amountSlider = Ui.Child<Slider>(feed.transform, "Amount");
        feedShop.amountText = Ui.Text(feed.transform, "AmountText");
        foreach (var prefab in feedPrefabs)
        {
            // Adds one buy card per feed prefab and links it to that prefab through
            // feedPrefabWithData.
            var card = Ui.Child<FeedShopCardUI>(feed.transform, prefab.name);
            card.feedPrefabWithData = prefab;
            card.nameText = Ui.Text(card.transform, "Name");
            card.descText = Ui.Text(card.transform, "Description");
            card.unitPriceText = Ui.Text(card.transform, "UnitPrice");
            card.totalPriceText = Ui.Text(card.transform, "TotalPrice");
            card.buyButton = Ui.Button(card.transform, "BuyButton");
        }

        // Buildings and Items are found by name, so they must already be under the shop panel when
        // this runs. Otherwise .gameObject fails on a null Transform.
        var panels = new[] { shop.Find("Buildings").gameObject, shop.Find("Items").gameObject, fish, feed };
        // Turns on only the chosen panel and turns off the other three. For example, Show(feed)
        // hides Buildings, Items and Fish.
        void Show(GameObject panel)
        {
            foreach (var other in panels) other.SetActive(other == panel);
        }
        // Only the new Fish and Feed panels are hidden at start. Buildings and Items keep whatever
        // state they already had.
        fish.SetActive(false);
        feed.SetActive(false);
        // The Buildings tab button must already exist. The Items tab button comes from mainUi,
        // while the Fish and Feed tab buttons are created here.
        shop.Find("BuildingsTab").GetComponent<Button>().onClick.AddListener(() => Show(panels[0]));
        mainUi.ItemsTabButtonShop.onClick.AddListener(() => Show(panels[1]));
        Ui.Button(shop, "FishTab", () => Show(fish));
        Ui.Button(shop, "FeedTab", () => Show(feed));
    }

    /// <summary>The building panel's fish and feed parts: add buttons, list rows, cards and the RAS tank buttons.</summary>
    static void BuildFishViews()
    {
        var p = mainBuildingPanel;
        // The add-fish button goes in addFishPanel and calls the building panel's own handler.
        p.addFishButton = Ui.Button(p.addFishPanel.transform, "AddFishButton", p.OnAddFishButtonPressed);
        p.availableFishButtonPrefab = fishButtonPrefab;
        p.cageFishInfoPrefab = fishCardPrefab;
        p.storageFishInfoPrefab = storageFishRowPrefab;
        p.fridgeFishInfoPrefab = fridgeFishRowPrefab;
        p.packagingFishInfoPrefab = packagingFishRowPrefab;

        // The add-feed button sits in the panel shown when a building has no feed.
        Ui.Button(p.noFeedPanel.transform, "AddFeedButton", p.OnAddFeedButtonPressed);
        p.availableFeedButtonPrefab = feedButtonPrefab;
        p.assignedFeedInfoPrefab = feedCardPrefab;

        // The RAS navigation (previous, next and index label) is a new child of the general panel.
        p.rasNavPanel = Ui.Obj("RASNav", p.generalPanel.transform);
        p.rasPrevButton = Ui.Button(p.rasNavPanel.transform, "PrevButton");
        p.rasNextButton = Ui.Button(p.rasNavPanel.transform, "NextButton");
        p.rasIndexText = Ui.Text(p.rasNavPanel.transform, "Index");
    }

    /// <summary>The market panel lists the lots and the chosen lot's buyers, and the pending payments below them.</summary>
    static void BuildMarket()
    {
        var m = marketPanel.transform;
        // GetComponentInChildren returns the first MarketManager under mainManagers, or null if
        // there is none.
        var market = mainManagers.GetComponentInChildren<MarketManager>();
        // Ui.Set receives each field's name as a string, so these names must match the manager's
        // fields exactly.
        Ui.Set(market, "entryListContainer", Ui.Obj("Entries", m).transform);
        Ui.Set(market, "entryRowPrefab", marketEntryRowPrefab);
        Ui.Set(market, "buyerListContainer", Ui.Obj("Buyers", m).transform);
        Ui.Set(market, "buyerRowPrefab", buyerRowPrefab);

        // The payments list shares the market panel with the entries and buyers lists.
        var payments = mainManagers.GetComponentInChildren<DelayedPaymentManager>();
        Ui.Set(payments, "paymentListContainer", Ui.Obj("Payments", m).transform);
        Ui.Set(payments, "paymentRowPrefab", paymentRowPrefab);
    }
}

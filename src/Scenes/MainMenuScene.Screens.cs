/*
 * Builds the rest of the main menu's screens as node trees. Each Build*Root method makes a
 * MenuScreen root (created with its active flag false) under the given parent and adds the
 * screen's controller component. It fills the controller's fields, wires buttons by message name,
 * sets a field on the MainMenu where the menu keeps that controller, and returns the root. Three
 * static fields carry objects from one builder to another. BuildStoreRoot must run before
 * BuildMusicRoot, and BuildStoreMenuManager must run after both the store and energy shop
 * builders; it then clears all three fields.
 */
using UnityEngine;

/// <summary>
/// The main menu's other screens: store (gem packs, items, power-up upgrades, energy), mode selection,
/// settings, music store, info and credits, gifts, fan pack, force quit, special ad, matchmaking, energy
/// shop and the Eshantion gift.
/// </summary>
public static partial class MainMenuScene
{
    /// <summary>
    /// Set by BuildStoreRoot, then read by BuildMusicRoot (to link the music list) and
    /// BuildStoreMenuManager. Either would throw a NullReferenceException if it ran first.
    /// </summary>
    static StoreMenu _storeMenu;
    /// <summary>
    /// Set by BuildEnergyShopRoot and handed to the store manager, which clears it afterwards.
    /// </summary>
    static EnergyShopMenu _energyShopMenu;
    /// <summary>
    /// Set by BuildMusicRoot to the music list it builds; the same list is given to both the
    /// MusicStore and the store.
    /// </summary>
    static ScrollArea _musicScrollArea;

    /// <summary>
    /// The store: tab buttons (each opens its page; the toggles under them, one per StoreMenu.Page up to
    /// Xchange, show the selected tab), the pages, the not-enough-money dialogue and the back button.
    /// Gem packs are billed; items are bought with gems; upgrades are the power-up tiles; the fuel page's
    /// buttons open the energy shop.
    /// </summary>
    static GameObject BuildStoreRoot(MainMenu menu, Transform parent)
    {
        // The root is the screen the main menu switches. The StoreMenu controller sits one level
        // below it, and its MenuRoot is a separate panel with its own background that holds the
        // tabs, pages and dialogue.
        var root = MenuScreen("StoreMenu", parent);
        var store = SceneKit.Node<StoreMenu>("Store", root.transform);
        _storeMenu = store;
        var go = store.gameObject;
        store.MenuRoot = SceneKit.Node("StorePanel", store.transform);
        SceneKit.Sprite("Background", store.MenuRoot.transform);
        var panel = store.MenuRoot.transform;

        // The tab group's ToggleBtns gets the toggle child of each tab, not the tab's button. The
        // seven tabs are listed in the same order as the seven PageGameObjects entries further
        // down.
        var tabs = SceneKit.Node<tk2dUIToggleButtonGroup>("StoreTabs", panel);
        store.ToggleButtonGroup = tabs;
        // The music and hub tabs get a null method, so StoreTab makes them plain nodes with no
        // click.
        tabs.ToggleBtns = new[]
        {
            StoreTab("StoreTabGems", tabs.transform, store, "OnGoldPageSelected"),
            StoreTab("StoreTabItems", tabs.transform, store, "OnItemPageSelected"),
            StoreTab("StoreTabUpgrade", tabs.transform, store, "OnUpgradePageSelected"),
            StoreTab("StoreTabMusic", tabs.transform, null, null),
            StoreTab("StoreTabFuel", tabs.transform, store, "OnFuelPageSelected"),
            StoreTab("StoreTabHub", tabs.transform, null, null),
            StoreTab("StoreTabXchange", tabs.transform, store, "OnXchangePageSelected")
        };

        var gems = MenuScreen("GemsPage", panel);
        // The gem page's root also gets a tk2dUIItem of its own, which the store keeps as
        // GemPageRootUiItem.
        store.GemPageRootUiItem = gems.AddComponent<tk2dUIItem>();
        // Six packs give buttons GemPack1Button to GemPack6Button, since the name uses i + 1. Each
        // is billed, and its click sends OnPurchaseProduct to the store's object. These buttons
        // are not stored in any field.
        var packs = new[] { InAppProduct.TGMW2_Pack1, InAppProduct.TGMW2_Pack2, InAppProduct.TGMW2_Pack3, InAppProduct.TGMW2_Pack4, InAppProduct.TGMW2_Pack5, InAppProduct.TGMW2_Pack6 };
        for (var i = 0; i < packs.Length; i++)
            PurchaseButton("GemPack" + (i + 1) + "Button", gems.transform, packs[i], PurchaseType.Bill, go, "OnPurchaseProduct");

        var items = MenuScreen("ItemsPage", panel);
        // Unlike the gem packs, the five item buttons are kept in ItemPurchaseButtons. They are
        // paid in gold and report to the same OnPurchaseProduct handler.
        store.ItemPurchaseButtons = new[]
        {
            PurchaseButton("Item2xCoinButton", items.transform, InAppProduct.TGMW2_2xCoin, PurchaseType.Gold, go, "OnPurchaseProduct"),
            PurchaseButton("Item2xLifeButton", items.transform, InAppProduct.TGMW2_2xLife, PurchaseType.Gold, go, "OnPurchaseProduct"),
            PurchaseButton("Item2xRecordButton", items.transform, InAppProduct.TGMW2_2xRecord, PurchaseType.Gold, go, "OnPurchaseProduct"),
            PurchaseButton("Item2xSkillButton", items.transform, InAppProduct.TGMW2_2xSkill, PurchaseType.Gold, go, "OnPurchaseProduct"),
            PurchaseButton("ItemAllBoostersButton", items.transform, InAppProduct.TGMW2_AllItems, PurchaseType.Gold, go, "OnPurchaseProduct")
        };

        var upgrades = MenuScreen("UpgradePage", panel);
        store.UpgradeItemMenu = BuildItemUpgradeMenu(upgrades.transform);
        // Set to an empty array rather than left null; the upgrade tiles are held by
        // UpgradeItemMenu instead.
        store.ItemUpgradeUis = new ItemUpgradeUIGroup[0];

        // Left empty here; BuildMusicRoot builds the song list under its own screen and links it
        // to the store.
        var music = MenuScreen("MusicPage", panel);

        var fuel = MenuScreen("FuelPage", panel);
        // Both fuel buttons carry InAppProduct.None. Their clicks go to the MainMenu's
        // OnEnergyButtonsPress, not to the store.
        store.FuelRefillButton = PurchaseButton("FuelRefillButton", fuel.transform, InAppProduct.None, PurchaseType.Gold, menu.gameObject, "OnEnergyButtonsPress");
        store.FuelSizeButton = PurchaseButton("FuelSizeButton", fuel.transform, InAppProduct.None, PurchaseType.Gold, menu.gameObject, "OnEnergyButtonsPress");
        // EnergyGoldPriceText is the refill button's own "PriceText" child, which PurchaseButton
        // always creates. The Find depends on that name; the other five texts are new nodes on the
        // fuel page.
        store.ItemPageInfos = new StoreMenu.ItemPageInfo
        {
            EnergyTimeText = SceneKit.Text("EnergyTimeText", fuel.transform),
            EnergyGoldPriceText = store.FuelRefillButton.transform.Find("PriceText").GetComponent<tk2dTextMesh>(),
            NitroCashPriceText = SceneKit.Text("NitroCashPriceText", fuel.transform),
            NitroCountText = SceneKit.Text("NitroCountText", fuel.transform),
            SwitchGoldPriceText = SceneKit.Text("SwitchGoldPriceText", fuel.transform),
            SwitchCountText = SceneKit.Text("SwitchCountText", fuel.transform)
        };

        var hub = MenuScreen("HubPage", panel);
        var xchange = MenuScreen("XchangePage", panel);
        // Maps each page value to its page object. The gem page is entered under Page.Switch.
        store.PageGameObjects = new[]
        {
            new StoreMenu.PageGameObject { Page = StoreMenu.Page.Switch, PageObject = gems },
            new StoreMenu.PageGameObject { Page = StoreMenu.Page.Item, PageObject = items },
            new StoreMenu.PageGameObject { Page = StoreMenu.Page.Upgrade, PageObject = upgrades },
            new StoreMenu.PageGameObject { Page = StoreMenu.Page.Music, PageObject = music },
            new StoreMenu.PageGameObject { Page = StoreMenu.Page.Fuel, PageObject = fuel },
            new StoreMenu.PageGameObject { Page = StoreMenu.Page.Hub, PageObject = hub },
            new StoreMenu.PageGameObject { Page = StoreMenu.Page.Xchange, PageObject = xchange }
        };

        // The dialogue starts inactive. Its close button sends OnNotEnoughDialogueClose back to
        // the store.
        store.NotEnoughMoneyDialogue = SceneKit.Node("NotEnoughMoneyDialogue", panel, false);
        SceneKit.Sprite("Background", store.NotEnoughMoneyDialogue.transform);
        store.NotEnoughText = SceneKit.Text("NotEnoughText", store.NotEnoughMoneyDialogue.transform);
        Btn("NotEnoughCloseButton", store.NotEnoughMoneyDialogue.transform, store, "OnNotEnoughDialogueClose");

        // The back button hangs off the screen root rather than the store panel, and messages the
        // MainMenu.
        Btn("StoreBackButton", root.transform, menu, "OnBackButtonPressed");
        return root;
    }

    /// <summary>A store tab: a button that opens its page (none for a page the store cannot open from a tab)
    /// and under it the group's toggle, which has no item of its own and so only shows the selection.</summary>
    static tk2dUIToggleButton StoreTab(string name, Transform tabs, StoreMenu store, string method)
    {
        // With a null method the tab is a bare node, so nothing opens a page from it. Otherwise it
        // is a Btn whose click sends the method to the store.
        var tab = method == null ? SceneKit.Node(name, tabs) : Btn(name, tabs, store, method).gameObject;
        // The toggle is a child named "Toggle" under the tab. This toggle is what the method
        // returns to the group.
        return SceneKit.Node<tk2dUIToggleButton>("Toggle", tab.transform);
    }

    /// <summary>The power-up upgrades: one tile per upgradable item with its price, buy button, level dots
    /// and the graphic shown at the top level.</summary>
    static ItemUpgradeMenu BuildItemUpgradeMenu(Transform page)
    {
        var upgradeMenu = SceneKit.Node<ItemUpgradeMenu>("ItemUpgradeMenu", page);
        // The upgrades array fixes both the number of tiles (five) and their order in
        // UpgradeTiles.
        var types = new[] { InAppProduct.UpgradeNitro, InAppProduct.UpgradeInvincibility, InAppProduct.UpgradeDistanceBooster, InAppProduct.UpgradePoliceTransform, InAppProduct.UpgradeRoller };
        upgradeMenu.UpgradeTiles = new ItemUpgradeTile[types.Length];
        for (var i = 0; i < types.Length; i++)
        {
            // Names come from the enum value's text, for example "UpgradeNitroTile" with an
            // "UpgradeNitroButton" inside it.
            var tile = SceneKit.Node<ItemUpgradeTile>(types[i] + "Tile", upgradeMenu.transform);
            tile.UpgradeType = types[i];
            // The buy button messages its own tile, so each tile handles OnUpgradePressed for its
            // own UpgradeType.
            var buy = Btn(types[i] + "Button", tile.transform, tile, "OnUpgradePressed");
            tile.PurchaseButtonRoot = buy.gameObject;
            tile.PriceText = SceneKit.Text("PriceText", buy.transform);
            tile.UpgradeCompleteGraphic = SceneKit.Sprite("UpgradeComplete", tile.transform, "Upgrade_Complete").gameObject;
            // The top-level graphic starts hidden.
            tile.UpgradeCompleteGraphic.SetActive(false);
            // Five dots are built per tile, named LevelDot1 to LevelDot5, and all start with the
            // "dot_fill" sprite.
            tile.LevelDots = new GameObject[5];
            for (var d = 0; d < 5; d++) tile.LevelDots[d] = SceneKit.Sprite("LevelDot" + (d + 1), tile.transform, "dot_fill").gameObject;
            upgradeMenu.UpgradeTiles[i] = tile;
        }
        return upgradeMenu;
    }

    /// <summary>
    /// Mode selection: the hub (endless, single-player levels, online), the level pages (12 level buttons,
    /// previous/next page and the page dots) and the back button.
    /// </summary>
    static GameObject BuildModeSelectionRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("ModeSelection", parent);
        var modes = SceneKit.Node<ModeSelectionMenu>("Modes", root.transform);
        // The MainMenu keeps this controller, like the settings, info, gift, matchmaking, special
        // ad and energy shop builders below do for theirs.
        menu.ModeSelectionMenu = modes;
        // Back goes to the controller's BackToPrevious rather than the MainMenu's back handler, as
        // in the info and gift screens.
        Btn("ModeBackButton", modes.transform, modes, "BackToPrevious");

        var hub = MenuScreen("MainHub", modes.transform);
        Btn("EndlessModeButton", hub.transform, modes, "OnEndlessModeSelected");
        Btn("LevelModeButton", hub.transform, modes, "OnLevelSelectionMenu");
        Btn("OnlineModeButton", hub.transform, modes, "OnNetModeSelected");

        var levels = MenuScreen("LevelSelection", modes.transform);
        // The list is filled in page order. Each button's text is its 1-based number, so i = 0
        // gives "LevelButton1" showing "1" and i = 11 gives "LevelButton12" showing "12".
        modes.LevelButtons = new System.Collections.Generic.List<LevelSelectionButton>();
        for (var i = 0; i < 12; i++)
        {
            var item = SceneKit.Node<tk2dUIItem>("LevelButton" + (i + 1), levels.transform);
            var level = item.gameObject.AddComponent<LevelSelectionButton>();
            // These buttons get no click target here; only their item, background and number text
            // are wired.
            level.Button = item;
            level.ButtonBackground = SceneKit.Sprite("Background", item.transform, "box");
            level.LevelNumberText = SceneKit.Text("LevelNumberText", item.transform, (i + 1).ToString());
            modes.LevelButtons.Add(level);
        }
        Btn("LevelPagePreviousButton", levels.transform, modes, "OnLevelPageToPrevious");
        Btn("LevelPageNextButton", levels.transform, modes, "OnLevelPageToNext");
        // Three page dots, all starting on the "dot_empty" sprite.
        modes.LevelPageIndicators = new tk2dSprite[3];
        for (var i = 0; i < modes.LevelPageIndicators.Length; i++)
            modes.LevelPageIndicators[i] = SceneKit.Sprite("PageDot" + (i + 1), levels.transform, "dot_empty");

        // An empty screen with only its background.
        MenuScreen("Multiplayer", modes.transform);
        return root;
    }

    /// <summary>Settings: sound, music, tutorial and swipe toggles (on as a new profile has them), restore
    /// purchases and back.</summary>
    static GameObject BuildSettingRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("Setting", parent);
        var setting = SceneKit.Node<SettingMenu>("SettingMenu", root.transform);
        menu.SettingMenu = setting;
        var go = setting.gameObject;
        // All four toggles send OnTogglePress to the settings object. Sound, music and swipe start
        // on; the tutorial toggle starts off.
        setting.FxToggle = SceneKit.Toggle("FxToggle", setting.transform, go, "OnTogglePress", true);
        setting.MusicToggle = SceneKit.Toggle("MusicToggle", setting.transform, go, "OnTogglePress", true);
        setting.ShowTutorialToggle = SceneKit.Toggle("TutorialToggle", setting.transform, go, "OnTogglePress", false);
        setting.SwipeControlToggle = SceneKit.Toggle("SwipeControlToggle", setting.transform, go, "OnTogglePress", true);
        Btn("RestorePurchasesButton", setting.transform, setting, "OnRestorePurchases");
        Btn("SettingBackButton", root.transform, menu, "OnBackButtonPressed");
        return root;
    }

    /// <summary>The music store: one row per song (catalogue, then the songs of owned cars).</summary>
    static GameObject BuildMusicRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("Music", parent);
        var store = SceneKit.Node<MusicStore>("MusicStore", root.transform);
        // MusicRowPrefab registers the row prefab on first use and returns the registered one
        // afterwards. Passing true makes a vertical list with a 6 by 6 boundary box.
        store.MusicScrollArea = _musicScrollArea = Scroll("MusicList", store.transform, MusicRowPrefab(), true);
        Btn("MusicBackButton", root.transform, menu, "OnBackButtonPressed");
        // This line needs _storeMenu from BuildStoreRoot.
        _storeMenu.MusicScrollArea = _musicScrollArea;
        return root;
    }

    /// <summary>Info: the hub (credits, other games), the about page, the scrolling credits and back.</summary>
    static GameObject BuildInfoRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("Info", parent);
        var info = SceneKit.Node<InfoMenu>("InfoMenu", root.transform);
        menu.InfoMenu = info;
        Btn("InfoBackButton", info.transform, info, "BackToPrevious");

        var hub = MenuScreen("Hub", info.transform);
        Btn("CreditButton", hub.transform, info, "OnCreditPressed");
        Btn("OtherGamesButton", hub.transform, info, "OnOtherGamesPressed");
        MenuScreen("OtherGames", info.transform);
        MenuScreen("About", info.transform);

        var creditPage = MenuScreen("Credit", info.transform);
        var credit = SceneKit.Node<CreditMenu>("CreditMenu", creditPage.transform);
        info.CreditMenu = credit;
        credit.MenuCamera = _camera;
        // The window box is 8 by 6 and the content box 8 by 12, so the content is 6 units taller
        // than the window it scrolls in.
        var window = credit.gameObject.AddComponent<BoxCollider>();
        window.size = new Vector3(8, 6, 1);
        credit.WindowCollider = window;
        var content = SceneKit.Node<BoxCollider>("CreditContent", credit.transform);
        content.size = new Vector3(8, 12, 1);
        credit.ScrollRoot = content.transform;
        // The credits text is the single child of the scroll root.
        SceneKit.Text("CreditText", content.transform, "Credits");
        return root;
    }

    /// <summary>Gifts: the hub (rate gift, daily gift and ad gift, each with its on and off state) and the
    /// daily gift page that gives its gift as it opens.</summary>
    static GameObject BuildGiftRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("GiftMenu", parent);
        var gifts = SceneKit.Node<GiftMenu>("Gifts", root.transform);
        menu.GiftMenu = gifts;
        Btn("GiftBackButton", gifts.transform, gifts, "BackToPrevious");

        var hub = MenuScreen("Hub", gifts.transform);
        // The rate gift is not made with Btn. Its click is sent to its own object's
        // GiftButton.OnPress, so the button itself handles the gift.
        var rateItem = SceneKit.Node<tk2dUIItem>("RateGiftButton", hub.transform);
        var rate = rateItem.gameObject.AddComponent<GiftButton>();
        rateItem.sendMessageTarget = rate.gameObject;
        rateItem.SendMessageOnClickMethodName = "OnPress";
        rate.GiftType = GiftType.Bazaar;
        // The rate gift is set to type Bazaar with 5 gems; it is the only entry in GiftButtons.
        rate.GemGiveAway = 5;
        rate.DoneGraphic = SceneKit.Sprite("DoneGraphic", rate.transform, "Tick").gameObject;
        gifts.GiftButtons = new[] { rate };
        // The daily and ad gift buttons start inactive, while their "Gift_Off" sprites start
        // shown.
        gifts.DailyGiftButtonOn = Btn("DailyGiftButton", hub.transform, gifts, "OnDailyGiftPress", false).gameObject;
        gifts.DailyGiftButtonOff = SceneKit.Sprite("DailyGiftOff", hub.transform, "Gift_Off").gameObject;
        gifts.AdPlayGiftButtonOn = Btn("AdGiftButton", hub.transform, gifts, "OnAdPlayPress", false).gameObject;
        gifts.AdPlayGiftButtonOff = SceneKit.Sprite("AdGiftOff", hub.transform, "Gift_Off").gameObject;

        var daily = MenuScreen("DailyGift", gifts.transform);
        gifts.DailyGiftMenu = GiftPanel("DailyGiftPanel", daily.transform);
        return root;
    }

    /// <summary>A gift reveal: amount, gem or coin icon and the "gift" animation.</summary>
    static GiftDaily GiftPanel(string name, Transform parent)
    {
        var gift = SceneKit.Node<GiftDaily>(name, parent);
        // Icon names are stored as strings, not sprites; the one GiftSprite shows either the gem
        // or the coin icon.
        gift.GemIconName = "Gem_Icon";
        gift.CoinIconName = "Coin_Icon";
        gift.GiftAmountText = SceneKit.Text("GiftAmountText", gift.transform);
        gift.GiftSprite = SceneKit.Sprite("GiftSprite", gift.transform);
        // Animation adds one clip named "gift", one second long, and makes it the default clip.
        gift.Animation = Animation(gift.gameObject, "gift");
        return gift;
    }

    static GameObject BuildFanItemRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("FanItem", parent);
        var page = SceneKit.Node<FanItemPage>("FanItemPage", root.transform);
        // The fan pack is billed, and its click sends OnPurchaseProduct to the fan page rather
        // than the store.
        PurchaseButton("FanItemBuyButton", page.transform, InAppProduct.TGMW2_Fans_Pack1, PurchaseType.Bill, page.gameObject, "OnPurchaseProduct");
        Btn("FanItemBackButton", root.transform, menu, "OnBackButtonPressed");
        return root;
    }

    static GameObject BuildForceQuitRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("ForceQuit", parent);
        // The screen's only control is the exit button, which messages the MainMenu.
        Btn("ForceQuitExitButton", root.transform, menu, "OnExitSelected");
        return root;
    }

    static GameObject BuildSpecialAdRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("SpecialAd", parent);
        var screen = SceneKit.Node<SpecialAdScreen>("SpecialAdScreen", root.transform);
        menu.SpecialAdScreen = screen;
        // Renderer makes a new Material from "Unlit/Texture" for this node. The screen keeps that
        // material to set its image.
        screen.ImageMaterial = Renderer(SceneKit.Node("SpecialAdImage", screen.transform), "Unlit/Texture").sharedMaterial;
        Btn("SpecialAdNowButton", screen.transform, screen, "OnNowPress");
        Btn("SpecialAdLaterButton", screen.transform, screen, "OnLaterPress");
        Btn("SpecialAdNeverButton", screen.transform, screen, "OnNeverPress");
        return root;
    }

    /// <summary>Matchmaking: the player's card, the wait for a rival, the rival's card and cancel.</summary>
    static GameObject BuildMatchMakeRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("MatchMake", parent);
        var match = SceneKit.Node<MatchMakeMenu>("MatchMakeMenu", root.transform);
        menu.MatchMakeMenu = match;
        match.PlayerNameText = SceneKit.Text("PlayerNameText", match.transform);
        match.PlayerWinRateText = SceneKit.Text("PlayerWinRateText", match.transform);
        match.PlayerRankText = SceneKit.Text("PlayerRankText", match.transform);
        match.WaitingGroup = SceneKit.Node("WaitingGroup", match.transform);
        SceneKit.Sprite("WaitingIcon", match.WaitingGroup.transform, "Waiting");
        // The rival group starts hidden while the waiting group starts shown.
        match.RivalGroup = SceneKit.Node("RivalGroup", match.transform, false);
        match.RivalNameText = SceneKit.Text("RivalNameText", match.RivalGroup.transform);
        match.RivalWinRateText = SceneKit.Text("RivalWinRateText", match.RivalGroup.transform);
        match.RivalRankText = SceneKit.Text("RivalRankText", match.RivalGroup.transform);
        Btn("MatchMakeCancelButton", match.transform, match, "OnCancelPressed");
        return root;
    }

    /// <summary>The energy shop: refill (with the time to the next unit), size upgrade, the video energy and back.</summary>
    static GameObject BuildEnergyShopRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("EnergyShop", parent);
        var shop = SceneKit.Node<EnergyShopMenu>("EnergyShopMenu", root.transform);
        // The same shop goes to both the static field (for BuildStoreMenuManager) and the
        // MainMenu.
        _energyShopMenu = menu.EnergyShopMenu = shop;
        shop.NextTimeFillGroup = SceneKit.Node("NextTimeFillGroup", shop.transform);
        shop.NextFillTimeText = SceneKit.Text("NextFillTimeText", shop.NextTimeFillGroup.transform);
        shop.FillButton = EnergyItem("EnergyFillButton", shop, "OnFillEnergyPressed");
        shop.SizeUpgradeButton = EnergyItem("EnergySizeButton", shop, "OnUpgradeSizePressed");
        shop.VideoEnergyGroup = SceneKit.Node("VideoEnergyGroup", shop.transform);
        shop.VideoActive = Btn("EnergyVideoButton", shop.VideoEnergyGroup.transform, shop, "OnVideoEnergyPressed").gameObject;
        // The video button and its "Video_Off" sprite are both active when built.
        shop.VideoDisable = SceneKit.Sprite("EnergyVideoOff", shop.VideoEnergyGroup.transform, "Video_Off").gameObject;
        Btn("EnergyBackButton", root.transform, menu, "OnBackButtonPressed");
        return root;
    }

    static EnergyShopMenu.EnergyItemButton EnergyItem(string name, EnergyShopMenu shop, string method)
    {
        // Each item's click goes to the shop. Its price text sits in a PriceGroup under the
        // button, and it has its own energy gauge with MaxEnergySize divider lines.
        var button = Btn(name, shop.transform, shop, method);
        var priceGroup = SceneKit.Node("PriceGroup", button.transform);
        return new EnergyShopMenu.EnergyItemButton
        {
            Button = button,
            PriceGroup = priceGroup,
            PriceText = SceneKit.Text("PriceText", priceGroup.transform),
            EnergyUI = EnergyGui("EnergyGUI", button.transform)
        };
    }

    /// <summary>The Eshantion (promo) gift reveal and back.</summary>
    static GameObject BuildEshantionRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("Eshantion", parent);
        // The reveal panel is placed straight on the screen root, with no controller in between.
        menu.EshantionMenu = GiftPanel("EshantionGift", root.transform);
        Btn("EshantionBackButton", root.transform, menu, "OnBackButtonPressed");
        return root;
    }

    /// <summary>The store manager the energy shop and the store report to (its root is the store's panel).</summary>
    static void BuildStoreMenuManager()
    {
        // The manager node is made with no parent.
        var manager = SceneKit.Node<StoreMenuManager>("StoreMenuManager");
        manager.StoreMenu = _storeMenu;
        // UiRoot is the store's panel, not its screen root.
        manager.UiRoot = _storeMenu.MenuRoot;
        manager.EnergyShopMenu = _energyShopMenu;
        manager.ViewCamera = _camera;
        // Clearing the fields after wiring means a later build does not pick up this build's
        // store, shop or music list.
        _storeMenu = null;
        _energyShopMenu = null;
        _musicScrollArea = null;
    }
}

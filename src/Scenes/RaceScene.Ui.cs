/*
 * Builds the race's whole HUD and menu tree in code under one "UI" node that has its own
 * orthographic camera, and wires that tree to the game. BuildUi fills a ReferenceManagerInGame
 * with the HUD objects. It hands the health UI to the player and the online map to the Game, and
 * calls the helpers for the booster screen, end menu and store. Most buttons are tk2dUIItems that
 * send a method name on click to a target object: the Game's object, or the menu component that
 * owns the button. Screens that start hidden are built inactive, so their children stay hidden
 * with them. The player and the camera rig must be built first, because their objects are read
 * here.
 */
using UnityEngine;

/// <summary>
/// The race's HUD and menus: ReferenceManagerInGame with every HUD reference, the health bar, the
/// continue screen, the pause menu, the tutorial prompts, the booster screen, the end menu and the
/// online race's map. Buttons are named after what they do; the host clicks them by name.
/// </summary>
public static partial class RaceScene
{
    /// <summary>
    /// Needs the camera rig's scene camera to be active already: GetComponentInChildren without
    /// includeInactive would not find an inactive camera.
    /// </summary>
    static void BuildUi(Game game, Player player, CameraController cameraRig)
    {
        // The Game's object is the click target that most buttons in this file share.
        var gameGo = game.gameObject;
        var ui = SceneKit.Node("UI");
        // The UI camera is separate from the scene camera and also serves as the store manager's
        // view camera.
        var uiCamera = ui.AddComponent<Camera>();
        uiCamera.orthographic = true;
        var root = ui.transform;

        // The reference manager sits at the scene's top level, not under the UI node, and only
        // holds links to objects built here.
        var refs = SceneKit.Node<ReferenceManagerInGame>("ReferenceManagerInGame");
        refs.SceneCamera = cameraRig.GetComponentInChildren<Camera>();
        refs.UICamera = uiCamera;

        // ---------------------------------------------------------------- HUD
        var hud = SceneKit.Node("Hud", root).transform;
        // The HUD is one node, so hiding this single array entry hides every meter and bar below.
        refs.Hud = new[] { hud.gameObject };
        refs.DistanceMeterText = SceneKit.Text("DistanceMeterText", hud, "0");
        refs.CashMeterText = SceneKit.Text("CashMeterText", hud, "0");
        refs.CarRateText = SceneKit.Text("CarRateText", hud);
        refs.PoliceLevelTextMesh = SceneKit.Text("PoliceLevelText", hud, "1");
        refs.PoliceLevelProgressBar = SceneKit.Bar("PoliceLevelBar", hud);
        refs.NitroCountText = SceneKit.Text("NitroCountText", hud);
        refs.NitroButton = SceneKit.Button("NitroButton", hud, player.gameObject, "OnNitroPressed").gameObject;
        refs.NitroTapPos = SceneKit.Node("NitroTapPos", hud).transform;
        // The tap position is 4 units right of the HUD origin and 3 below it. The swipe position
        // on the next lines is 3 below, at the centre.
        refs.NitroTapPos.localPosition = new Vector3(4f, -3f, 0f);
        refs.NitroSwipePos = SceneKit.Node("NitroSwipePos", hud).transform;
        refs.NitroSwipePos.localPosition = new Vector3(0f, -3f, 0f);
        refs.NitroProgressBar = SceneKit.Bar("NitroBar", hud);
        refs.InvincibilityBar = SceneKit.Bar("InvincibilityBar", hud);
        refs.DistanceItemBar = SceneKit.Bar("DistanceItemBar", hud);
        refs.PoliceItemBar = SceneKit.Bar("PoliceItemBar", hud);
        refs.RollerItemBar = SceneKit.Bar("RollerItemBar", hud);
        refs.PauseButton = SceneKit.Button("PauseButton", hud, gameGo, "OnPauseMenu").gameObject;
        // The device's back key (Escape) presses it too.
        refs.PauseButton.AddComponent<tk2dButtonKeyboardHandler>().Key = KeyCode.Escape;
        refs.CollisionHud = SceneKit.Sprite("CollisionHud", hud, "CollisionHud").gameObject;
        refs.OvertakeSprite = SceneKit.Node("OvertakeSprite", hud);
        refs.OvertakeSpriteIcon = SceneKit.Sprite("OvertakeIcon", refs.OvertakeSprite.transform);
        // Each text is created as a sibling under the HUD rather than as a child of its own
        // CoinHud or GemHud node.
        SceneKit.Node<CoinHud>("CoinHud", hud).CoinText = SceneKit.Text("CoinText", hud);
        SceneKit.Node<GemHud>("GemHud", hud).GemText = SceneKit.Text("GemText", hud);
        var boosterIcons = SceneKit.Node<BoosterIconHud>("BoosterIconHud", hud);
        // The icon sample hangs under the UI root instead of the HUD and is switched off at once.
        boosterIcons.IconSample = SceneKit.Sprite("BoosterIconSample", root);
        boosterIcons.IconSample.gameObject.SetActive(false);
        boosterIcons.CoinName = "BoosterIconCoin";
        boosterIcons.RecordName = "BoosterIconRecord";
        boosterIcons.HealthName = "BoosterIconHealth";

        // The health UI hangs off the UI root, beside the HUD, so hiding the HUD leaves it
        // showing. Its line prefab is a component of a design-data asset.
        var health = SceneKit.Node<PlayerHealthUI>("HealthUI", root);
        health.HealthLinePrefab = DesignData.Asset(DesignData.HealthLinePath).GetComponent<PlayerHealthLine>();
        health.HealthUIRoot = SceneKit.Node("HealthUIRoot", health.transform).transform;
        // The player keeps this link to drive its own health display.
        player.HealthUI = health;

        // ---------------------------------------------------------------- continue
        var continueButton = SceneKit.Button("ContinueButton", root, gameGo, "OnContinuePressed", false);
        refs.ContinueButton = continueButton.gameObject;
        refs.ContinuePriceText = SceneKit.Text("ContinuePriceText", continueButton.transform);
        refs.ContinueProgressBar = SceneKit.Bar("ContinueProgressBar", continueButton.transform);
        // Three score lines, each with a best-record graphic, a score text and a label text,
        // filled by index 0 to 2.
        refs.ContinueScoreInfos = new ScoreInfoGroup[3];
        for (var i = 0; i < refs.ContinueScoreInfos.Length; i++)
        {
            var info = SceneKit.Node<ScoreInfoGroup>("ScoreInfo" + i, continueButton.transform);
            info.SpecialGraphic = SceneKit.Sprite("BestRecordGraphic", info.transform, "BestRecord").gameObject;
            info.ScoreText = SceneKit.Text("ScoreText", info.transform);
            info.LabelText = SceneKit.Text("LabelText", info.transform);
            refs.ContinueScoreInfos[i] = info;
        }
        // Lives under the continue button, so it shows and hides with it.
        refs.SkipWithVideoButton = SceneKit.Button("SkipWithVideoButton", continueButton.transform, gameGo, "OnSkipWithVideoPress").gameObject;

        // ---------------------------------------------------------------- pause
        var pause = SceneKit.Node("PauseMenu", root, false).transform;
        refs.PauseMenu = pause.gameObject;
        SceneKit.Button("ResumeButton", pause, gameGo, "OnResume");
        refs.RestartButton = SceneKit.Button("PauseRestartButton", pause, gameGo, "OnRestart").gameObject;
        SceneKit.Button("PauseMainMenuButton", pause, gameGo, "OnMainMenu");
        SceneKit.Button("PauseGarageButton", pause, gameGo, "OnGarage");
        SceneKit.Button("PauseUpgradeButton", pause, gameGo, "OnUpgrade");
        var setting = SceneKit.Node<SettingMenu>("PauseSettings", pause);
        var stats = Game.StatsData;
        // The toggles start from the saved state. FX and music are on when not muted, swipe
        // control is on when TapControl is false, and the tutorial toggle follows the design
        // settings. All four send the same method to the settings object, which receives the
        // toggle that flipped.
        setting.FxToggle = SceneKit.Toggle("FxToggle", setting.transform, setting.gameObject, "OnTogglePress", !stats.FxMute);
        setting.MusicToggle = SceneKit.Toggle("MusicToggle", setting.transform, setting.gameObject, "OnTogglePress", !stats.MusicMute);
        setting.ShowTutorialToggle = SceneKit.Toggle("TutorialToggle", setting.transform, setting.gameObject, "OnTogglePress", DesignData.Settings.ShowTutorial);
        setting.SwipeControlToggle = SceneKit.Toggle("SwipeControlToggle", setting.transform, setting.gameObject, "OnTogglePress", !stats.TapControl);
        refs.PauseSetting = setting;
        // Gives the pause menu its own three-slot mission list.
        refs.PauseMenuMissionScreen = SceneKit.Missions("PauseMissions", pause);

        // ---------------------------------------------------------------- tutorial
        var tutorial = SceneKit.Node<TutorialUIElements>("TutorialUI", root);
        tutorial.LeftSwipe = Prompt("LeftSwipe", tutorial.transform);
        tutorial.LeftTap = Prompt("LeftTap", tutorial.transform);
        tutorial.RightSwipe = Prompt("RightSwipe", tutorial.transform);
        tutorial.RightTap = Prompt("RightTap", tutorial.transform);
        tutorial.UpSwipe = Prompt("UpSwipe", tutorial.transform);
        tutorial.Tap = Prompt("Tap", tutorial.transform);
        tutorial.Text = SceneKit.Text("TutorialText", tutorial.transform);
        tutorial.Text.gameObject.SetActive(false);
        refs.TutorialUIElements = tutorial;

        // These three screens are added under the UI root in this order, after the tutorial.
        BuildBoosterScreen(root, gameGo);
        BuildEndMenu(root, gameGo);
        BuildStore(root, uiCamera);

        // ---------------------------------------------------------------- online race map
        var map = SceneKit.Node<NetworkGameMap>("NetworkGameMap", root);
        map.MapUIRoot = SceneKit.Node("NetMap", map.transform);
        map.MapStart = SceneKit.Node("MapStart", map.MapUIRoot.transform).transform;
        map.MapStart.localPosition = Vector3.left * 4f;
        map.MapEnd = SceneKit.Node("MapEnd", map.MapUIRoot.transform).transform;
        map.MapEnd.localPosition = Vector3.right * 4f;
        map.MyMarker = SceneKit.Sprite("MyMarker", map.MapUIRoot.transform, "MapMarkerMine").transform;
        map.OtherMarker = SceneKit.Sprite("OtherMarker", map.MapUIRoot.transform, "MapMarkerOther").transform;
        // The Game keeps the map so the online race can place the markers.
        game.NetGameMapUI = map;
    }

    /// <summary>
    /// The sprite name is "Tutorial" plus the prompt's name; for example, "LeftSwipe" uses the
    /// sprite "TutorialLeftSwipe". The prompt is returned hidden.
    /// </summary>
    static GameObject Prompt(string name, Transform parent)
    {
        var prompt = SceneKit.Sprite(name, parent, "Tutorial" + name).gameObject;
        prompt.SetActive(false);
        return prompt;
    }

    /// <summary>
    /// The screen's component is active but its ScreenRoot is built inactive, so the booster
    /// buttons and the start button are hidden at first.
    /// </summary>
    static void BuildBoosterScreen(Transform root, GameObject gameGo)
    {
        var screen = SceneKit.Node<BoosterItemPurchaseScreen>("BoosterItemPurchaseScreen", root);
        screen.ScreenRoot = SceneKit.Node("BoosterScreen", screen.transform, false);
        // The order of this array sets the order of BoosterItemButtons, so index 0 is the coin
        // booster, 1 distance and 2 health.
        var types = new[] { BoosterItem.Coin, BoosterItem.Distance, BoosterItem.Health };
        screen.BoosterItemButtons = new BoosterItemPurchaseButton[types.Length];
        for (var i = 0; i < types.Length; i++)
        {
            // Built with no target, then pointed at its own object, so OnButtonPress reaches the
            // BoosterItemPurchaseButton added on the same object.
            var item = SceneKit.Button("Booster" + types[i] + "Button", screen.ScreenRoot.transform, null, "OnButtonPress");
            item.sendMessageTarget = item.gameObject;
            var button = item.gameObject.AddComponent<BoosterItemPurchaseButton>();
            button.BoosterType = types[i];
            // Both the owned and the for-sale sprite are active when built.
            button.ActiveState = SceneKit.Sprite("Owned", item.transform, "BoosterOwned").gameObject;
            button.DeactiveState = SceneKit.Sprite("ForSale", item.transform, "BoosterForSale").gameObject;
            button.PriceText = SceneKit.Text("PriceText", item.transform);
            screen.BoosterItemButtons[i] = button;
        }
        // Starting the race goes to the Game, not to the booster screen.
        SceneKit.Button("BoosterStartButton", screen.ScreenRoot.transform, gameGo, "StartGame");
    }

    /// <summary>The store the race opens (for gems: a continue, a booster or the end screen's store
    /// button): its gem page of billed packs and the close button, which resumes a paused continue.</summary>
    static void BuildStore(Transform root, Camera uiCamera)
    {
        // The manager is the click target of the store's close button.
        var manager = SceneKit.Node<StoreMenuManager>("StoreMenuManager", root);
        manager.ViewCamera = uiCamera;
        var store = SceneKit.Node<StoreMenu>("Store", manager.transform);
        // The panel starts inactive and is both the store's MenuRoot and the manager's UiRoot.
        store.MenuRoot = SceneKit.Node("StorePanel", store.transform, false);
        var panel = store.MenuRoot.transform;
        manager.StoreMenu = store;
        manager.UiRoot = store.MenuRoot;

        var tabs = SceneKit.Node<tk2dUIToggleButtonGroup>("StoreTabs", store.transform);
        // The tab group holds a single toggle, for the gems tab.
        tabs.ToggleBtns = new[] { SceneKit.Node<tk2dUIToggleButton>("StoreTabGems", tabs.transform) };
        store.ToggleButtonGroup = tabs;

        var gems = SceneKit.Node("GemsPage", panel);
        store.GemPageRootUiItem = gems.AddComponent<tk2dUIItem>();
        // Six gem packs, all of purchase type Bill; the loop names them GemPack1Button to
        // GemPack6Button, since the name uses i + 1.
        var packs = new[] { InAppProduct.TGMW2_Pack1, InAppProduct.TGMW2_Pack2, InAppProduct.TGMW2_Pack3, InAppProduct.TGMW2_Pack4, InAppProduct.TGMW2_Pack5, InAppProduct.TGMW2_Pack6 };
        for (var i = 0; i < packs.Length; i++)
        {
            var item = SceneKit.Node<tk2dUIItem>("GemPack" + (i + 1) + "Button", gems.transform);
            var button = item.gameObject.AddComponent<ProductPurchaseButton>();
            button.Button = item;
            button.Product = new ProductPurchaseType { Product = packs[i], PurchaseType = PurchaseType.Bill };
            // Each pack button reports its purchase to the store's object with OnPurchaseProduct.
            button.MessageTarget = store.gameObject;
            button.MessageName = "OnPurchaseProduct";
            SceneKit.Text("PriceText", item.transform);
        }
        // The store has one page entry: Page.Switch maps to the gems node.
        store.PageGameObjects = new[] { new StoreMenu.PageGameObject { Page = StoreMenu.Page.Switch, PageObject = gems } };
        store.MusicScrollArea = SceneKit.Node<ScrollArea>("MusicList", store.transform, false);
        // The not-enough-money dialogue starts hidden inside the panel, with its text as a child.
        store.NotEnoughMoneyDialogue = SceneKit.Node("NotEnoughMoneyDialogue", panel, false);
        store.NotEnoughText = SceneKit.Text("NotEnoughText", store.NotEnoughMoneyDialogue.transform);
        SceneKit.Button("StoreCloseButton", panel, manager.gameObject, "CloseMenu");
        // The energy shop hangs under the manager, outside the store panel, and starts inactive.
        manager.EnergyShopMenu = SceneKit.Node<EnergyShopMenu>("EnergyShop", manager.transform, false);
    }

    static void BuildEndMenu(Transform root, GameObject gameGo)
    {
        // The EndMenu component is active, but its UIRoot below is built inactive, so every screen
        // of the end menu starts hidden.
        var end = SceneKit.Node<EndMenu>("EndMenu", root);
        var endGo = end.gameObject;
        var menu = SceneKit.Node("EndMenuRoot", end.transform, false).transform;
        end.UIRoot = menu.gameObject;
        end.CashTotalText = SceneKit.Text("CashTotalText", menu);
        var level = SceneKit.Node<PlayerLevelHud>("PlayerLevelHud", menu);
        level.LevelText = SceneKit.Text("LevelText", level.transform);
        level.LevelProgressBar = SceneKit.Bar("LevelProgressBar", level.transform);
        level.Manual = true;
        end.PlayerLevelHud = level;
        end.CoinHud = SceneKit.Node<CoinHud>("CoinHud", menu);
        end.CoinHud.CoinText = SceneKit.Text("CoinText", end.CoinHud.transform);
        // Only the CoinHud component is switched off here; its object and text stay active.
        end.CoinHud.enabled = false;

        // The single-player score screen.
        var single = SceneKit.Node("SingleModeScreen", menu, false).transform;
        end.SingleModeScreen = single.gameObject;
        end.DistanceText = SceneKit.Text("DistanceText", single);
        end.PoliceLevel = SceneKit.Text("PoliceLevelText", single);
        end.CashText = SceneKit.Text("CashText", single);
        end.CashBonusText = SceneKit.Text("CashBonusText", single);
        end.XPText = SceneKit.Text("XPText", single);
        end.XPBonusText = SceneKit.Text("XPBonusText", single);
        end.RecordText = SceneKit.Text("RecordText", single);
        // At least five stars, or one per police-level score if there are more: 3 scores give 5
        // stars, 7 give 7.
        var stars = Mathf.Max(5, DesignData.Settings.PoliceLevelScores.Length);
        end.StartSprites = new tk2dSprite[stars];
        for (var i = 0; i < stars; i++)
        {
            end.StartSprites[i] = SceneKit.Sprite("Star" + i, single, "PoliceStar");
            // Every star starts faded to 20% alpha.
            end.StartSprites[i].color = new Color(1f, 1f, 1f, 0.2f);
        }
        // Restart, garage, upgrade, main menu and leaderboard go to the Game. Missions and store
        // go to the end menu itself.
        SceneKit.Button("EndRestartButton", single, gameGo, "OnRestart");
        SceneKit.Button("EndGarageButton", single, gameGo, "OnGarage");
        SceneKit.Button("EndUpgradeButton", single, gameGo, "OnUpgrade");
        SceneKit.Button("EndMainMenuButton", single, gameGo, "OnMainMenu");
        SceneKit.Button("EndLeaderboardButton", single, gameGo, "OnLeaderboard");
        SceneKit.Button("EndMissionsButton", single, endGo, "ShowMissionScreen");
        SceneKit.Button("EndStoreButton", single, endGo, "OpenStoreMenu");

        end.MissionScreen = SceneKit.Missions("EndMissions", menu);
        // Missions builds the screen active, so it is switched off here; its close button is a
        // child and hides with it.
        end.MissionScreen.gameObject.SetActive(false);
        SceneKit.Button("EndMissionsCloseButton", end.MissionScreen.transform, endGo, "CloseMissionScreen");

        // The popups queued before the score screen.
        var offer = SceneKit.Node<SpecialOfferScreen>("SpecialOffer", menu, false);
        offer.OfferPriceOffText = SceneKit.Text("OfferPriceOffText", offer.transform);
        offer.OfferPriceText = SceneKit.Text("OfferPriceText", offer.transform);
        offer.GemPackGroup = SceneKit.Node("GemPackGroup", offer.transform);
        offer.GemPackNameText = SceneKit.Text("GemPackNameText", offer.GemPackGroup.transform);
        offer.GemPackFreeGemtText = SceneKit.Text("GemPackFreeGemText", offer.GemPackGroup.transform);
        offer.GemPackPriceText = SceneKit.Text("GemPackPriceText", offer.GemPackGroup.transform);
        offer.ItemPackGroup = SceneKit.Node("ItemPackGroup", offer.transform);
        offer.ItemPackNameText = SceneKit.Text("ItemPackNameText", offer.ItemPackGroup.transform);
        offer.ItemPackPriceText = SceneKit.Text("ItemPackPriceText", offer.ItemPackGroup.transform);
        SceneKit.Button("OfferBuyButton", offer.transform, offer.gameObject, "OnBuyPress");
        SceneKit.Button("OfferCloseButton", offer.transform, offer.gameObject, "Close");
        end.SpecialOfferScreen = offer;

        // The rate screen and the next screen send the same three methods to the end menu, so the
        // join, never and later buttons act as the rate screen's.
        var rate = SceneKit.Node("RateScreen", menu, false).transform;
        end.RateScreen = rate.gameObject;
        SceneKit.Button("RateButton", rate, endGo, "OnRatePress");
        SceneKit.Button("RateNeverButton", rate, endGo, "OnRateNever");
        SceneKit.Button("RateLaterButton", rate, endGo, "CloseRateScreen");
        var telegram = SceneKit.Node("TelegramScreen", menu, false).transform;
        end.TelegramScreen = telegram.gameObject;
        SceneKit.Button("TelegramJoinButton", telegram, endGo, "OnRatePress");
        SceneKit.Button("TelegramNeverButton", telegram, endGo, "OnRateNever");
        SceneKit.Button("TelegramLaterButton", telegram, endGo, "CloseRateScreen");
        end.TelegramGiftButton = SceneKit.Node<GiftButton>("TelegramGift", telegram);
        end.TelegramGiftButton.Url = "tg://resolve?domain=game_channel";

        var mapPoint = SceneKit.Node("MapPointScreen", menu, false).transform;
        end.MapPointScreen = mapPoint.gameObject;
        end.MapCoinText = SceneKit.Text("MapCoinText", mapPoint);
        end.MapGemText = SceneKit.Text("MapGemText", mapPoint);
        end.MapXpText = SceneKit.Text("MapXpText", mapPoint);
        end.MapScreenHudCoinText = SceneKit.Text("MapHudCoinText", mapPoint);
        end.MapScreenHudGemText = SceneKit.Text("MapHudGemText", mapPoint);
        SceneKit.Button("MapPointOkButton", mapPoint, endGo, "OnMapScreenOkButtonPress");

        // The online race's result and wait screens.
        var net = SceneKit.Node("NetGameFinishScreen", menu, false).transform;
        end.NetGameFinishScreen = net.gameObject;
        end.NetGameEndWithCrashGroup = SceneKit.Node("EndWithCrash", net);
        end.NetCrashObject = SceneKit.Sprite("NetCrash", end.NetGameEndWithCrashGroup.transform, "NetCrash").gameObject;
        end.NetDCObject = SceneKit.Sprite("NetDisconnect", end.NetGameEndWithCrashGroup.transform, "NetDisconnect").gameObject;
        end.NetCrashWinTitle = SceneKit.Sprite("NetCrashWinTitle", end.NetGameEndWithCrashGroup.transform, "NetWin").gameObject;
        end.NetCrashLooseTitle = SceneKit.Sprite("NetCrashLooseTitle", end.NetGameEndWithCrashGroup.transform, "NetLoose").gameObject;
        end.NetGameEndWithRecordGroup = SceneKit.Node("EndWithRecord", net);
        end.OurRecord = SceneKit.Text("OurRecord", end.NetGameEndWithRecordGroup.transform);
        end.OtherRecord = SceneKit.Text("OtherRecord", end.NetGameEndWithRecordGroup.transform);
        end.NetWinTitle = SceneKit.Sprite("NetWinTitle", end.NetGameEndWithRecordGroup.transform, "NetWin").gameObject;
        end.NetLooseTitle = SceneKit.Sprite("NetLooseTitle", end.NetGameEndWithRecordGroup.transform, "NetLoose").gameObject;
        end.NetResultText = SceneKit.Text("NetResultText", net);
        end.NetRewardCoin = SceneKit.Text("NetRewardCoin", net);
        end.NetRewardScore = SceneKit.Text("NetRewardScore", net);
        end.NetTotalScore = SceneKit.Text("NetTotalScore", net);
        end.NetRank = SceneKit.Text("NetRank", net);
        // New game and main menu go to the Game; rematch and leave go to the end menu.
        end.NetEndActionUI = SceneKit.Node("NetEndActions", net);
        SceneKit.Button("NewNetGameButton", end.NetEndActionUI.transform, gameGo, "OnNewNetGame");
        SceneKit.Button("NetMainMenuButton", end.NetEndActionUI.transform, gameGo, "OnMainMenu");
        end.RematchUI = SceneKit.Node("RematchUI", net);
        SceneKit.Button("RematchButton", end.RematchUI.transform, endGo, "OnRematchPressed");
        SceneKit.Button("LeaveMatchButton", end.RematchUI.transform, endGo, "OnNetMatchLeft");
        end.RematchReqCountText = SceneKit.Text("RematchReqCountText", end.RematchUI.transform);
        // The upgrade button is kept in the end menu's references and sends OnUpgrade to the Game.
        end.UpgradeButton = SceneKit.Button("NetUpgradeButton", net, gameGo, "OnUpgrade").gameObject;
        // The wait screen starts inactive and shows only the text "...".
        end.NetGameWaitScreen = SceneKit.Node("NetGameWaitScreen", menu, false);
        SceneKit.Text("NetWaitText", end.NetGameWaitScreen.transform, "...");
    }
}

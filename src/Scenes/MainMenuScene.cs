using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The "MainMenu" scene in its plainest working form: the menu camera, the MainMenu controller with its HUD
/// (cash, gems, level, energy), the car info group with the garage's car stage, the music visualizer, the
/// first-run screen and one menu root per MainMenu.MenuName the code opens (each holds the screen the name
/// opens). Every handler a player reaches is a tk2dUIItem button with a unique name. MainMenuScene.Garage.cs,
/// .Screens.cs and .Social.cs build the screens; .Kit.cs the parts (buttons, toggles, bars) and prefabs.
/// </summary>
public static partial class MainMenuScene
{
    static Camera _camera;
    static GameObject _carInfoGroup;

    public static void Build()
    {
        // MainMenu comes first: its Awake resets the messengers before anything of this scene subscribes.
        var ui = SceneKit.Node("MainMenuUI");
        var menu = ui.AddComponent<MainMenu>();
        menu.DesignSettings = DesignData.Settings;

        _camera = BuildCamera();

        BuildHud(menu, ui.transform);
        BuildCarInfo(menu, ui.transform);
        BuildMusicVisualizer(ui.transform);

        var menuRoot = SceneKit.Node("MenuRoot", ui.transform);
        menu.MenuRoot = menuRoot.transform;
        var roots = new List<GameObject>();
        roots.Add(BuildMainRoot(menu, menuRoot.transform));
        roots.Add(BuildOptionRoot(menu, menuRoot.transform));
        roots.Add(BuildGarageRoot(menu, menuRoot.transform));
        roots.Add(BuildQuestRoot(menu, menuRoot.transform));
        roots.Add(BuildStoreRoot(menu, menuRoot.transform));
        roots.Add(BuildSocialRoot(menu, menuRoot.transform));
        roots.Add(BuildModeSelectionRoot(menu, menuRoot.transform));
        roots.Add(BuildSettingRoot(menu, menuRoot.transform));
        roots.Add(BuildMusicRoot(menu, menuRoot.transform));
        roots.Add(BuildInfoRoot(menu, menuRoot.transform));
        roots.Add(BuildGiftRoot(menu, menuRoot.transform));
        roots.Add(BuildFanItemRoot(menu, menuRoot.transform));
        roots.Add(BuildForceQuitRoot(menu, menuRoot.transform));
        roots.Add(BuildSpecialAdRoot(menu, menuRoot.transform));
        roots.Add(BuildMatchMakeRoot(menu, menuRoot.transform));
        roots.Add(BuildEnergyShopRoot(menu, menuRoot.transform));
        roots.Add(BuildEshantionRoot(menu, menuRoot.transform));
        menu.MenuRoots = roots.ToArray();

        BuildFirstScreen(menu, ui.transform);
        BuildStoreMenuManager();
        _camera = null;
        _carInfoGroup = null;
    }

    /// <summary>The menu's camera: the toolkit camera that renders every layer (the garage finds it by the
    /// stage's layer), looking down +z at the menu plane.</summary>
    static Camera BuildCamera()
    {
        var camera = SceneKit.Node<tk2dCamera>("MenuCamera").GetComponent<Camera>();
        camera.tag = "MainCamera";
        camera.orthographic = true;
        camera.orthographicSize = 5f;
        camera.transform.position = new Vector3(0, 0, -10);
        return camera;
    }

    /// <summary>The info HUD over every screen: cash and gems (kept up to date by their HUDs as they change),
    /// level with its progress bar, the energy gauge and the buttons to the stores and the energy shop.</summary>
    static void BuildHud(MainMenu menu, Transform ui)
    {
        var hud = SceneKit.Node("InfoHud", ui);
        menu.CashInfoText = SceneKit.Text("CashText", hud.transform, "0");
        menu.CashInfoText.gameObject.AddComponent<CoinHud>().CoinText = menu.CashInfoText;
        menu.GoldInfoText = SceneKit.Text("GemText", hud.transform, "0");
        menu.GoldInfoText.gameObject.AddComponent<GemHud>().GemText = menu.GoldInfoText;

        var levelHud = SceneKit.Node<PlayerLevelHud>("LevelHud", hud.transform);
        levelHud.LevelText = menu.LeveInfoText = SceneKit.Text("LevelText", levelHud.transform, "0");
        levelHud.LevelProgressBar = menu.LevelProgreeBar = SceneKit.Bar("LevelProgressBar", levelHud.transform);

        menu.EnergyGUI = EnergyGui("EnergyGUI", hud.transform);
        menu.EnergyInfoSprite = SceneKit.Sprite("EnergyIcon", hud.transform, "Energy_Icon");
        menu.VideoEnergyIcon = SceneKit.Sprite("VideoEnergyIcon", hud.transform, "Video_Icon").gameObject;

        Btn("HudEnergyButton", hud.transform, menu, "OnEnergyButtonsPress");
        Btn("HudGemButton", hud.transform, menu, "OnGoldStoreMenuSelected");
        Btn("HudCashButton", hud.transform, menu, "OnItemStoreMenuSelected");

        menu.InfoHudPositions = new[] { HudPosition(hud.transform, ui, new Vector3(0, 4, 0), new Vector3(0, 3.2f, 0)) };
    }

    /// <summary>A HUD element with its two slots: on the main screen and in the LED of the other screens.</summary>
    static MainMenu.MultiPositionGUIElement HudPosition(Transform element, Transform parent, Vector3 main, Vector3 led)
    {
        element.localPosition = main;
        var mainSlot = SceneKit.Node(element.name + "MainPos", parent).transform;
        mainSlot.localPosition = main;
        var ledSlot = SceneKit.Node(element.name + "LedPos", parent).transform;
        ledSlot.localPosition = led;
        return new MainMenu.MultiPositionGUIElement { GUIElement = element, GUIMainTfm = mainSlot, GUILedTfm = ledSlot };
    }

    /// <summary>
    /// The car info group: the car's outline and the car stage the garage turns (its bounds, the camera
    /// pivots and the model roots the parts are loaded into). Shown on the main and garage screens only.
    /// </summary>
    static void BuildCarInfo(MainMenu menu, Transform ui)
    {
        var group = SceneKit.Node("CarInfoGroup", ui);
        _carInfoGroup = group;
        menu.CarInfoGroup = group.transform;
        menu.CarRenderMainPos = SceneKit.Node("CarRenderMainPos", ui).transform;
        menu.CarRenderGaragePos = SceneKit.Node("CarRenderGaragePos", ui).transform;
        menu.CarRenderGaragePos.localPosition = new Vector3(0, 1, 0);
        menu.CarOutlineSprite = SceneKit.Sprite("CarOutlineSprite", group.transform, "Car_Outline");
        menu.CarInfoObjects = new MonoBehaviour[0];

        var stage = SceneKit.Node("CarStage", group.transform);
        var bounds = SceneKit.Node<BoxCollider>("CarStageBounds", stage.transform);
        bounds.size = new Vector3(8, 4, 1);
        var pivotY = SceneKit.Node("CameraPivotY", stage.transform);
        var pivotX = SceneKit.Node("CameraPivotX", pivotY.transform);
        var stageCamera = SceneKit.Node<Camera>("StageCamera", pivotX.transform);
        stageCamera.transform.localPosition = new Vector3(0, 0, -8);
        SceneKit.Node("ModelRoot", stage.transform);
    }

    /// <summary>The music player: the song title, the 16 spectrum bars, and the control group (next, previous,
    /// repeat-all, music store) that the visualizer button flips with the bars.</summary>
    static void BuildMusicVisualizer(Transform ui)
    {
        var visualizer = SceneKit.Node<MusicVisualizer>("MusicVisualizer", ui);
        visualizer.SongNameText = SceneKit.Text("SongNameText", visualizer.transform);

        var bars = SceneKit.Node("VisualizationGroup", visualizer.transform);
        visualizer.VisualizationGroup = bars;
        var barArea = SceneKit.Node("BarAreaLowerCenter", bars.transform);
        visualizer.BarAreaLowerCenter = barArea.transform;
        for (var i = 0; i < 16; i++)
        {
            var bar = SceneKit.Node<AudioVisualizerBar>("Bar" + i, barArea.transform);
            bar.transform.localPosition = new Vector3(i * 0.2f, 0, 0);
            bar.Transform = bar.transform;
            bar.BarTransform = SceneKit.Sprite("BarSprite", bar.transform, "Visualizer_Bar").transform;
        }
        Btn("MusicPlayerButton", bars.transform, visualizer, "ToggleMenu");

        var controls = SceneKit.Node("ControlGroup", visualizer.transform, false);
        visualizer.ControlGroup = controls;
        SceneKit.Sprite("Background", controls.transform);
        Btn("MusicNextButton", controls.transform, visualizer, "Next");
        Btn("MusicPreviousButton", controls.transform, visualizer, "Previous");
        Btn("MusicStoreShortcutButton", controls.transform, visualizer, "ShowMusicStore");
        Btn("MusicControlCloseButton", controls.transform, visualizer, "ToggleMenu");
        visualizer.RepeatAllToggleButton = SceneKit.Toggle("MusicRepeatAllToggle", controls.transform, visualizer.gameObject, "ToggleRepeatOnce", true);
    }

    /// <summary>The main screen: the way to every other screen.</summary>
    static GameObject BuildMainRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("MainMenu", parent, true);
        Btn("PlayButton", root.transform, menu, "OnModeSelectionSelected");
        Btn("GarageButton", root.transform, menu, "OnGarageSelected");
        Btn("StoreButton", root.transform, menu, "OnItemStoreMenuSelected");
        Btn("UpgradeStoreButton", root.transform, menu, "OnUpgradeStoreMenuSelected");
        Btn("MusicStoreButton", root.transform, menu, "OnMusicStoreMenuSelected");
        Btn("SocialButton", root.transform, menu, "OnSocialSelected");
        Btn("SettingButton", root.transform, menu, "OnSettingSelected");
        Btn("InfoButton", root.transform, menu, "OnInfoMenuSelected");
        Btn("QuestButton", root.transform, menu, "OnQuestMenuSelected");
        Btn("OptionButton", root.transform, menu, "OnOptionSelected");
        Btn("ExitButton", root.transform, menu, "OnExitSelected");

        var gift = Btn("GiftButton", root.transform, menu, "OnGiftMenuSelected");
        menu.GiftBoxAnimation = Animation(gift.gameObject, "gift_available", "gift_not_available");

        var fan = Btn("FanItemButton", root.transform, menu, "OnFanItemMenuSelected");
        menu.FanItemButton = fan.gameObject;
        menu.FanItemAnimation = Animation(fan.gameObject, "fan_item");

        menu.EshantionCoinUI = Btn("EshantionCoinButton", root.transform, menu, "OnEshantionPress").gameObject;
        menu.EshantionGemUI = Btn("EshantionGemButton", root.transform, menu, "OnEshantionPress").gameObject;
        menu.EshantionAmountText = SceneKit.Text("EshantionAmountText", root.transform);
        return root;
    }

    static GameObject BuildOptionRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("OptionMenu", parent);
        Btn("OptionSettingButton", root.transform, menu, "OnSettingSelected");
        Btn("OptionInfoButton", root.transform, menu, "OnInfoMenuSelected");
        Btn("OptionQuestButton", root.transform, menu, "OnQuestMenuSelected");
        Btn("OptionBackButton", root.transform, menu, "OnMainMenuInfo");
        return root;
    }

    /// <summary>The missions screen: three mission slots with description, progress and done tick.</summary>
    static GameObject BuildQuestRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("QuestMenu", parent);
        menu.QuestMenuScreen = SceneKit.Missions("MissionScreen", root.transform);
        Btn("QuestBackButton", root.transform, menu, "OnBackButtonPressed");
        return root;
    }

    /// <summary>The first-run screen over the main screen: swipe/tap choice, new or old user, then play
    /// (the first play goes straight to endless mode).</summary>
    static void BuildFirstScreen(MainMenu menu, Transform ui)
    {
        var first = SceneKit.Node<FirstScreen>("FirstScreen", ui, false);
        menu.FirstScreen = first.gameObject;
        SceneKit.Sprite("Background", first.transform);
        first.SwipeControlToggle = SceneKit.Toggle("FirstScreenSwipeToggle", first.transform, first.gameObject, "OnTogglePress", true);
        first.WantSignInScreen = SceneKit.Node("WantSignInScreen", first.transform);
        Btn("NewUserButton", first.WantSignInScreen.transform, first, "OnNewUserPress");
        Btn("OldUserButton", first.WantSignInScreen.transform, first, "OnOldUser");
        first.StartGameScreen = SceneKit.Node("StartGameScreen", first.transform, false);
        Btn("FirstPlayButton", first.StartGameScreen.transform, menu, "OnModeSelectionSelected");
    }
}

/*
 * Each test drives the "MainMenu" scene by clicking buttons by name with the Click helper from
 * GameTest, then checks three things: which objects are shown, the texts on screen, and the
 * profile, both in memory (Game.StatsData) and as reloaded from disk (Saved()). MenuJobsTest holds
 * the scene paths and the lookups the test classes share. Values set on Game.StatsData or a Car
 * before Boot are what the booted menu starts from. Values set after booting act as the player's
 * balance for the next click. Money figures in the asserts are traced from before and after
 * balances, so a change in a price or reward shows up as a changed number here. The usual order
 * is: boot, click, step a number of frames, assert, then end with no logged errors.
 */
using System;
using System.IO;
using System.Linq;
using Quaralin.GameServices;
using Quaralin.GameServices.UserAccount;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The main menu's jobs (7 to 19), each run from the buttons of the "MainMenu" scene: navigation and the
/// first-run screen, mode selection, the garage (cars, parts, repairs, tuning, car music), music, store,
/// upgrades, gifts, energy shop, settings, social, info, fan pack and special ad. A test gives the player
/// money by setting Game.StatsData before clicking.
/// </summary>
public abstract class MenuJobsTest : GameTest
{
    /// <summary>
    /// Paths are full hierarchy paths for GameObject.Find, which only returns active objects. A
    /// path therefore counts as shown only if every object along it is active.
    /// </summary>
    protected const string Root = "MainMenuUI/MenuRoot/";
    /// <summary>
    /// Sub-path of the garage screen: Preview, Main, BuyItem, Repair, Kit and the other sub-menus
    /// hang under it.
    /// </summary>
    protected const string Garage = Root + "GarageMenu/Garage/";

    /// <summary>A returning player's session (not the first run): the main menu without the first-run screen.</summary>
    protected void BootReturning()
    {
        // A session count of 1 marks a returning player, so the menu skips the first-run screen.
        // The FirstRun test boots without this and expects that screen instead.
        Game.StatsData.SessionCount = 1;
        Boot();
        Assert.False(Shown("MainMenuUI/FirstScreen"));
    }

    /// <summary>Opens the garage and waits out the car's change tween.</summary>
    protected static void OpenGarage()
    {
        // Sixty frames rather than the usual ten or fifteen, so the car model has finished moving
        // before the car name text is read.
        Click("GarageButton", 60);
    }

    protected static bool Shown(string path)
    {
        // Null means the object is missing or it or one of its parents is inactive, so this is the
        // usual way to check which menu root is open.
        return GameObject.Find(path) != null;
    }

    protected static bool HasButton(string name)
    {
        // Matches what SimulateClick requires: an item that is not active and enabled ignores a
        // click. So this tells whether a click on the name would do anything.
        return Object.FindObjectsOfType<tk2dUIItem>().Any(i => i.name == name && i.isActiveAndEnabled);
    }

    protected static string TextAt(string path)
    {
        // Looked up by full path, unlike GameTest.Text, which takes the first active text mesh
        // with a given name. This matters where several tiles share a child name such as
        // PriceText.
        var go = GameObject.Find(path);
        Assert.True(go != null, "no active text " + path);
        return go.GetComponent<tk2dTextMesh>().text;
    }

    /// <summary>The text a number or string is shown as in the current language.</summary>
    protected static string Shows(object value)
    {
        // Numbers and stat strings are compared in the form the current language shows them, since
        // the localization manager may change digits. For example, Shows(3) rather than "3".
        return LocalizationManager.Instance.GetLocalizedString(value.ToString());
    }

    /// <summary>The profile as saved on disk.</summary>
    protected static SaveData Saved()
    {
        // A fresh SaveUtility reads the file again, so an assert on it proves the change was
        // written to disk, not only held in Game.StatsData. GameTest sets WriteToDiskImmediatly,
        // so a write takes effect at once.
        return new SaveUtility<SaveData>().LoadFromDisk();
    }

    protected static GarageCarState Car(int index)
    {
        // The live, in-memory state of one garage car, by garage index. Tests edit it before
        // booting to give the player parts, or after booting to move a repair timer.
        return Game.StatsData.GetGarageCarState(index);
    }

    protected static GarageMenu GarageMenu
    {
        get { return Singleton<GarageMenu>.Instance; }
    }

    protected static bool Toasted(string text)
    {
        // Matches any log line carrying the toast prefix and text. The log is cleared in the
        // GameTest constructor, so only toasts from the current test count.
        return EngineLoop.Log.Any(l => l.Contains("[Toast] " + text));
    }
}

/// <summary>Jobs 7 and 8: navigation, the first-run screen, mode selection and the start of a race.</summary>
public class MenuJobsNavigationTests : MenuJobsTest
{
    /// <summary>
    /// Without BootReturning the session count stays at its default, so the first-run screen is up
    /// after boot.
    /// </summary>
    [Fact]
    public void FirstRun_ShowsFirstScreen_ControlChoiceSaved_PlayGoesStraightToEndless()
    {
        Boot();
        Assert.True(Shown("MainMenuUI/FirstScreen"));
        // The choice is on disk after one frame, before the screen is left, which Saved() proves.
        Click("FirstScreenSwipeToggle", 1);
        Assert.True(Saved().TapControl);
        Click("NewUserButton", 1);
        Click("FirstPlayButton", 1);
        // The first play starts endless mode directly, with no mode selection between.
        Assert.True(EngineLoop.StepUntil(() => Application.loadedLevelName == GameScenes.MainScene, 600));
        Assert.Equal(GameMode.SPEndless, GameDesignSettings.Instance.GameMode);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Navigation_RootsOpenFromTheirButtons_BackAndEscapeGoToThePreviousRoot()
    {
        // Each menu root replaces the previous one, and back returns to the root it came from.
        // Escape does the same as the on-screen back button.
        BootReturning();
        Click("PlayButton", 15);
        Assert.True(Shown(Root + "ModeSelection/Modes/MainHub"));
        Assert.False(Shown(Root + "MainMenu"));
        Click("ModeBackButton", 15);
        Assert.True(Shown(Root + "MainMenu"));

        Click("HudCashButton", 15);
        Assert.True(Shown(Root + "StoreMenu"));
        Click("StoreBackButton", 15);
        Assert.True(Shown(Root + "MainMenu"));

        Click("OptionButton", 15);
        Click("OptionSettingButton", 15);
        Assert.True(Shown(Root + "Setting"));
        Assert.False(Shown(Root + "OptionMenu"));
        // Escape from Setting goes back one step, to OptionMenu, not all the way to MainMenu.
        Input.PressKey(KeyCode.Escape);
        EngineLoop.Step(15);
        Assert.True(Shown(Root + "OptionMenu"));
        Click("OptionBackButton", 15);
        Assert.True(Shown(Root + "MainMenu"));
        Assert.False(Shown(Root + "Setting"));

        Click("OptionButton", 15);
        Click("OptionQuestButton", 15);
        // The quest menu fills its mission descriptions when opened, so an empty text here would
        // mean missions were not loaded.
        Assert.NotEmpty(TextAt(Root + "QuestMenu/MissionScreen/Mission3/DescriptionText"));
        Assert.Empty(Errors());
    }

    [Fact]
    public void ModeSelection_Endless_StartsAnEndlessRaceWithOneEnergy()
    {
        BootReturning();
        // One unit of energy is enough for an endless run.
        Game.StatsData.SetEnergy(1);
        Click("PlayButton", 15);
        Click("EndlessModeButton", 1);
        Assert.True(EngineLoop.StepUntil(() => Application.loadedLevelName == GameScenes.MainScene, 600));
        Assert.Equal(GameMode.SPEndless, GameDesignSettings.Instance.GameMode);
        Assert.Empty(Errors());
    }

    [Fact]
    public void ModeSelection_LockedLevelIsIgnored_TooLittleEnergyOpensEnergyShop_TheOpenLevelStarts()
    {
        BootReturning();
        Click("PlayButton", 15);
        Click("LevelModeButton", 15);
        // LevelButton3 is locked for a new profile: the click leaves the scene and the game mode
        // unchanged.
        Click("LevelButton3", 30);
        Assert.Equal(GameScenes.MainMenu, Application.loadedLevelName);
        Assert.NotEqual(GameMode.SPLevel, GameDesignSettings.Instance.GameMode);

        // With 1 energy, LevelButton2 opens the energy shop, and with 2 it starts. So this level
        // is expected to need 2 energy.
        Game.StatsData.SetEnergy(1);
        Click("LevelButton2", 15);
        Assert.True(Shown(Root + "EnergyShop"));
        Game.StatsData.SetEnergy(2);
        // Back from the energy shop leads to the mode hub, so the level list is opened again
        // before the second try.
        Click("EnergyBackButton", 15);
        Click("LevelModeButton", 15);
        Click("LevelButton2", 1);
        Assert.True(EngineLoop.StepUntil(() => Application.loadedLevelName == GameScenes.MainScene, 600));
        Assert.Equal(GameMode.SPLevel, GameDesignSettings.Instance.GameMode);
        // LevelButton2 starts the level whose index is 1.
        Assert.Equal(1, GameDesignSettings.Instance.CurrenSPLevelIndex);
        Assert.Empty(Errors());
    }

    [Fact]
    public void ModeSelection_OnlineWithoutEnergyOpensEnergyShop_WithEnergyMatchmakes()
    {
        BootReturning();
        // With no energy, online mode goes to the energy shop and matchmaking never starts. With 3
        // energy, matchmaking starts in competitive mode.
        Game.StatsData.SetEnergy(0);
        Click("PlayButton", 15);
        Click("OnlineModeButton", 15);
        Assert.True(Shown(Root + "EnergyShop"));
        Assert.False(MultiplayerManager.Instance.MatchMaking);

        Click("EnergyBackButton", 15);
        Game.StatsData.SetEnergy(3);
        Click("OnlineModeButton", 15);
        Assert.True(Shown(Root + "MatchMake"));
        Assert.True(MultiplayerManager.Instance.MatchMaking);
        Assert.Equal(GameMode.Competetive, GameDesignSettings.Instance.GameMode);

        // Escape during the search cancels it and goes back once, to the mode selection.
        Input.PressKey(KeyCode.Escape);
        EngineLoop.Step(15);
        Assert.True(Shown(Root + "ModeSelection"));
        Assert.False(Shown(Root + "MatchMake"));
        Assert.Empty(Errors());
    }

    [Fact]
    public void ModeSelection_OnlineWithANewerVersionOut_AsksForTheUpdate()
    {
        // Set before boot so the version check made at start-up already sees the newer version.
        // VersionChecked then confirms the answer came in before Online is pressed.
        ServiceBackend.SetLatestVersion("1.0.1", false);
        BootReturning();
        Assert.True(ServiceManager.Instance.VersionChecked);
        Click("PlayButton", 15);
        Click("OnlineModeButton", 15);
        // Online mode shows this toast instead of matchmaking.
        Assert.True(Toasted("بازی رو بروز رسانی کنید"));
        Assert.False(Shown(Root + "MatchMake"));
        Assert.False(MultiplayerManager.Instance.MatchMaking);
        Assert.Empty(Errors());
    }
}

/// <summary>Jobs 9 to 11 and the garage's menu history: cars, parts, repairs and tuning.</summary>
public class MenuJobsGarageTests : MenuJobsTest
{
    [Fact]
    public void Garage_NextCarSelected_SavesCarIndex_LockedCarCannotBeSelected()
    {
        // Car 1 is made owned before boot, so it can be selected. Car 2 stays locked for the
        // checks further on.
        Car(1).Owned = true;
        Car(1).CarId = 1;
        BootReturning();
        OpenGarage();
        Assert.Equal("Falcon", Text("CarNameText"));
        // The garage opens on car 0, and "previous" at the first car keeps it.
        Click("PreviousCarButton", 60);
        Assert.Equal("Falcon", Text("CarNameText"));

        Click("NextCarButton", 60);
        Assert.Equal("Viper", Text("CarNameText"));
        Click("SelectCarButton", 1);
        Assert.Equal(1, Saved().CarIndex);
        Assert.True(Shown(Garage + "Preview/OwnedCarGroup/CarSelectedMark"));

        Click("NextCarButton", 60);
        Assert.Equal("Titan", Text("CarNameText"));
        Assert.True(Shown(Garage + "Preview/PreviewBuyMenu/LockGroup"));
        Assert.False(Shown(Garage + "Preview/PreviewBuyMenu/OpenGroup"));
        Assert.False(HasButton("SelectCarButton"));
        // Paging onto a locked car only previews it: the select button is gone, and the player's
        // car index keeps the last selected car.
        Assert.Equal(1, Game.StatsData.CarIndex);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Garage_CarouselDraggedOneCarOn_SelectsThatCar_ATapOnItSelectsTheCentredCar_ATapElsewhereChangesNothing()
    {
        BootReturning();
        OpenGarage();
        // Screen positions are taken from the carousel's own camera. pitch is the on-screen x
        // distance between the first two car buttons, so the drag below is measured in cars, not
        // pixels.
        var carousel = Object.FindObjectOfType<CarSelectionCarosol>();
        var camera = carousel.ViewCamera;
        var centre = camera.WorldToScreenPoint(carousel.Boundary.bounds.center);
        var pitch = camera.WorldToScreenPoint(carousel.ButtonRoot.GetChild(1).position).x - camera.WorldToScreenPoint(carousel.ButtonRoot.GetChild(0).position).x;
        // The strip follows the finger while it is down: a drag of two pitches moves it by one before the release.
        Input.Drag(centre, new Vector2(centre.x - 2 * pitch, centre.y));
        EngineLoop.Step(60);
        Assert.Equal("Viper", Text("CarNameText"));

        Click("NextCarButton", 60);
        Assert.Equal("Titan", Text("CarNameText"));
        // A tap away from the carousel must leave the centred car as it is.
        Program.Tap("left");
        EngineLoop.Step(30);
        Assert.Equal("Titan", Text("CarNameText"));
        // The tap uses the centre point measured before the drag, and the test expects it to bring
        // Viper up from Titan.
        Input.Tap(centre);
        EngineLoop.Step(60);
        Assert.Equal("Viper", Text("CarNameText"));
        Assert.Empty(Errors());
    }

    [Fact]
    public void Garage_OpensOnThePlayersCar_AndStaysThere()
    {
        // Car 1 is owned and selected before boot, so the garage must open on it and not on car 0.
        // The extra 60 frames check that nothing moves it back.
        Car(1).Owned = true;
        Car(1).CarId = 1;
        Game.StatsData.CarIndex = 1;
        BootReturning();
        OpenGarage();
        EngineLoop.Step(60);
        Assert.Equal("Viper", Text("CarNameText"));
        Assert.True(Shown(Garage + "Preview/OwnedCarGroup/CarSelectedMark"));
        Assert.Empty(Errors());
    }

    [Fact]
    public void Garage_BuyCarWithGems_ThenItsKitWithCash()
    {
        BootReturning();
        // Cash 600 is too little for car 1 and the press changes nothing. The gem price is 40,
        // from the asserts: 50 becomes 10.
        Game.StatsData.Cash = 600;
        Game.StatsData.Gem = 50;
        OpenGarage();
        Click("NextCarButton", 60);
        Assert.False(HasButton("SelectCarButton"));
        Click("PreviewCashBuyButton", 10);
        Assert.False(Car(1).Owned);
        Assert.Equal(600, Game.StatsData.Cash);

        Click("PreviewGemBuyButton", 10);
        Assert.True(Car(1).Owned);
        Assert.Equal(10, Game.StatsData.Gem);
        // Buying a car selects it, and the new index is on disk at once.
        Assert.Equal(1, Saved().CarIndex);
        Assert.Equal("10", Text("GemText"));

        Click("CustomizeButton", 10);
        Click("KitButton", 10);
        Click("KitBuyButton", 10);
        Assert.Equal("Viper GT", Text("CarNameText"));
        // The kit costs 500 cash (600 becomes 100). Both bodies 0 and 1 are kept, and the bought
        // kit is worn.
        Click("CashBuyButton", 10);
        Assert.Equal(new[] { 0, 1 }, Saved().GetGarageCarState(1).OwnedBodies);
        Assert.Equal(1, Car(1).SelectedBody);
        Assert.Equal(100, Game.StatsData.Cash);
        Assert.True(Shown(Garage + "Kit/KitRemoveButton"));
        Assert.Empty(Errors());
    }

    [Fact]
    public void Garage_BuyWheelSpoilerAndPaint_TooLittleMoneyOrLevelBuysNothing()
    {
        BootReturning();
        // 40 cash and 1 gem are too little for the first wheel. ItemButton2 shows its lock group,
        // which the test treats as a level lock.
        Game.StatsData.Cash = 40;
        Game.StatsData.Gem = 1;
        OpenGarage();
        Click("CustomizeButton", 10);

        Click("WheelButton", 10);
        Click("ItemButton2", 10);
        Assert.True(Shown(Garage + "BuyItem/BuyItemMenu/LockGroup"));
        Click("GarageBackButton", 10);
        Click("ItemButton1", 10);
        Click("CashBuyButton", 10);
        Click("GemBuyButton", 10);
        Assert.False(Car(0).OwnedWheel(1));
        Assert.Equal(40, Game.StatsData.Cash);
        Assert.Equal(1, Game.StatsData.Gem);

        // Prices traced from the balances: the wheel costs 2 gems (10 to 8), the spoiler 60 cash
        // (1000 to 940) and the paint 40 cash (940 to 900). Each purchase also selects the item.
        Game.StatsData.Cash = 1000;
        Game.StatsData.Gem = 10;
        Click("GemBuyButton", 10);
        Assert.Equal(1, Car(0).SelectedWheel);
        Assert.Equal(8, Game.StatsData.Gem);
        Click("GarageBackButton", 10);

        Click("SpoilerButton", 10);
        Click("ItemButton1", 10);
        Click("CashBuyButton", 10);
        Assert.Equal(1, Car(0).SelectedSpoiler);
        Assert.Equal(940, Game.StatsData.Cash);
        Click("GarageBackButton", 10);

        Click("PaintButton", 10);
        Click("ItemButton1", 10);
        Click("CashBuyButton", 10);
        Assert.True(Car(0).IsOwnedMaterial(0, 1));
        Assert.Equal(1, Car(0).SelectedMaterial);
        Assert.Equal(900, Game.StatsData.Cash);

        // All three choices for car 0 must be on disk, not only in memory.
        var saved = Saved().GetGarageCarState(0);
        Assert.Equal(new[] { 1, 1, 1 }, new[] { saved.SelectedWheel, saved.SelectedSpoiler, saved.SelectedMaterial });
        Assert.Empty(Errors());
    }

    [Fact]
    public void Garage_FiveRacesWearWheelAndSpoiler_StartOpensTheGarage_CashRepairRunsItsTimer_GemRepairIsAtOnce()
    {
        // Repair info is keyed by the part's name, so the same name looks up the wheel's repair
        // both in memory and in the saved profile.
        var wheel = CarData.GetWheelPartName(1);
        // The bought wheel and spoiler are equipped so the races wear them. SeenTutorial keeps the
        // tutorial out of the runs.
        Car(0).OwnedWheels.Add(1);
        Car(0).SelectedWheel = 1;
        Car(0).OwnedSpoiler.Add(1);
        Car(0).SelectedSpoiler = 1;
        Game.StatsData.SeenTutorial = true;
        BootReturning();
        // Each of the five races is started and left from the pause menu. Five is the number of
        // races the test expects to wear the parts out.
        for (var race = 0; race < 5; race++)
        {
            Click("PlayButton", 15);
            Click("EndlessModeButton", 1);
            WaitForRun();
            Click("PauseButton", 1);
            Click("PauseMainMenuButton", 1);
            Assert.True(EngineLoop.StepUntil(() => Application.loadedLevelName == GameScenes.MainMenu && MainMenu.Instance != null, 900));
            EngineLoop.Step(30);
        }
        // With worn parts, pressing Endless opens the garage instead of loading the race scene.
        Game.StatsData.Cash = 5;
        Game.StatsData.Gem = 0;
        Click("PlayButton", 15);
        Click("EndlessModeButton", 60);
        Assert.True(Shown(Root + "GarageMenu"));
        Assert.Equal(GameScenes.MainMenu, Application.loadedLevelName);

        Click("CustomizeButton", 10);
        Assert.True(Shown(Garage + "Main/WheelButton/RepairIcon"));
        Click("WheelButton", 10);
        Click("ItemButton1", 10);
        // Both repair buttons are pressed with 5 cash and 0 gems. Neither starts a repair, and the
        // Repair menu stays open.
        Click("CashRepairButton", 10);
        Click("GemRepairButton", 10);
        Assert.True(Shown(Garage + "Repair"));
        Assert.Null(Car(0).GetRepairInfo(wheel));

        // A cash repair costs 10 (100 to 90) and saves a repair record at once. Reopening the item
        // shows it under repair, with its cash button hidden.
        Game.StatsData.Cash = 100;
        Click("CashRepairButton", 10);
        Assert.Equal(90, Game.StatsData.Cash);
        Assert.NotNull(Saved().GetGarageCarState(0).GetRepairInfo(wheel));
        Click("ItemButton1", 10);
        Assert.True(Shown(Garage + "Repair/RepairingGroup"));
        Assert.False(Shown(Garage + "Repair/CashRepairButton"));

        // An hour on: the garage's timer check finds the repair done.
        Car(0).GetRepairInfo(wheel).RepairFinishTime = DateTime.UtcNow.AddSeconds(-1);
        EngineLoop.Step(40);
        Assert.True(Car(0).IsWheelUsable(1));
        Assert.Null(Car(0).GetRepairInfo(wheel));

        // Two presses of back go from Repair to the garage Main menu, to reach the spoiler. A gem
        // repair costs 1 gem (3 to 2) and makes the part usable with no timer.
        Game.StatsData.Gem = 3;
        Click("GarageBackButton", 10);
        Click("GarageBackButton", 10);
        Click("SpoilerButton", 10);
        Click("ItemButton1", 10);
        Click("GemRepairButton", 10);
        Assert.True(Car(0).IsSpoilerUsable(1));
        Assert.Equal(2, Game.StatsData.Gem);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Garage_Tuning_EachStatItsOwnLevelUpToThree()
    {
        BootReturning();
        // Three speed levels cost 1200 in total (1250 to 50). After each purchase the garage stays
        // in Tuning, so the next press buys again.
        Game.StatsData.Cash = 1250;
        Game.StatsData.Gem = 2;
        OpenGarage();
        Click("CustomizeButton", 10);
        Click("TuningButton", 10);
        Click("TuneSpeedButton", 10);
        Click("CashBuyButton", 10);
        Click("CashBuyButton", 10);
        Click("CashBuyButton", 10);
        Assert.Equal(3, (int)Car(0).SpeedRangeLevel);
        Assert.Equal(50, Game.StatsData.Cash);
        Assert.Equal(GarageMenu.SubMenu.Tuning.ToString(), GarageMenu.CurrentMenu);
        // At level 3, the top level, the speed button no longer leaves Tuning.
        Click("TuneSpeedButton", 10);
        Assert.Equal(GarageMenu.SubMenu.Tuning.ToString(), GarageMenu.CurrentMenu);

        Click("TuneAccelerationButton", 10);
        // 50 cash is too little for acceleration level 1.
        Click("CashBuyButton", 10);
        Assert.Equal(0, (int)Car(0).AccelerationLevel);
        Click("GarageBackButton", 10);

        Click("TuneNitroButton", 10);
        // Nitro level 1 costs 2 gems. Its level sprite is expected to be named one step above the
        // level number.
        Click("GemBuyButton", 10);
        Assert.Equal(1, (int)Car(0).NitroDurationLevel);
        Click("GarageBackButton", 10);
        Assert.Equal("Upgrade_Level02", GarageMenu.TuneNitroDurationLevelSprite.CurrentSprite.name);
        Assert.Equal(3, (int)Car(0).SpeedRangeLevel);
        Assert.Equal(0, Game.StatsData.Gem);
        Assert.Equal(1, (int)Saved().GetGarageCarState(0).NitroDurationLevel);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Garage_SubMenusGoBackThroughTheMenuHistory_ThenOutToTheMainMenu()
    {
        BootReturning();
        OpenGarage();
        // The garage keeps a history: Preview, Main, Tuning, BuyItem. Each back press pops one
        // entry and hides the screen left. Back from Preview leaves the garage for the main menu.
        Assert.Equal(GarageMenu.SubMenu.Preview.ToString(), GarageMenu.CurrentMenu);
        Click("CustomizeButton", 10);
        Click("TuningButton", 10);
        Click("TuneSpeedButton", 10);
        Assert.True(Shown(Garage + "BuyItem"));

        Click("GarageBackButton", 10);
        Assert.Equal(GarageMenu.SubMenu.Tuning.ToString(), GarageMenu.CurrentMenu);
        Assert.False(Shown(Garage + "BuyItem"));
        Click("GarageBackButton", 10);
        Assert.Equal(GarageMenu.SubMenu.Main.ToString(), GarageMenu.CurrentMenu);
        Assert.True(Shown(Garage + "Main"));
        Assert.False(Shown(Garage + "Tuning"));
        Click("GarageBackButton", 10);
        Assert.Equal(GarageMenu.SubMenu.Preview.ToString(), GarageMenu.CurrentMenu);
        Click("GarageBackButton", 15);
        Assert.True(Shown(Root + "MainMenu"));
        Assert.False(Shown(Root + "GarageMenu"));
        Assert.Empty(Errors());
    }
}

/// <summary>Job 12: the car's song, the music player and the music store.</summary>
public class MenuJobsMusicTests : MenuJobsTest
{
    [Fact]
    public void CarMusic_PreviewedThenBoughtForGems_ThenBlocked()
    {
        BootReturning();
        // 5 gems are too few for the car's song. With 20 it is bought for 15, and buying stops the
        // preview.
        Game.StatsData.Gem = 5;
        OpenGarage();
        Click("CustomizeButton", 10);
        Click("CarMusicButton", 10);
        var menu = GarageMenu.CarMusicMenu;
        Click("CarMusicPlayButton", 1);
        Assert.True(menu.Source.isPlaying);
        Click("CarMusicGemBuyCenterButton", 10);
        Assert.False(Game.StatsData.CarMusicIsBought(0));

        Game.StatsData.Gem = 20;
        Click("CarMusicGemBuyCenterButton", 10);
        Assert.True(Saved().CarMusicIsBought(0));
        Assert.Equal(5, Game.StatsData.Gem);
        Assert.False(menu.Source.isPlaying);

        // Once bought, the song's button no longer opens its buy menu. The block toggle acts on
        // the clip the menu played, by its name.
        Click("CarMusicButton", 10);
        Assert.False(Shown(Garage + "CarMusicMenu/CarMusicBuyMenu"));
        Click("CarMusicBlockToggle", 1);
        Assert.True(MusicManager.Instance.MusicBlocked(menu.Source.clip.name));
        Assert.Empty(Errors());
    }

    [Fact]
    public void MusicPlayer_NextPreviousAndRepeat()
    {
        BootReturning();
        // The current track is compared by reference: next must change it, and previous must bring
        // back the same object.
        var first = MusicManager.Instance.CurrentMusic;
        Click("MusicPlayerButton", 15);
        Click("MusicNextButton", 1);
        Assert.NotSame(first, MusicManager.Instance.CurrentMusic);
        // The title is song and artist joined by " - ", each taken without its bidi marks and then
        // localized as a whole.
        Assert.Equal(Shows(LocalizationManager.Instance.GetTextWithoutNbidi(MusicManager.Instance.CurrentMusic.SongName) + " - " +
            LocalizationManager.Instance.GetTextWithoutNbidi(MusicManager.Instance.CurrentMusic.ArtistName)), Text("SongNameText"));
        Click("MusicPreviousButton", 1);
        Assert.Same(first, MusicManager.Instance.CurrentMusic);
        Click("MusicRepeatAllToggle", 1);
        // The toggle writes to disk at once. The test expects the saved field RepeatOnce to be
        // true.
        Assert.True(Saved().RepeatOnce);
        Assert.Empty(Errors());
    }

    [Fact]
    public void MusicStore_TooFewGemsOpensGemStore_EnoughBuysTheSong()
    {
        BootReturning();
        // 10 gems are too few for the song, and the press jumps to the store's gems page. From the
        // traced balance (25 to 5) the song costs 20.
        Game.StatsData.Gem = 10;
        Click("MusicStoreButton", 15);
        Click("MusicBuyButton", 15);
        Assert.True(Shown(Root + "StoreMenu/Store/StorePanel/GemsPage"));
        Assert.False(Game.StatsData.MusicsBought.ContainsKey(2));

        Click("StoreBackButton", 15);
        Assert.True(Shown(Root + "Music"));
        Game.StatsData.Gem = 25;
        Click("MusicBuyButton", 1);
        Assert.True(Saved().MusicsBought.ContainsKey(2));
        Assert.Equal(5, Game.StatsData.Gem);
        // After the purchase the test expects three block toggles in the scene.
        Assert.Equal(3, Object.FindObjectsOfType<tk2dUIItem>().Count(i => i.name == "MusicBlockToggle"));
        Assert.Empty(Errors());
    }
}

/// <summary>Jobs 13 to 16: the store, billing and restore, power-up upgrades, gifts and the energy shop.</summary>
public class MenuJobsStoreTests : MenuJobsTest
{
    /// <summary>
    /// AnswerPaid is reset before base disposal, so a test that fails while it is true leaves later
    /// tests with unpaid billing.
    /// </summary>
    public override void Dispose()
    {
        Bazaar_IABAndroid.AnswerPaid = false;
        base.Dispose();
    }

    [Fact]
    public void Store_BoosterForGems_OwnedOneIsNotSoldAgain_TooFewGemsShowsTheDialogue()
    {
        BootReturning();
        // The 2x coin booster costs 150 gems (200 to 50). A second press on an owned booster
        // charges nothing.
        Game.StatsData.Gem = 200;
        Click("StoreButton", 15);
        Click("StoreTabItems", 15);
        Click("Item2xCoinButton", 5);
        Assert.True(Saved().BoosterItemCoin);
        Assert.Equal(50, Game.StatsData.Gem);
        Click("Item2xCoinButton", 5);
        Assert.Equal(50, Game.StatsData.Gem);

        // The remaining 50 gems are too few for the life booster. The not-enough-money dialogue
        // opens and its close button hides it.
        Click("Item2xLifeButton", 5);
        Assert.False(Game.StatsData.BoosterItemHealth);
        Assert.True(Shown(Root + "StoreMenu/Store/StorePanel/NotEnoughMoneyDialogue"));
        Click("NotEnoughCloseButton", 5);
        Assert.False(Shown(Root + "StoreMenu/Store/StorePanel/NotEnoughMoneyDialogue"));
        Assert.Empty(Errors());
    }

    [Fact]
    public void Store_GemPackBilledUnpaidGivesNothing_PaidGivesGems_RestoreFindsNothing()
    {
        BootReturning();
        Click("HudGemButton", 15);
        // An unpaid billing answer leaves the starting 10 gems as they are. With AnswerPaid set,
        // the second pack adds 600 (10 to 610) and the HUD text follows.
        Click("GemPack1Button", 10);
        Assert.Equal(10, Game.StatsData.Gem);
        Assert.False(Game.StatsData.PaidAnything);

        Bazaar_IABAndroid.AnswerPaid = true;
        Click("GemPack2Button", 10);
        Assert.Equal(610, Game.StatsData.Gem);
        Assert.Equal("610", Text("GemText"));
        Bazaar_IABAndroid.AnswerPaid = false;

        Click("StoreBackButton", 15);
        Click("SettingButton", 15);
        // Restore reports that the check is done, but adds nothing: gems stay at 610 and the coin
        // booster stays unowned.
        Click("RestorePurchasesButton", 10);
        Assert.True(Toasted("بررسی خریدها تکمیل شد."));
        Assert.Equal(610, Game.StatsData.Gem);
        Assert.False(Game.StatsData.BoosterItemCoin);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Upgrades_PowerUpLevelsUpForGems_TooFewGemsOpensGemPage_TopLevelIsComplete()
    {
        // Roller starts at level 4 so one purchase takes it to its top level.
        Game.StatsData.GetUpgradeLevel(InAppProduct.UpgradeRoller).Value = 4;
        BootReturning();
        Game.StatsData.Gem = 200;
        Click("UpgradeStoreButton", 15);
        // Traced costs: nitro level 1 costs 10 (200 to 190), and its tile then shows 20 for the
        // next level. Roller level 5 costs 160 (190 to 30).
        Click("UpgradeNitroButton", 1);
        Assert.Equal(1, (int)Saved().GetUpgradeLevel(InAppProduct.UpgradeNitro));
        Assert.Equal(190, Game.StatsData.Gem);
        Assert.Equal("20", TextAt(Root + "StoreMenu/Store/StorePanel/UpgradePage/ItemUpgradeMenu/UpgradeNitroTile/UpgradeNitroButton/PriceText"));

        Click("UpgradeRollerButton", 1);
        Assert.Equal(5, (int)Game.StatsData.GetUpgradeLevel(InAppProduct.UpgradeRoller));
        Assert.Equal(30, Game.StatsData.Gem);
        // At the top level the tile swaps its buy button for the complete mark.
        Assert.True(Shown(Root + "StoreMenu/Store/StorePanel/UpgradePage/ItemUpgradeMenu/UpgradeRollerTile/UpgradeComplete"));
        Assert.False(Shown(Root + "StoreMenu/Store/StorePanel/UpgradePage/ItemUpgradeMenu/UpgradeRollerTile/UpgradeRollerButton"));

        // Two invincibility levels use the last 30 gems, 10 then 20. Nitro then fails with 0 gems
        // and opens the gems page without changing its level.
        Click("UpgradeInvincibilityButton", 1);
        Click("UpgradeInvincibilityButton", 15);
        Assert.Equal(2, (int)Game.StatsData.GetUpgradeLevel(InAppProduct.UpgradeInvincibility));
        Assert.Equal(0, Game.StatsData.Gem);
        Click("UpgradeNitroButton", 15);
        Assert.Equal(1, (int)Game.StatsData.GetUpgradeLevel(InAppProduct.UpgradeNitro));
        Assert.True(Shown(Root + "StoreMenu/Store/StorePanel/GemsPage"));
        Assert.Empty(Errors());
    }

    [Fact]
    public void Gifts_DailyGiftOncePerDay_RateGiftOnce()
    {
        BootReturning();
        Click("GiftButton", 1);
        // The daily gift button may take up to 300 frames to appear after the gift menu opens.
        Assert.True(EngineLoop.StepUntil(() => HasButton("DailyGiftButton"), 300));
        Click("DailyGiftButton", 10);
        var money = Game.StatsData.Gem + Game.StatsData.Cash;
        // The daily gift is expected to raise gems plus cash above 110. The time of the claim is
        // saved as the gift menu's current time.
        Assert.True(money > 110);
        Assert.Equal(GiftMenu.CurrentUtcTime, Saved().LastDailyGiftTime);
        Click("GiftBackButton", 1);
        // StepUntil returning false means the button did not come back within 60 frames. The hub
        // shows the off marker instead.
        Assert.False(EngineLoop.StepUntil(() => HasButton("DailyGiftButton"), 60));
        Assert.True(Shown(Root + "GiftMenu/Gifts/Hub/DailyGiftOff"));

        var gems = Game.StatsData.Gem;
        // The rate gift gives 5 gems once, saved at once. A second press adds nothing.
        Click("RateGiftButton", 1);
        Assert.Equal(gems + 5, Saved().Gem);
        Assert.True(Shown(Root + "GiftMenu/Gifts/Hub/RateGiftButton/DoneGraphic"));
        Click("RateGiftButton", 1);
        Assert.Equal(gems + 5, Game.StatsData.Gem);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Gifts_AdGiftIsOffWithoutAnAd_AWatchedVideoGivesIt()
    {
        BootReturning();
        Click("GiftButton", 30);
        // With no ad ready, the hub shows the off marker in place of the ad gift button.
        Assert.True(Shown(Root + "GiftMenu/Gifts/Hub/AdGiftOff"));
        Assert.False(Shown(Root + "GiftMenu/Gifts/Hub/AdGiftButton"));

        // The ad plug-in's answer for a video watched to its end.
        var money = Game.StatsData.Gem + Game.StatsData.Cash;
        // The completion callback is called directly, with true for a finished video. One gift
        // record is saved.
        GameManager.Instance.AdPlayOnVideoComplete(true);
        Assert.True(Game.StatsData.Gem + Game.StatsData.Cash > money);
        Assert.Single(Saved().LastAdPlayGifts);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Eshantion_CoinGiftFromItsButton_GivenOnce()
    {
        BootReturning();
        // The services check for a gift again once the internet check answers.
        Assert.True(EngineLoop.StepUntil(() => InternetConnectionDetector.Instance.HasInternetConnection, 300));
        EngineLoop.Step(2);
        Assert.True(EngineLoop.StepUntil(() => Shown(Root + "MainMenu/EshantionCoinButton"), 300));
        Assert.False(Shown(Root + "MainMenu/EshantionGemButton"));
        Click("EshantionCoinButton", 10);
        // The coin gift sets saved cash to 600. Its entry 1 is marked received, so the button
        // hides and stays hidden after another visit to the menu.
        Assert.Equal(600, Saved().Cash);
        Assert.True(Game.StatsData.EshantionsReceivedTable.ContainsKey(1));
        Assert.False(Shown(Root + "MainMenu/EshantionCoinButton"));

        Click("SettingButton", 15);
        Click("SettingBackButton", 15);
        Assert.False(Shown(Root + "MainMenu/EshantionCoinButton"));
        Assert.Equal(600, Game.StatsData.Cash);
        Assert.Empty(Errors());
    }

    [Fact]
    public void EnergyShop_FromTheFuelPage_FillAndBiggerTank_FullTankNotRefilled_TooFewGemsOpensGemStore()
    {
        BootReturning();
        Game.StatsData.SetEnergy(1);
        // One energy, with the last refill 200 seconds ago, sets the timer text checked below.
        Game.StatsData.EnergyLastRefillTime = InternetTime.Instance.CurrentTime.AddSeconds(-200);
        Game.StatsData.Gem = 30;
        Click("HudCashButton", 15);               // the store's fuel page shows the energy shop's price and time
        Assert.Equal("5", TextAt(Root + "StoreMenu/Store/StorePanel/FuelPage/FuelRefillButton/PriceText"));
        // The store's fuel page reads its price and refill time from the energy shop.
        Assert.StartsWith("00:06:", Text("EnergyTimeText"));
        Click("FuelRefillButton", 15);
        Assert.False(Shown(Root + "EnergyShop/EnergyShopMenu/VideoEnergyGroup/EnergyVideoButton"));
        // Filling costs 5 gems (30 to 25) and tops the tank up to 5. Program.Click returns false
        // afterwards because a full tank has no active fill button.
        Click("EnergyFillButton", 1);
        Assert.Equal(5, Game.StatsData.Energy);
        Assert.Equal(25, Game.StatsData.Gem);
        Assert.False(Program.Click("EnergyFillButton"));

        // A bigger tank costs 20 gems (25 to 5), raises the size to 6 and fills the tank to the
        // new size.
        Click("EnergySizeButton", 1);
        Assert.Equal(6, Saved().EnergySize);
        Assert.Equal(6, Game.StatsData.Energy);
        Assert.Equal(5, Game.StatsData.Gem);

        // 5 gems are too few for the next size: the size stays 6 and the gems page opens.
        Click("EnergySizeButton", 15);
        Assert.Equal(6, Game.StatsData.EnergySize);
        Assert.True(Shown(Root + "StoreMenu/Store/StorePanel/GemsPage"));
        Assert.Empty(Errors());
    }
}

/// <summary>Jobs 17 to 19: settings, social, info and credits, fan pack and the special ad.</summary>
public class MenuJobsOtherTests : MenuJobsTest
{
    /// <summary>
    /// Set only by the SpecialAd test. Dispose stops it and removes the host mappings that test
    /// added.
    /// </summary>
    StandInServer _adServer;

    public override void Dispose()
    {
        Bazaar_IABAndroid.AnswerPaid = false;
        if (_adServer != null)
        {
            _adServer.Stop();
            EngineLoop.HostMap.Remove("203.0.113.10");
            EngineLoop.HostMap.Remove("www.settings-backup.example");
        }
        base.Dispose();
    }

    [Fact]
    public void Settings_TogglesApplyAtOnce_SavedOnClose()
    {
        // Each toggle takes effect at once, but the profile is only written when the settings
        // screen closes.
        BootReturning();
        Click("SettingButton", 15);
        Click("FxToggle", 1);
        Click("MusicToggle", 1);
        Click("SwipeControlToggle", 1);
        Click("TutorialToggle", 1);
        float volume;
        Assert.True(AudioManager.Instance.MasterMixer.GetFloat(AudioManager.AudioParameterName.MusicVolume.ToString(), out volume));
        // The music toggle mutes by setting the mixer's music volume, which the test reads back as
        // -80.
        Assert.Equal(-80f, volume);
        Assert.True(Game.StatsData.FxMute && Game.StatsData.TapControl && GameDesignSettings.Instance.ShowTutorial);
        // Before the screen closes, the disk still holds the unmuted music setting.
        Assert.False(Saved().MusicMute);

        Click("SettingBackButton", 15);
        var saved = Saved();
        Assert.True(saved.FxMute && saved.MusicMute && saved.TapControl);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Social_StatsLeaderboardProfileAndMap()
    {
        // Three plays, map point 1 reached and one bought wheel on car 0, all set before boot,
        // give the numbers checked in stats, the map and the parts count.
        Game.StatsData.PlayCount = 3;
        Game.StatsData.LastMapPoint = 1;
        Car(0).OwnedWheels.Add(1);
        BootReturning();
        Click("SocialButton", 15);
        Click("StatsButton", 5);
        // A stats row is found by its localized title, and its value text is returned.
        Func<string, string> stat = name => Object.FindObjectsOfType<StatScrollItem>()
            .First(r => r.TitleText.text == LocalizationManager.Instance.GetText("MenuStats." + name)).StateText.text;
        Assert.Equal(Shows(3), stat("PlayCount"));
        // Bought parts only: the stock wheel and spoiler are not counted.
        Assert.Equal(Shows("1 / 12"), stat("WheelPurchaseCount"));
        Assert.Equal(Shows("0 / 12"), stat("SpoilerPurchaseCount"));

        Click("SocialBackButton", 5);
        Click("LeaderboardButton", 30);
        // The shipped rivals on car 0's board, then the new player's score of 0.
        var rows = Object.FindObjectsOfType<LeaderboarTileItem>().OrderBy(r => r.UserInfo.Rank).Select(r => r.NameText.text);
        Assert.Equal(new[] { "Arash", "Sara", "Kaveh", Game.StatsData.ProfileName }, rows);
        Assert.Equal("4", Text("SelfRankText"));

        Click("SocialBackButton", 5);
        Click("ProfileButton", 5);
        Assert.Equal(Game.StatsData.AccountNumber.ToString(), Text("AccountNumberText"));

        Click("SocialBackButton", 5);
        Click("MapButton", 5);
        // Map points are ordered by index. With LastMapPoint 1, only the first two points show
        // their icon.
        var points = Object.FindObjectsOfType<PointInfo>().OrderBy(p => p.Index).ToArray();
        Assert.Equal(GameDesignSettings.Instance.MapPoints.Length, points.Length);
        Assert.Equal(new[] { true, true, false }, points.Take(3).Select(p => p.PointIcon.gameObject.activeSelf));
        Assert.Equal(GameDesignSettings.Instance.MapPoints[2].Distance.ToString(), points[2].DistanceText.text);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Leaderboards_ReopenedAfterTheTwoMinuteCacheShowTheirListAtTheTop_ATabTappedWhileTheCarsBoardReloadsShowsTheOnlineList()
    {
        BootReturning();
        // Left while the screen still slides in, reopened when the boards are no longer fetched again.
        Click("SocialButton", 1);
        Click("LeaderboardButton", 1);
        Click("SocialBackButton", 1);
        // 3700 frames pass before reopening, which the test takes to be past the cache time named
        // in the test.
        EngineLoop.Step(3700);
        Click("LeaderboardButton", 30);
        var rows = Object.FindObjectsOfType<LeaderboarTileItem>().OrderBy(r => r.UserInfo.Rank).Select(r => r.NameText.text);
        Assert.Equal(new[] { "Arash", "Sara", "Kaveh", Game.StatsData.ProfileName }, rows);
        var list = LeaderboardManager.Instance.LeaderboardList;
        // The list is scrolled to its top when its first row sits ButtonOffset below the top of
        // the boundary, to three decimals.
        Assert.Equal(list.Boundary.bounds.max.y - list.ButtonOffset, list.ButtonRoot.position.y, 3);

        Click("SocialBackButton", 5);
        Click("SocialBackButton", 15);
        // A bought car becomes the player's car: its board is fetched when the leaderboard opens (a moment on a
        // phone, a frame here), and the weekly tab is tapped meanwhile.
        Game.StatsData.Gem = 50;
        OpenGarage();
        Click("NextCarButton", 60);
        Click("PreviewGemBuyButton", 10);
        Assert.Equal(1, Game.StatsData.CarIndex);
        Click("GarageBackButton", 15);
        Click("SocialButton", 15);
        // SimulateClick is called directly with no frame stepped, so the weekly tab is pressed
        // before a frame passes. The board shown must still be the online weekly list.
        Object.FindObjectsOfType<tk2dUIItem>().First(i => i.name == "NetLeaderboardButton").SimulateClick();
        Object.FindObjectsOfType<tk2dUIItem>().First(i => i.name == "WeeklyTab" && i.isActiveAndEnabled).SimulateClick();
        Assert.True(LeaderboardManager.Instance.LeaderboardUI.activeSelf);
        Assert.Same(ServiceManager.Instance.NetWeeklyLeaderboard, LeaderboardManager.Instance.CurrentLeaderboardUserInfos);
        EngineLoop.Step(5);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Profile_SignInWithEmptyOrWrongFieldsFails_WithTheAccountsNameAndPasswordSucceeds()
    {
        BootReturning();
        // The account is made through the service before signing in. Two frames let the request
        // answer.
        var accounts = new UserAccountService();
        accounts.CreateAsync(ServiceManager.AppCode, "racer", "racer@mail.example", "Racer", "secret", null);
        EngineLoop.Step(2);
        Click("SocialButton", 15);
        Click("ProfileButton", 5);
        Click("LoginPageButton", 5);
        // Signing in with both fields empty shows the failed message.
        Click("SignInButton", 5);
        Assert.True(Shown(Root + "SocialMenu/Social/Profile/ProfileMenu/LoginPage/SignInFailedMessage"));

        // A second press on the active field, then Return on it: each entry is submitted once.
        var submits = 0;
        // The handler counts submits. The first press plus the press inside Type give one submit
        // after typing, and Return on the active field gives the second.
        Object.FindObjectsOfType<TextMeshField>().First(f => f.name == "UserNameField").TextSubmited += () => submits++;
        Click("UserNameField", 0);
        Type("UserNameField", "racer");
        EngineLoop.Step(2);
        Assert.Equal(1, submits);
        Click("UserNameField", 0);
        Input.PressKey(KeyCode.Return);
        EngineLoop.Step(3);
        Assert.Equal(2, submits);
        // The right name with a wrong password fails. The account's password then signs in, opens
        // the profile front page and saves both name and password.
        Type("PasswordField", "wrong");
        Click("SignInButton", 10);
        Assert.True(Shown(Root + "SocialMenu/Social/Profile/ProfileMenu/LoginPage/SignInFailedMessage"));

        Type("PasswordField", "secret");
        Click("SignInButton", 10);
        Assert.True(Shown(Root + "SocialMenu/Social/Profile/ProfileMenu/FrontPage"));
        var saved = Saved();
        Assert.Equal("racer", saved.ProfileName);
        Assert.Equal("secret", saved.Password);
        Assert.Equal(saved.AccountNumber.ToString(), Text("AccountNumberText"));
        Assert.Empty(Errors());
    }

    static void ReloadMainMenu()
    {
        // The scene is loaded again directly. The wait accepts either root, since the special ad
        // opens in place of the main menu.
        Application.LoadLevel(GameScenes.MainMenu);
        Assert.True(EngineLoop.StepUntil(() => Shown(Root + "MainMenu") || Shown(Root + "SpecialAd"), 60));
        EngineLoop.Step(15);
    }

    /// <summary>The player presses the text field and types on the keyboard it opens.</summary>
    static void Type(string field, string text)
    {
        // Program.Type returns false when the press did not open a keyboard on the field.
        Click(field, 0);
        Assert.True(Program.Type(text), "no open keyboard");
    }

    [Fact]
    public void Info_CreditsRollAndBackLeadsOut()
    {
        BootReturning();
        Click("InfoButton", 15);
        Click("CreditButton", 2);
        // The credits scroll on their own, so the content's height has changed after 30 frames.
        var content = GameObject.Find(Root + "Info/InfoMenu/Credit/CreditMenu/CreditContent").transform;
        var start = content.position.y;
        EngineLoop.Step(30);
        Assert.NotEqual(start, content.position.y);
        // The first back returns to the info hub and the second to the main menu.
        Click("InfoBackButton", 5);
        Assert.True(Shown(Root + "Info/InfoMenu/Hub"));
        Click("InfoBackButton", 15);
        Assert.True(Shown(Root + "MainMenu"));
        Assert.Empty(Errors());
    }

    [Fact]
    public void FanPack_UnpaidBillReturnsToMain_PaidGivesGemsAndHidesIt()
    {
        // Eight plays, and the shipped gift package marked as received, are what the test needs
        // for the fan pack button to show.
        Game.StatsData.PlayCount = 8;
        // The fan pack is offered while no gift package is: the shipped one is taken.
        Game.StatsData.EshantionsReceivedTable[1] = true;
        BootReturning();
        Click("FanItemButton", 15);
        // An unpaid bill returns to the main menu with nothing given. Paid, the pack adds 700 gems
        // (10 to 710), and its button is hidden.
        Click("FanItemBuyButton", 15);
        Assert.True(Shown(Root + "MainMenu"));
        Assert.False(Game.StatsData.FanItemPurchased);
        Assert.Equal(10, Game.StatsData.Gem);

        Bazaar_IABAndroid.AnswerPaid = true;
        Click("FanItemButton", 15);
        Click("FanItemBuyButton", 15);
        Assert.True(Game.StatsData.FanItemPurchased);
        Assert.Equal(710, Game.StatsData.Gem);
        Assert.True(Shown(Root + "MainMenu"));
        Assert.False(Shown(Root + "MainMenu/FanItemButton"));
        Assert.Empty(Errors());
    }

    [Fact]
    public void SpecialAd_ShownAtStartUntilFollowedOrRefused()
    {
        // A second server is served from a folder under this test's DataPath. Its settings are the
        // shipped ones with the special ad active, code 3, and a link and image URL on that
        // server.
        var folder = Path.Combine(EngineLoop.DataPath, "adserver");
        Directory.CreateDirectory(Path.Combine(folder, "CheckFiles"));
        var settings = File.ReadAllText(Path.Combine(EngineLoop.ResourcesPath, "Server", "TGMW.Settings2.txt")).Replace(
            "\"SpecialAd\": { \"Active\": false, \"Code\": \"\", \"Link\": \"\", \"URL\": \"\" }",
            "\"SpecialAd\": { \"Active\": true, \"Code\": \"3\", \"Link\": \"http://www.game-store.example/app/game2\", \"URL\": \"http://203.0.113.10:9801/special.png\" }");
        File.WriteAllText(Path.Combine(folder, "TGMW.Settings2.txt"), settings);
        // The same settings file is written both at the folder root and under CheckFiles, so
        // either request the game makes finds the active ad.
        File.WriteAllText(Path.Combine(folder, "CheckFiles", "TGMW.Settings2.txt"), settings);
        File.WriteAllBytes(Path.Combine(folder, "special.png"), Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
        _adServer = new StandInServer();
        _adServer.Start(folder);
        // Both the image host and the backup settings host go to the second server. Dispose
        // removes these two entries again.
        EngineLoop.HostMap["203.0.113.10"] = _adServer.BaseUrl;
        EngineLoop.HostMap["www.settings-backup.example"] = _adServer.BaseUrl;

        // The ad's image comes after the settings; the main menu shows the ad when it next opens.
        BootReturning();
        // The image arrives after the settings, so the ad can only show on a later opening of the
        // main menu.
        Assert.True(EngineLoop.StepUntil(() => GlobalSettings.Instance.SpecialAdImage != null, 300));
        ReloadMainMenu();
        Assert.True(Shown(Root + "SpecialAd"));
        Assert.False(Shown("MainMenuUI/InfoHud"));
        // A unit of energy comes back while the ad is up: the hidden gauge shows it when the HUD returns.
        Game.StatsData.SetEnergy(1);
        // Setting the last refill time one full interval ago makes one unit come back within 30
        // frames, while the HUD is hidden.
        Game.StatsData.EnergyLastRefillTime = InternetTime.Instance.CurrentTime.AddSeconds(-GameDesignSettings.Instance.EnergyRefillInterval);
        Assert.True(EngineLoop.StepUntil(() => Game.StatsData.Energy == 2, 30));
        Click("SpecialAdLaterButton", 15);
        Assert.True(Shown(Root + "MainMenu"));
        Assert.True(Shown("MainMenuUI/InfoHud"));
        // Once the HUD is back, the energy gauge's shader shows the new level: 2 of the tank size,
        // to three decimals.
        Assert.Equal(2f / Game.StatsData.EnergySize, MainMenu.Instance.EnergyGUI.RadialProgressBar.GetComponent<Renderer>().material.GetFloat("_CurrentPercent"), 3);

        // "Later" does not mark the ad as seen, so it shows again on the next load.
        ReloadMainMenu();
        Assert.True(Shown(Root + "SpecialAd"));
        Click("SpecialAdNowButton", 15);
        // "Now" opens the ad's link and saves code 3 as seen. After that the next load shows the
        // main menu with no ad.
        Assert.Contains("http://www.game-store.example/app/game2", Application.OpenedUrls);
        Assert.Equal(3, Saved().SpecialAdSeenCode);

        ReloadMainMenu();
        Assert.False(Shown(Root + "SpecialAd"));
        Assert.True(Shown(Root + "MainMenu"));
        Assert.Empty(Errors());
    }
}

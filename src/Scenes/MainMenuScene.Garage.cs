using UnityEngine;

/// <summary>
/// The garage: the GarageMenu with one child per GarageMenu.SubMenu (Preview with the car carousel and the
/// car's buy panel, Main with the part hub, Tuning, Kit, ItemList, KitColor, BuyItem, Repair, CarMusicMenu
/// and the plain ones), its back and race buttons, the car's name, rate and lock icon, and the car stage it
/// reads from the car info group.
/// </summary>
public static partial class MainMenuScene
{
    static GameObject BuildGarageRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("GarageMenu", parent);
        var garage = SceneKit.Node<GarageMenu>("Garage", root.transform);
        var go = garage.gameObject;
        garage.MenuRoot = go;
        garage.CarInfoGroup = _carInfoGroup;

        var stage = _carInfoGroup.transform.Find("CarStage");
        garage.CarStageBounds = stage.Find("CarStageBounds").GetComponent<BoxCollider>();
        garage.CameraPivotYTfm = stage.Find("CameraPivotY");
        garage.CameraPivotXTfm = stage.Find("CameraPivotY/CameraPivotX");
        garage.ModelRoot = stage.Find("ModelRoot");
        garage.ModelRootNet = SceneKit.Node("ModelRootNet", stage).transform;
        // The car's name, rate and lock icon: only the garage fills them, so they show in the garage only.
        var info = SceneKit.Node("CarInfoHud", root.transform);
        garage.CarNameText = SceneKit.Text("CarNameText", info.transform);
        garage.CarRateText = SceneKit.Text("CarRateText", info.transform);
        garage.CarLockIcon = SceneKit.Sprite("CarLockIcon", info.transform, "Lock_Icon").gameObject;
        garage.CarLockIcon.SetActive(false);

        Btn("GarageBackButton", garage.transform, garage, "BackToPrevious");
        Btn("StartRaceButton", garage.transform, garage, "OnStartRacePress");

        // Sub-menus, one per GarageMenu.SubMenu, named by it.
        var main = MenuScreen("Main", garage.transform);
        garage.HubButtonKit = SelectButton("KitButton", main.transform, 0, go, "OnKitPressed");
        garage.HubButtonWheel = SelectButton("WheelButton", main.transform, 1, go, "OnAssetsWheelPressed");
        garage.HubButtonSpoiler = SelectButton("SpoilerButton", main.transform, 2, go, "OnAssetsSpoilerPressed");
        garage.HubButtonMaterial = SelectButton("PaintButton", main.transform, 3, go, "OnAssetsMaterialPressed");
        Btn("TuningButton", main.transform, garage, "OnTuningPressed");
        Btn("AssetsHubButton", main.transform, garage, "OnAssetsHubPressed");
        Btn("ItemsButton", main.transform, garage, "OnItemsPressed");
        Btn("GarageMusicButton", main.transform, garage, "OnMusicPressed");
        Btn("CarMusicButton", main.transform, garage, "OnCarMusicPressed");

        var tuning = MenuScreen("Tuning", garage.transform);
        garage.TuneSpeedLevelSprite = SceneKit.Sprite("SpeedLevel", tuning.transform, "Upgrade_Level01");
        garage.TuneSpeedIcon = SceneKit.Sprite("SpeedIcon", tuning.transform, "Tune_Speed");
        Btn("TuneSpeedButton", tuning.transform, garage, "OnTuneSpeedPressed");
        garage.TuneAccelerationLevelSprite = SceneKit.Sprite("AccelerationLevel", tuning.transform, "Upgrade_Level01");
        garage.TuneAccelerationIcon = SceneKit.Sprite("AccelerationIcon", tuning.transform, "Tune_Acceleration");
        Btn("TuneAccelerationButton", tuning.transform, garage, "OnTuneAccelerationPressed");
        garage.TuneNitroDurationLevelSprite = SceneKit.Sprite("NitroDurationLevel", tuning.transform, "Upgrade_Level01");
        garage.TuneNitroDurationIcon = SceneKit.Sprite("NitroDurationIcon", tuning.transform, "Tune_Nitro");
        Btn("TuneNitroButton", tuning.transform, garage, "OnTuneNitroDurationPressed");
        garage.TuneHealthLevelSprite = SceneKit.Sprite("HealthLevel", tuning.transform, "Upgrade_Level01");
        garage.TuneHealthIcon = SceneKit.Sprite("HealthIcon", tuning.transform, "Tune_Health");
        Btn("TuneHealthButton", tuning.transform, garage, "OnTuneHealthPressed");
        garage.TuneHandlingLevelSprite = SceneKit.Sprite("HandlingLevel", tuning.transform, "Upgrade_Level01");
        garage.TuneHandlingIcon = SceneKit.Sprite("HandlingIcon", tuning.transform, "Tune_Handling");
        Btn("TuneHandlingButton", tuning.transform, garage, "OnTuneHandlingPressed");

        // The kit page shows body 1 (the kit): buy, fit, repair it, or go back to the stock body.
        var kit = MenuScreen("Kit", garage.transform);
        garage.KitSprite = SceneKit.Sprite("KitSprite", kit.transform);
        garage.KitBuyButton = Btn("KitBuyButton", kit.transform, garage, "OnBody2Selected").gameObject;
        garage.KitInstallButton = Btn("KitInstallButton", kit.transform, garage, "OnBody2Selected").gameObject;
        garage.KitRemoveButton = Btn("KitRemoveButton", kit.transform, garage, "OnBody1Selected").gameObject;
        garage.KitRepairButton = Btn("KitRepairButton", kit.transform, garage, "OnBody2Selected").gameObject;

        MenuScreen("AssetsHub", garage.transform);
        MenuScreen("AssetsWheel", garage.transform);
        MenuScreen("AssetsSpoiler", garage.transform);
        MenuScreen("AssetsMaterial", garage.transform);

        // Wheels, spoilers or stock-body paints: one button per part tier, picked by its index.
        var itemList = MenuScreen("ItemList", garage.transform);
        garage.ItemListButtonsRoot = SceneKit.Node("ItemButtons", itemList.transform).transform;
        for (var i = 0; i < 5; i++) SelectButton("ItemButton" + i, garage.ItemListButtonsRoot, i, null, null);

        MenuScreen("Items", garage.transform);
        var music = MenuScreen("Music", garage.transform);
        Btn("CarMusicBuyButton", music.transform, garage, "OnCarMusicSelected");

        garage.BuyMenu = BuyMenu("BuyItemMenu", MenuScreen("BuyItem", garage.transform).transform, "");
        garage.RepairMenu = BuildRepairMenu(garage.transform);
        garage.PreviewMenu = BuildPreview(garage);
        garage.CarMusicMenu = BuildCarMusicMenu(garage.transform);

        // Kit bodies' paints: one button per paint, sent to OnMaterialSelected with its index.
        var kitColor = MenuScreen("KitColor", garage.transform);
        for (var i = 0; i < 5; i++) SelectButton("KitColorButton" + i, kitColor.transform, i, go, "OnMaterialSelected");
        return root;
    }

    /// <summary>The car's page: the carousel, the owned car's group (customize, and select or its selected
    /// mark: only an owned car can be selected), the buy panel for one not owned, and the previous/next car
    /// buttons.</summary>
    static PreviewMenu BuildPreview(GarageMenu garage)
    {
        var preview = MenuScreen("Preview", garage.transform).AddComponent<PreviewMenu>();
        preview.CarSpecSprite = SceneKit.Sprite("CarSpecSprite", preview.transform);
        preview.CusomizeButton = SceneKit.Node("OwnedCarGroup", preview.transform);
        Btn("CustomizeButton", preview.CusomizeButton.transform, garage, "OnCustomizePressed");
        preview.SelectOn = Btn("SelectCarButton", preview.CusomizeButton.transform, preview, "OnSelectPress").gameObject;
        preview.SelectOff = SceneKit.Sprite("CarSelectedMark", preview.CusomizeButton.transform, "Selected_Mark").gameObject;
        preview.BuyMenu = BuyMenu("PreviewBuyMenu", preview.transform, "Preview");
        Btn("PreviousCarButton", preview.transform, garage, "OnLeftCarPressed");
        Btn("NextCarButton", preview.transform, garage, "OnRightCarPressed");

        var carousel = SceneKit.Node<CarSelectionCarosol>("CarSelectionCarosol", preview.transform);
        carousel.transform.localPosition = new Vector3(0, -3.5f, 0);
        carousel.ViewCamera = _camera;
        carousel.GarageMenu = garage;
        carousel.Boundary = carousel.gameObject.AddComponent<BoxCollider>();
        carousel.Boundary.size = new Vector3(8, 1.5f, 1);
        carousel.ButtonRoot = SceneKit.Node("CarButtons", carousel.transform).transform;
        carousel.CarButtonPrefab = CarButtonPrefab();
        return preview;
    }

    /// <summary>A buy panel: the item's icon and text, the lock shown below the item's level, and the gem
    /// (beside cash or centred alone) and cash buttons with their prices; the tuning layout swaps the icon
    /// for the tune's icon and level.</summary>
    static BuyItemMenu BuyMenu(string name, Transform parent, string prefix)
    {
        var buy = SceneKit.Node<BuyItemMenu>(name, parent);
        buy.DescriptionText = SceneKit.Text("DescriptionText", buy.transform);
        buy.LockGroup = SceneKit.Node("LockGroup", buy.transform, false);
        SceneKit.Sprite("LockIcon", buy.LockGroup.transform, "Lock_Icon");
        buy.OpenGroup = SceneKit.Node("OpenGroup", buy.transform);
        buy.NormalContentRoot = SceneKit.Node("NormalContent", buy.OpenGroup.transform);
        buy.Icon = SceneKit.Sprite("Icon", buy.NormalContentRoot.transform);
        buy.TuneContentRoot = SceneKit.Node("TuneContent", buy.OpenGroup.transform, false);
        buy.TuneIcon = SceneKit.Sprite("TuneIcon", buy.TuneContentRoot.transform);
        buy.TuneLevelSprite = SceneKit.Sprite("TuneLevelSprite", buy.TuneContentRoot.transform);

        var gem = Btn(prefix + "GemBuyButton", buy.OpenGroup.transform, buy, "OnGoldBuyPressed");
        buy.GoldBuyButton = gem.gameObject;
        buy.GoldPriceText = SceneKit.Text("PriceText", gem.transform);
        var gemCenter = Btn(prefix + "GemBuyCenterButton", buy.OpenGroup.transform, buy, "OnGoldBuyPressed");
        buy.GoldBuyButtonCenter = gemCenter.gameObject;
        buy.GoldPriceTextCenter = SceneKit.Text("PriceText", gemCenter.transform);
        var cash = Btn(prefix + "CashBuyButton", buy.OpenGroup.transform, buy, "OnCashBuyPressed");
        buy.CashBuyButton = cash.gameObject;
        buy.CashPriceText = SceneKit.Text("PriceText", cash.transform);
        return buy;
    }

    /// <summary>The repair panel of a worn part: free, cash and gem repairs with their durations and prices,
    /// and the time left while a repair runs.</summary>
    static RepairMenu BuildRepairMenu(Transform garage)
    {
        var repair = MenuScreen("Repair", garage).AddComponent<RepairMenu>();
        var free = Btn("FreeRepairButton", repair.transform, repair, "OnFreeRepairPressed");
        repair.FreeRepairButton = free.gameObject;
        repair.FreeDurationText = SceneKit.Text("DurationText", free.transform);
        var cash = Btn("CashRepairButton", repair.transform, repair, "OnCashRepairPressed");
        repair.CashRepairButton = cash.gameObject;
        repair.CashDurationText = SceneKit.Text("DurationText", cash.transform);
        repair.CashPriceText = SceneKit.Text("PriceText", cash.transform);
        var gem = Btn("GemRepairButton", repair.transform, repair, "OnGemRepairPressed");
        repair.GemRepairButton = gem.gameObject;
        repair.GemPriceText = SceneKit.Text("PriceText", gem.transform);
        repair.RepairingGroup = SceneKit.Node("RepairingGroup", repair.transform, false);
        repair.RemainingTimeText = SceneKit.Text("RemainingTimeText", repair.RepairingGroup.transform);
        return repair;
    }

    /// <summary>The car's song: its title, a preview player, the buy panel until bought, then the block toggle.</summary>
    static CarMusicMenu BuildCarMusicMenu(Transform garage)
    {
        var carMusic = MenuScreen("CarMusicMenu", garage).AddComponent<CarMusicMenu>();
        carMusic.SongNameText = SceneKit.Text("SongNameText", carMusic.transform);
        carMusic.Source = carMusic.gameObject.AddComponent<AudioSource>();
        carMusic.Source.playOnAwake = false;
        Btn("CarMusicPlayButton", carMusic.transform, carMusic, "OnPlayPress");
        carMusic.AddRemoveGroup = SceneKit.Node("AddRemoveGroup", carMusic.transform, false);
        carMusic.BlockToggle = SceneKit.Toggle("CarMusicBlockToggle", carMusic.AddRemoveGroup.transform, carMusic.gameObject, "OnToggleBlockPressed", false);
        carMusic.BuyItem = BuyMenu("CarMusicBuyMenu", carMusic.transform, "CarMusic");
        return carMusic;
    }
}

/*
 * Build assembles the boot scene in code. It makes the "GameManager" root, adds GameManager and
 * the service components to it, and lets the Build helpers hang the billing, achievement popup,
 * audio, ads and loading screen under it as children, each helper filling the references its
 * component holds. The LoadScene node is made on its own, not under the root. GameManager's
 * MultiplayerManager prefab is fetched through EngineLoop.Asset by the same path Register gives
 * its builder, so that builder has to be registered before Build looks it up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The boot scene: LoadScene (the CSV settings, then "MainMenu") and the game's service root. The root
/// "GameManager" holds GameManager and the services the game reaches through singletons; AnalyticManager
/// and GlobalSettings keep it across scene loads, so the loading screen, audio, music and ads under it
/// live on through the menus and the race.
/// </summary>
public static class BootScene
{
    public const string MultiplayerManagerPath = "Prefabs/MultiplayerManager";

    public static void Build()
    {
        // DesignData.Settings is read once and shared: GameManager and LoadScene get the same
        // settings object, and the car data and audio database come out of it.
        var settings = DesignData.Settings;

        var root = SceneKit.Node("GameManager");
        var gameManager = root.AddComponent<GameManager>();
        gameManager.DesignSettings = settings;
        gameManager.AudioDB = settings.AudioDataBase;
        gameManager.MultiPlayerManagerPrefab = (GameObject)EngineLoop.Asset(MultiplayerManagerPath);

        root.AddComponent<DataHolder>().CarData = settings.CarData;
        root.AddComponent<InternetConnectionDetector>();
        root.AddComponent<InternetTime>();
        root.AddComponent<GlobalSettings>().DefaultServerAdress = "photon.server.example";
        root.AddComponent<ServiceManager>();
        root.AddComponent<Eshantion>();
        BuildBilling(root);
        root.AddComponent<VelveVelLog>();
        root.AddComponent<GallavanLog>();
        var analytics = root.AddComponent<AnalyticManager>();
        // The analytics root is a child of the service root, so it goes wherever the root goes;
        // the tracker component is added to that child, not to the root.
        analytics.OtherAnalyticsRoot = SceneKit.Node("OtherAnalytics", root.transform);
        analytics.GOA = analytics.OtherAnalyticsRoot.AddComponent<GoogleAnalyticsV4>();
        root.AddComponent<AchievementManager>();
        BuildAchievementPopup(root);
        BuildAudio(root);
        BuildLocalAdv(root);
        BuildLoadingScreen(root);

        // LoadScene gets its own top-level node with a progress bar child and is told to load the
        // main menu with the same settings object.
        var load = SceneKit.Node<LoadScene>("LoadScene");
        load.SceneName = GameScenes.MainMenu;
        load.Settings = settings;
        load.ProgressBar = SceneKit.Node<tk2dUIProgressBar>("ProgressBar", load.transform);
    }

    /// <summary>Registers the prefabs the boot scene's objects hold.</summary>
    public static void Register()
    {
        EngineLoop.RegisterAsset(MultiplayerManagerPath, BuildMultiplayerManager);
    }

    static GameObject BuildMultiplayerManager()
    {
        // The prefab is a single object with a PhotonView beside MultiplayerManager.
        var go = new GameObject("MultiplayerManager");
        go.AddComponent<PhotonView>();
        go.AddComponent<MultiplayerManager>();
        return go;
    }

    /// <summary>IABManager with the Cafe Bazaar billing manager (activated by IABManager) and the gem and
    /// cash prices of the virtual goods: the power-up upgrade levels 1 to 6 and the booster packs.</summary>
    static void BuildBilling(GameObject root)
    {
        var bazaar = SceneKit.Node<BazaarIABManager>("BazaarIABManager", root.transform, false);
        var iab = root.AddComponent<IABManager>();
        iab.BazaarManager = bazaar;
        // The four boosters and the all-items pack are the nonconsumable products; they are also
        // the goods priced only in gems below.
        iab.NonconsumableProducts = new[] { InAppProduct.TGMW2_2xRecord, InAppProduct.TGMW2_2xLife, InAppProduct.TGMW2_2xCoin, InAppProduct.TGMW2_2xSkill, InAppProduct.TGMW2_AllItems };

        var prices = new List<VirtualGoodPrice>();
        var upgrades = new[] { InAppProduct.UpgradeDistanceBooster, InAppProduct.UpgradeInvincibility, InAppProduct.UpgradeNitro, InAppProduct.UpgradePoliceTransform, InAppProduct.UpgradeRoller };
        // Each upgrade gets one price per level, doubling from level to level through the shifts:
        // level 1 costs 250 << 1 = 500 cash or 5 << 1 = 10 gems, level 3 costs 2000 cash or 40
        // gems. The table holds upgrades times ItemUpgradeSetting.LevelCount entries.
        foreach (var upgrade in upgrades)
            for (var level = 1; level <= ItemUpgradeSetting.LevelCount; level++)
                prices.Add(new VirtualGoodPrice { Product = upgrade, Upgradable = true, UpgradeLevel = level, CashPrice = 250 << level, GoldPrice = 5 << level });
        var boosters = new[] { InAppProduct.TGMW2_2xRecord, InAppProduct.TGMW2_2xLife, InAppProduct.TGMW2_2xCoin, InAppProduct.TGMW2_2xSkill };
        // Boosters and the all-items pack have a cash price of 0 and only a gem price: 150 for
        // each booster, 500 for the pack.
        foreach (var booster in boosters)
            prices.Add(new VirtualGoodPrice { Product = booster, CashPrice = 0, GoldPrice = 150 });
        prices.Add(new VirtualGoodPrice { Product = InAppProduct.TGMW2_AllItems, CashPrice = 0, GoldPrice = 500 });
        iab.VirtualProductPrices = prices.ToArray();
    }

    /// <summary>The mission-completed popup of GameAchievementManager.</summary>
    static void BuildAchievementPopup(GameObject root)
    {
        var achievements = root.AddComponent<GameAchievementManager>();
        var popup = SceneKit.Node("AchievementPopup", root.transform);
        achievements.PopupText = SceneKit.Text("AchievementPopupText", popup.transform);
        // The popup text starts hidden until the popup is shown.
        achievements.PopupText.gameObject.SetActive(false);
        achievements.PopupAnimator = popup.AddComponent<Animation>();
        achievements.PopupAnimator.clip = new AnimationClip { name = "achievement_popup", length = 2f };
        // With playAutomatically off, the 2-second clip plays only when asked, not when the object
        // wakes.
        achievements.PopupAnimator.playAutomatically = false;
    }

    /// <summary>The persistent AudioManager (ambient and effect players, a mixer with its groups) and
    /// MusicManager with its source.</summary>
    static void BuildAudio(GameObject root)
    {
        var audio = SceneKit.Node<AudioManager>("AudioManager", root.transform);
        audio.AmbientPlayer = SceneKit.Node<AudioPlayer>("AmbientPlayer", audio.transform);
        // The ambient player loops and may play two sounds at once; the effects player keeps its
        // defaults.
        audio.AmbientPlayer.Loop = true;
        audio.AmbientPlayer.SimultaneousPlay = 2;
        audio.FXPlayer = SceneKit.Node<AudioPlayer>("FXPlayer", audio.transform);
        audio.MasterMixer = new AudioMixer { name = "MasterMixer" };
        // Both groups name the one master mixer, so music and effects sit side by side under it.
        audio.MusicGroup = new AudioMixerGroup { name = "Music", audioMixer = audio.MasterMixer };
        audio.FXGroup = new AudioMixerGroup { name = "FX", audioMixer = audio.MasterMixer };

        var music = SceneKit.Node("MusicManager", root.transform);
        var source = music.AddComponent<AudioSource>();
        source.playOnAwake = false;
        // The music source does not start on its own and plays through the mixer's music group, so
        // settings on that group reach the music.
        source.outputAudioMixerGroup = audio.MusicGroup;
        music.AddComponent<MusicManager>().Source = source;
    }

    /// <summary>LocalAdvManager: its interstitial window and banner with their buttons, and the built-in
    /// banner the settings file's "Banner_Game1" entry names.</summary>
    static void BuildLocalAdv(GameObject root)
    {
        var adv = SceneKit.Node<LocalAdvManager>("LocalAdvManager", root.transform);
        // The manager's own object is the target every button below reports to; each button names
        // the handler method on it by string, so those strings must match the manager's methods.
        var target = adv.gameObject;

        adv.AdvWindow = SceneKit.Node("AdvWindow", adv.transform, false);
        adv.AdHolderSprite = SceneKit.Node<tk2dSpriteFromTexture>("AdHolderSprite", adv.AdvWindow.transform);
        SceneKit.Button("AdButton", adv.AdvWindow.transform, target, "OnAdButtonPressed");
        SceneKit.Button("AdCloseButton", adv.AdvWindow.transform, target, "OnAdvWindowClose");
        // The interstitial window is set to use the built-in entries given here, as the banner is
        // below.
        adv.TitialUseBuiltinAdvs = true;
        adv.BuiltinAdvs = new[] { new AdImageLink { SpriteName = "Adv_Game1", AdLink = "http://www.game-store.example/app/game1", ImageUrl = "" } };

        adv.BannerRoot = SceneKit.Node("BannerRoot", adv.transform, false);
        adv.BannerSprite = SceneKit.Node<tk2dSpriteFromTexture>("BannerSprite", adv.BannerRoot.transform);
        // The prebuilt sprite shows the same sprite name as the built-in banner entry below, so
        // the two names go together.
        adv.PrebuildSprite = SceneKit.Sprite("PrebuildBannerSprite", adv.BannerRoot.transform, "Banner_Game1");
        adv.DynamicBanner = SceneKit.Node("DynamicBanner", adv.BannerRoot.transform);
        adv.DynamicBannerMaterial = new Material(Shader.Find("Unlit/Texture")) { name = "DynamicBanner" };
        SceneKit.Button("BannerButton", adv.BannerRoot.transform, target, "OnBannerPressed");
        adv.BannerUseBuiltinAdvs = true;
        adv.BuiltinBanners = new[] { new AdImageLink { SpriteName = "Banner_Game1", AdLink = "http://www.game-store.example/app/game1", ImageUrl = "" } };
    }

    /// <summary>The loading screen shown between the menus and the race (its tip, loading text and dots).</summary>
    static void BuildLoadingScreen(GameObject root)
    {
        var screen = SceneKit.Node<LoadingScreen>("LoadingScreen", root.transform);
        // Every visual of the loading screen hangs under this one UI child of the screen.
        screen.UIRoot = SceneKit.Node("LoadingScreenUI", screen.transform);
        screen.Background = SceneKit.Sprite("LoadingBackground", screen.UIRoot.transform, "loading_bg").gameObject;
        screen.LoadingText = SceneKit.Text("LoadingText", screen.UIRoot.transform);
        screen.DotsText = SceneKit.Text("LoadingDotsText", screen.UIRoot.transform, "...");
        screen.TipTitleText = SceneKit.Text("TipTitleText", screen.UIRoot.transform);
        screen.TipContentText = SceneKit.Text("TipContentText", screen.UIRoot.transform);
        screen.IconSprite = SceneKit.Sprite("TipIconSprite", screen.UIRoot.transform, "tip_swipe");
    }
}

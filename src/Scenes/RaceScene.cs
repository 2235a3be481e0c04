using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// "MainScene", the race, in its plainest working form: the Game and its controllers (swipes, pools,
/// road chunks, scenery, tutorial), the player's car (its model is built by Game from the car data),
/// the camera with its shaker, the police with the front-police and helicopter boss fights, and the
/// HUD and menus of RaceScene.Ui.cs with a button for each handler a player reaches.
/// </summary>
public static partial class RaceScene
{
    public static void Build()
    {
        var settings = DesignData.Settings;

        var game = SceneKit.Node<Game>("Game");
        game.AudioManagerPrefab = DesignData.Asset(DesignData.AudioManagerPath).GetComponent<AudioManager>();
        game.DesignSettings = settings;
        game.NoContinue = false;
        game.CrashSlowMotionCurve = Curve(0f, 1f, 0.2f, 0.3f, 1f, 0.1f);
        game.NormalStopCurve = Curve(0f, 1f, 1f, 0.2f);

        SceneKit.Node<SwipeController>("SwipeController");
        SceneKit.Node<ObjectPool>("ObjectPool").CarModels = DesignData.TrafficModels();
        SceneKit.Node<ChunkManager>("ChunkManager");

        var environment = SceneKit.Node<EnvironmentLoader>("EnvironmentLoader");
        environment.EnvChunkTypeSequence = new List<int> { DesignData.RoadEnvType };
        environment.EnvChunks = DesignData.EnvironmentChunks();
        environment.EnvChunksB = DesignData.EnvironmentChunks();
        environment.EnvChunksC = DesignData.EnvironmentChunks();
        environment.EnvChunksD = DesignData.EnvironmentChunks();
        environment.EnvChunksE = DesignData.EnvironmentChunks();
        environment.NetFinishLine = SceneKit.Node("NetFinishLine", environment.transform, false).transform;

        // Time slows from full speed to a stop through a tutorial stop's zone, which ends before the
        // obstacle: the car waits there for the swipe.
        SceneKit.Node<TutorialManager>("TutorialManager").SlowMotionCurve = Curve(0f, 1f, 1f, 0f);

        var player = BuildPlayer();
        var camera = BuildCamera();
        BuildPolice();
        BuildUi(game, player, camera);
    }

    static AnimationCurve Curve(params float[] timeValues)
    {
        var keys = new Keyframe[timeValues.Length / 2];
        for (var i = 0; i < keys.Length; i++) keys[i] = new Keyframe(timeValues[2 * i], timeValues[2 * i + 1]);
        return new AnimationCurve(keys);
    }

    static Animation Animated(string name, Transform parent, params string[] clips)
    {
        var animation = SceneKit.Node<Animation>(name, parent);
        var list = new List<AnimationClip>();
        foreach (var clip in clips) list.Add(new AnimationClip { name = clip, length = 1f });
        animation.clips = list.ToArray();
        animation.playAutomatically = false;
        return animation;
    }

    static BoxCollider CarBox(GameObject go)
    {
        var box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.75f, 0f);
        box.size = new Vector3(1.8f, 1.5f, 4f);
        return box;
    }

    /// <summary>The player's car: its collider first, then Player (which brings its Rigidbody and
    /// CrashDetection); the car's model goes under ModelRoot.</summary>
    static Player BuildPlayer()
    {
        var go = SceneKit.Node("Player");
        go.tag = "Player";
        var box = CarBox(go);
        var player = go.AddComponent<Player>();
        player.Collider = box;
        player.ModelRoot = SceneKit.Node("ModelRoot", go.transform).transform;
        player.HealUIPoistion = SceneKit.Node("HealUIPoistion", go.transform).transform;
        player.HealUIPoistion.localPosition = new Vector3(0f, 2.5f, 0f);
        player.RollerModel = SceneKit.Node("RollerModel", go.transform);
        return player;
    }

    /// <summary>The camera rig: the controller follows the car, its child shakes, the scene camera
    /// sits on the shaking child.</summary>
    static CameraController BuildCamera()
    {
        var rig = SceneKit.Node<CameraController>("CameraController");
        var shaker = SceneKit.Node<CarShake>("Shaker", rig.transform);
        rig.ShakerComponent = shaker;
        var camera = SceneKit.Node<Camera>("SceneCamera", shaker.transform);
        camera.tag = "MainCamera";
        return rig;
    }

    /// <summary>The back police (disabled by itself until a chase), the front police of the roadblock
    /// fight and the helicopter, both waiting inactive for their fight.</summary>
    static void BuildPolice()
    {
        var go = SceneKit.Node("Police");
        var box = CarBox(go);
        go.AddComponent<Rigidbody>().isKinematic = true;
        go.AddComponent<CrashDetection>().Collider = box;
        var police = go.AddComponent<Police>();
        police.Collider = box;
        police.CarAnimation = Animated("PoliceModel", go.transform, "turn_right_2", "turn_left_2", "jump_1");
        police.ModelsRoot = SceneKit.Node("Models", go.transform).transform;
        SceneKit.Node("Variation0", police.ModelsRoot);
        SceneKit.Node("Variation1", police.ModelsRoot);
        police.NitroEffect = SceneKit.Node("NitroEffect", go.transform, false);
        police.AccelerationCurve = Curve(0f, 0f, 1f, 1f);
        police.HitCurve = Curve(0f, 0f, 0.6f, 1f, 1f, 1f);
        police.HitSlowMotionCurve = Curve(0f, 1f, 0.5f, 0.3f, 1f, 1f);
        police.JumpCurve = Curve(0f, 0f, 0.5f, 1f, 1f, 0f);
        police.CameraOffsetOnSpeedBoostCurve = Curve(0f, 0f, 1f, 1f);

        var front = SceneKit.Node("BossFightPolice", null, false);
        var frontBox = CarBox(front);
        front.AddComponent<Rigidbody>().isKinematic = true;
        front.AddComponent<CrashDetection>().Collider = frontBox;
        var bossPolice = front.AddComponent<BossFightPolice>();
        bossPolice.Collider = frontBox;
        bossPolice.CarAnimation = Animated("Animation", front.transform, "police_bossFight_stop_right", "police_bossFight_stop_left", "turn_left_2", "turn_right_2");
        SceneKit.Node("Model", bossPolice.CarAnimation.transform);
        bossPolice.ReachToPlayerCurve = Curve(0f, 0f, 1f, 1f);
        bossPolice.SpeedCurveInBreakAnimation = Curve(0f, 1f, 0.7f, 0.6f, 1f, 0f);
        police.BossFightPolice = bossPolice;

        var heliGo = SceneKit.Node("HelicopterBossFight", null, false);
        var heli = heliGo.AddComponent<HelicopterBossFight>();
        heli.Animation = Animated("HelicopterModel", heliGo.transform, "helicopter_to_left", "helicopter_to_right", "helicopter_enter", "helicopter_turn");
        heli.SmokeParticle = SceneKit.Node("Smoke", heliGo.transform, false);
        heli.GetInFrontCurve = Curve(0f, 0f, 1f, 1f);
        heli.PlatfromPrefab = DesignData.Asset(DesignData.HeliPlatformPath);
        heli.BlockPrefab = DesignData.Asset(DesignData.HeliBlockPath);
        heli.PlatformDropDistance = 60f;
        heli.BlockZPos = 40f;
        // The car's crash rays meet the platform some units before its centre, and the jump only
        // counts once the helicopter has locked onto the platform's track.
        heli.ChangeToPlatformTrackDistance = 20f;
        police.HelicopterBossFight = heli;
    }
}

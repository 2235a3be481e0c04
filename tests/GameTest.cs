using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Quaralin.GameServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a fresh engine with its own saves folder, the game's scenes registered and the host map
/// on the server stand-in, as the example host does; Boot() loads the boot scene and steps to the main menu.
/// </summary>
public abstract class GameTest : IDisposable
{
    static StandInServer _server;

    protected static StandInServer Server
    {
        get
        {
            if (_server == null)
            {
                _server = new StandInServer();
                _server.Start(Path.Combine(EngineLoop.ResourcesPath, "Server"));
            }
            return _server;
        }
    }

    protected GameTest()
    {
        EngineLoop.Reset();
        UnityEngine.Random.InitState(7);
        EngineLoop.EchoLog = false;
        EngineLoop.Log.Clear();
        EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Game.SaveUtility.Reset();
        Game.SaveUtility.WriteToDiskImmediatly = true;
        ServiceBackend.Reset();
        // Statics of the game and its plug-ins that outlive a session in this process: the buses and
        // the analytics managers of earlier tests listening on them, the settings counted as loaded,
        // a paid answer of the billing stand-in, the ad plug-in turned off by a purchase.
        ResetBuses();
        GlobalSettings.Loaded = false;
        Bazaar_IABAndroid.AnswerPaid = false;
        AdadPlugin.DisableAd = false;
        EngineLoop.HostMap["*"] = Server.BaseUrl;
        GameScenes.Register();
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        Bazaar_IABAndroid.AnswerPaid = false;
        try
        {
            Directory.Delete(EngineLoop.DataPath, true);
            // The log caches are named with a backslash, so on this system they sit beside the folder.
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(EngineLoop.DataPath)).Where(f => f.StartsWith(EngineLoop.DataPath + "\\")))
                File.Delete(file);
        }
        catch (IOException) { }
    }

    /// <summary>The message buses of an earlier session, with whatever of it still listens on them, dropped.</summary>
    static void ResetBuses()
    {
        typeof(Messaging).GetField("MessagingReset", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        Messaging.Reset();
    }

    /// <summary>Loads the boot scene and steps until the main menu is up.</summary>
    protected void Boot()
    {
        EngineLoop.LoadScene(GameScenes.Boot);
        Assert.True(EngineLoop.StepUntil(() => Application.loadedLevelName == GameScenes.MainMenu, 600), "the main menu did not load");
        EngineLoop.Step(30);
    }

    /// <summary>A second session on the same saves, as the game started again.</summary>
    protected void Restart()
    {
        EngineLoop.Quit();
        EngineLoop.Reset();
        ServiceBackend.Reset();
        ResetBuses();
        Game.SaveUtility.LoadFromDisk();
        GameScenes.Register();
    }

    /// <summary>Steps until the race scene is loaded and its run has started.</summary>
    protected static void WaitForRun()
    {
        Assert.True(EngineLoop.StepUntil(() => Application.loadedLevelName == GameScenes.MainScene, 900), "the race scene did not load");
        Assert.True(EngineLoop.StepUntil(() => Player.HasInstance && SingletonMono<Game>.Instance.GameStarted, 600), "the run did not start");
    }

    protected static void Click(string name, int frames = 10)
    {
        Assert.True(Program.Click(name), "no active button " + name);
        EngineLoop.Step(frames);
    }

    protected static string Text(string objectName)
    {
        var mesh = UnityEngine.Object.FindObjectsOfType<tk2dTextMesh>().FirstOrDefault(m => m.name == objectName);
        Assert.True(mesh != null, "no active text " + objectName);
        return mesh.text;
    }

    protected static string[] Errors()
    {
        return EngineLoop.Log.Where(l => l.StartsWith("[Exception]") || l.StartsWith("[Error]")).ToArray();
    }
}

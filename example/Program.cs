// The host's part: a console program standing in for the device. It starts the server stand-in on the game's
// server content (Resources/Server beside the assemblies), sends every host the game calls there, loads the boot
// scene, steps the engine stand-in's loop and reads commands from standard input: frames N, key NAME,
// swipe left|right|up|down, tap left|right, click NAME, type TEXT, pause, resume, texts, quit. The game's log
// is printed as it is written.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    /// <summary>The screen distance of a swipe, from the centre, in pixels.</summary>
    const float SwipeLength = 200f;

    public static int Main(string[] args)
    {
        // Setting GAME_SERVER_URL: send the game's hosts to this address instead of starting the stand-in
        // (for example a closed port, to run without a server).
        var serverUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
        StandInServer server = null;
        if (string.IsNullOrEmpty(serverUrl))
        {
            server = new StandInServer();
            serverUrl = server.Start(Path.Combine(EngineLoop.ResourcesPath, "Server"));
        }
        EngineLoop.HostMap["*"] = serverUrl;
        EngineLoop.EchoLog = true;
        Console.WriteLine("[Host] hosts go to " + serverUrl + "; saves in " + EngineLoop.DataPath);

        GameScenes.Register();
        EngineLoop.LoadScene(GameScenes.Boot);

        string line;
        while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            try { Run(parts[0], arg); }
            catch (Exception e) { Console.WriteLine("[Host] " + line.Trim() + ": " + e.Message); }
        }
        if (!EngineLoop.QuitRequested) EngineLoop.Quit();
        if (server != null) server.Stop();
        return 0;
    }

    static void Run(string command, string arg)
    {
        switch (command)
        {
            case "frames":
                EngineLoop.Step(int.Parse(arg));
                break;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                EngineLoop.StepUntil(() => !Input.Busy, 10);
                break;
            case "swipe":
                Swipe(arg);
                break;
            case "tap":
                Tap(arg);
                break;
            case "click":
                Click(arg);
                break;
            case "type":
                Type(arg);
                break;
            case "pause":
            case "resume":
                EngineLoop.ApplicationPause(command == "pause");
                break;
            case "texts":
                foreach (var text in Texts()) Console.WriteLine(text);
                break;
            case "quit":
                EngineLoop.Quit();
                break;
            default:
                Console.WriteLine("? commands: frames N, key NAME, swipe left|right|up|down, tap left|right, click NAME, type TEXT, pause, resume, texts, quit");
                break;
        }
    }

    /// <summary>Every active text on screen, as "object: text".</summary>
    public static string[] Texts()
    {
        return UnityEngine.Object.FindObjectsOfType<tk2dTextMesh>().Select(mesh => mesh.name + ": " + mesh.text).ToArray();
    }

    /// <summary>A drag across the screen centre in the direction given, stepped until the input is used.</summary>
    public static void Swipe(string direction)
    {
        Vector2 d;
        switch (direction)
        {
            case "left": d = -Vector2.right; break;
            case "right": d = Vector2.right; break;
            case "up": d = Vector2.up; break;
            case "down": d = -Vector2.up; break;
            default: Console.WriteLine("? swipe left|right|up|down"); return;
        }
        var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Input.Drag(centre - d * SwipeLength, centre + d * SwipeLength);
        EngineLoop.StepUntil(() => !Input.Busy, 10);
    }

    /// <summary>A touch without a drag on that half of the screen, stepped until the input is used.</summary>
    public static void Tap(string side)
    {
        if (side != "left" && side != "right") { Console.WriteLine("? tap left|right"); return; }
        Input.Tap(new Vector2(Screen.width * (side == "left" ? 0.25f : 0.75f), Screen.height / 2f));
        EngineLoop.StepUntil(() => !Input.Busy, 10);
    }

    /// <summary>Clicks the active button of that name and steps one frame; with no such button, touches the
    /// active box of that name (a text field) where the main camera shows it. False when there is neither.</summary>
    public static bool Click(string name)
    {
        var item = UnityEngine.Object.FindObjectsOfType<tk2dUIItem>().FirstOrDefault(i => i.name == name && i.isActiveAndEnabled);
        var box = UnityEngine.Object.FindObjectsOfType<Collider>().FirstOrDefault(c => c.name == name);
        if (item == null && box == null)
        {
            Console.WriteLine("[Host] no active button or box named " + name);
            return false;
        }
        if (item == null)
        {
            Input.Tap(Camera.main.WorldToScreenPoint(box.bounds.center));
            EngineLoop.StepUntil(() => !Input.Busy, 10);
            return true;
        }
        item.SimulateClick();
        EngineLoop.Step(1);
        return true;
    }

    /// <summary>The player types this text on the keyboard open now and is done, then one frame; false when
    /// none is open.</summary>
    public static bool Type(string text)
    {
        if (!TouchScreenKeyboard.Type(text))
        {
            Console.WriteLine("[Host] no open keyboard");
            return false;
        }
        EngineLoop.Step(1);
        return true;
    }
}

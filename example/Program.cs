// The host's part: a console program standing in for the device. It steps the engine stand-in's loop and
// reads commands from standard input: frames N, key NAME, swipe left|right|up|down, click NAME, texts, quit.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string line;
        while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "frames":
                    EngineLoop.Step(int.Parse(arg));
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                    EngineLoop.StepUntil(() => !Input.Busy, 10);
                    break;
                case "quit":
                    EngineLoop.Quit();
                    break;
                default:
                    Console.WriteLine("? commands: frames N, key NAME, swipe left|right|up|down, click NAME, texts, quit");
                    break;
            }
        }
        return 0;
    }
}

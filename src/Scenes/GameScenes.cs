using UnityEngine;

/// <summary>
/// Registers the game's scenes and the prefabs it loads by path with the engine, in build order:
/// the boot scene first, then "MainMenu" and "MainScene".
/// </summary>
public static class GameScenes
{
    public const string Boot = "Boot";
    public const string MainMenu = "MainMenu";
    public const string MainScene = "MainScene";

    public static void Register()
    {
        EngineLoop.RegisterScene(Boot, BootScene.Build);
        EngineLoop.RegisterScene(MainMenu, MainMenuScene.Build);
        EngineLoop.RegisterScene(MainScene, RaceScene.Build);
        DesignData.Register();
        BootScene.Register();
    }
}

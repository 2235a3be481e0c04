// Stand-in for the TapSell video ad plug-in (DeveloperInterface): no ad is ever available; availability
// checks and video requests answer "no ad" through the caller's callback in a later frame.
using System;
using UnityEngine;

public class DeveloperInterface
{
    public const int VideoPlay_TYPE_NON_SKIPPABLE = 1;

    static readonly DeveloperInterface _instance = new DeveloperInterface();

    public static DeveloperInterface getInstance()
    {
        return _instance;
    }

    public string Key { get; private set; }

    public void init(string key)
    {
        Key = key;
    }

    /// <summary>Answers (connected, isAvailable): the service answers, with no ad.</summary>
    public void checkCtaAvailability(int minimumAward, int type, Action<bool, bool> callback)
    {
        EngineLoop.Post(() => callback(true, false));
    }

    /// <summary>Answers (connected, isAvailable, award): no ad was shown, so no award.</summary>
    public void showNewVideo(int minimumAward, int type, Action<bool, bool, int> callback)
    {
        Debug.Log("[TapSell] showNewVideo: no ad");
        EngineLoop.Post(() => callback(true, false, 0));
    }
}

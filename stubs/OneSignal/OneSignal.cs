// Stand-in for the OneSignal push plug-in: keeps what Init and SendTag are given, and answers GetIdsAvailable
// in a later frame with a player id and a push token made from the device id.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class OneSignal
{
    static readonly Dictionary<string, string> _tags = new Dictionary<string, string>();

    public static string AppId { get; private set; }
    public static string GoogleProjectNumber { get; private set; }
    public static Action<string, Dictionary<string, object>, bool> NotificationReceived { get; private set; }
    public static bool NotificationsWhenActive { get; private set; }
    public static IDictionary<string, string> Tags { get { return _tags; } }

    public static void Init(string appId, string googleProjectNumber, Action<string, Dictionary<string, object>, bool> notificationReceived)
    {
        AppId = appId;
        GoogleProjectNumber = googleProjectNumber;
        NotificationReceived = notificationReceived;
    }

    public static void EnableNotificationsWhenActive(bool enable)
    {
        NotificationsWhenActive = enable;
    }

    public static void GetIdsAvailable(Action<string, string> idsAvailable)
    {
        EngineLoop.Post(() =>
        {
            var deviceId = SystemInfo.deviceUniqueIdentifier;
            byte[] hash;
            using (var md5 = MD5.Create())
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes("player:" + deviceId));
            idsAvailable(new Guid(hash).ToString(), "push-" + deviceId);
        });
    }

    public static void SendTag(string key, string value)
    {
        _tags[key] = value;
    }
}

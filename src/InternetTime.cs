/*
 * Keeps a clock anchored to a time fetched over the web at Start, and falls back to the device's
 * UTC clock until a fetch succeeds.
 */
using System;
using System.Collections;
using UnityEngine;

public class InternetTime : SingletonMono<InternetTime>
{
    /// <summary>
    /// Fetched time plus the real seconds since the fetch: fetched as 12:00:00 at realtime 30 s, it
    /// reads 12:01:00 at 90 s.
    /// </summary>
    public DateTime CurrentTime { get { return Set ? _lastCheckedTime + TimeSpan.FromSeconds(Time.realtimeSinceStartup - _lastCheckTime) : DateTime.UtcNow; } }
    public bool Set { get; set; }

    float _lastCheckTime;
    DateTime _lastCheckedTime;

    void Awake()
    {
        if (!HasInstance) Instance = this;   
    }

    void Start()
    {
        GetInternetTime();
    }

    public void GetInternetTime()
    {
        StartCoroutine(GetInternetTimeCo());
    }

    IEnumerator GetInternetTimeCo()
    {
        var www = new WWW("http://www.timeapi.org/utc/now");
        yield return www;
        DateTime time;
        // A failed request or an unparsable reply leaves Set and any earlier anchor untouched.
        if (string.IsNullOrEmpty(www.error) && DateTime.TryParse(www.text, out time))
        {
            _lastCheckedTime = time.ToUniversalTime();
            _lastCheckTime = Time.realtimeSinceStartup;
            Set = true;
        }
    }
}

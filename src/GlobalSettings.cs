/*
 * Keeps one persistent settings object. On startup it loads cached banner images from disk, then
 * downloads a JSON settings file from a main and a backup address in parallel and applies
 * whichever arrives first. The parsed settings set the network server address and player limit and
 * sort banner ads into built-in and downloaded tables. Missing banner and special-ad images are
 * then fetched and cached as PNG files under the persistent data path. Loaded turns true once a
 * settings file has been parsed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using SimpleJSON;

public class AdInfo
{
    public string Url;
    public string Link;
    public int Code;
    public int Probability;
}

public class GlobalSettings : SingletonMono<GlobalSettings>
{
    /// <summary>
    /// Banner PNGs are cached here under their file names, and special-ad images go in the Special
    /// subfolder.
    /// </summary>
    static string CachePath { get { return Application.persistentDataPath + "/CacheRGN/"; } }
    static string SpecialCachePath { get { return CachePath + "Special"; } }

    static string SettingFileUrl { get { return "https://203.0.113.10:9801/TGMW.Settings2.txt"; } }
    static string SettingFileUrlBackup { get { return "https://www.settings-backup.example/CheckFiles/TGMW.Settings2.txt"; } }


    public static bool Loaded { get; set; }

    public int MaxCcu = 100;
    public string DefaultServerAdress;

    private string _adImageUrl;
    private string _adLink;
    public Dictionary<string, AdInfo> BuiltInBannerInfoTable { get; set; }
    public Dictionary<string, AdInfo> DynamicBannerInfoTable { get; set; }
    public Dictionary<string, Texture2D> DynamicBannerTextureTable { get; set; }
    public Texture2D SpecialAdImage { get; set; }
    public AdInfo SpecialAdInfo { get; set; }
    public bool HasSpecialAd { get; set; }

    public static bool NetGameOnline { get; set; }
    public static bool NetGameServerOnline { get; set; }

    public static string ServerAdress { get; set; }
    static bool _tapsellFirst = true;
    public static bool TapsellFirst { get { return _tapsellFirst; } }

    /// <summary>
    /// Holds the first banner entry's share of the total banner weight; it stays 0.7 until settings
    /// arrive.
    /// </summary>
    public static float AdadProbability = 0.7f;

    private bool _downloaded = false;

    /// <summary>
    /// If an instance is already registered, this duplicate destroys its own game object. The
    /// tables are created before loading starts, and the default server address applies until
    /// settings arrive.
    /// </summary>
    void Awake()
    {
        if (HasInstance)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        BuiltInBannerInfoTable = new Dictionary<string, AdInfo>();
        DynamicBannerInfoTable = new Dictionary<string, AdInfo>();
        DynamicBannerTextureTable = new Dictionary<string, Texture2D>();

        PhotonNetwork.PhotonServerSettings.ServerAddress = DefaultServerAdress;
        StartCoroutine(LoadSetting());
    }

    IEnumerator DownloadSetting(string url)
    {
        var www = new WWW(url);
        yield return www;

        // A failed or empty response is dropped without notice. The other of the two downloads may
        // still succeed; otherwise the defaults remain.
        if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
        {
            StartCoroutine(OnSettingDownloaded(www));
        }
    }

    IEnumerator LoadSetting()
    {
        // Cached textures load first so DownloadAndCashDynamicBanners can skip banners already on
        // disk. Both downloads then start without waiting for either.
        DynamicBannerTextureTable = new Dictionary<string, Texture2D>();
        yield return StartCoroutine(LoadCachedBanners());
        _downloaded = false;
        StartCoroutine(DownloadSetting(SettingFileUrl));
        StartCoroutine(DownloadSetting(SettingFileUrlBackup));
    }

    IEnumerator OnSettingDownloaded(WWW www)
    {
        // Both download coroutines can reach this point. The flag is set before any yield, so only
        // the first arrival is parsed.
        if (_downloaded)
            yield break;
        _downloaded = true;
        var jn = JSON.Parse(www.text);
        ServerAdress = jn["NetworkGameMode"]["Server"].Value;
        MaxCcu = jn["NetworkGameMode"]["MaxCCU"].AsInt;
        NetGameOnline = jn["NetworkGameMode"]["Online"].AsBool;
        NetGameServerOnline = jn["NetworkGameMode"]["ServerOnline"].AsBool;
        // A missing MaxCCU reads as 0, which falls back to 100.
        if (MaxCcu == 0)
            MaxCcu = 100;

        _tapsellFirst = jn["TapSellFirst"].AsBool;

        JSONArray banners = jn["Banner"].AsArray;
        List<AdInfo> adInfos = new List<AdInfo>();

        for (int i = 0; i < banners.Count; i++)
        {
            JSONNode banner = banners[i];
            if (!string.IsNullOrEmpty(banner["Link"].Value))
            {
                AdInfo adInfo = new AdInfo() { Probability = banner["Banner"].AsInt, Link = banner["Link"].Value, Url = banner["URL"].Value };
                adInfos.Add(adInfo);
            }
        }
        int total = adInfos.Sum(ai => ai.Probability);
        // Example: if the first JSON entry's Banner weight is 70 and the kept weights are 70, 20
        // and 10, AdadProbability becomes 70 / 100 = 0.7.
        AdadProbability = (float)banners[0]["Banner"].AsInt / total;
        BuiltInBannerInfoTable = new Dictionary<string, AdInfo>();
        DynamicBannerInfoTable = new Dictionary<string, AdInfo>();
        for (int i = 0; i < adInfos.Count; i++)
        {
            // A link starting with http, in any case, makes a dynamic banner keyed by the file
            // name at the end of its image URL; a URL ending in /ads/b1.png gives the key b1.png.
            // Any other link makes a built-in banner keyed by the link itself.
            if (adInfos[i].Link.ToLower().StartsWith("http"))
            {
                string bannerName = adInfos[i].Url.Substring(adInfos[i].Url.LastIndexOf("/", StringComparison.Ordinal) + 1);
                DynamicBannerInfoTable[bannerName] = adInfos[i];
            }
            else
            {
                BuiltInBannerInfoTable[adInfos[i].Link] = adInfos[i];
            }
        }
        StartCoroutine(DownloadAndCashDynamicBanners());

        var specialAd = jn["SpecialAd"];
        // SpecialAdInfo is always replaced, but HasSpecialAd keeps its earlier value when Code or
        // Link is empty.
        SpecialAdInfo = new AdInfo();
        if (!string.IsNullOrEmpty(specialAd["Code"].Value) && !string.IsNullOrEmpty(specialAd["Link"].Value))
        {
            HasSpecialAd = specialAd["Active"].AsBool;
            // An inactive special ad uses code 0, so its image is cached and looked up as
            // sp_0.png.
            SpecialAdInfo.Code = HasSpecialAd ? specialAd["Code"].AsInt : 0;
            SpecialAdInfo.Link = specialAd["Link"].Value;
            SpecialAdInfo.Url = specialAd["URL"].Value;
            // Waits for the cache lookup by code, and downloads only if SpecialAdImage is still
            // null afterwards.
            yield return StartCoroutine(LoadCachedSpecialAd(SpecialAdInfo.Code));
            if (SpecialAdImage == null)
            {
                StartCoroutine(DownloadAndCashSpecialAd(SpecialAdInfo.Url, SpecialAdInfo.Code));
            }
        }
        OnSettingsLoaded();
    }

    private void OnSettingsLoaded()
    {
        Loaded = true;
        // An empty server address in the settings falls back to DefaultServerAdress.
        PhotonNetwork.PhotonServerSettings.ServerAddress = string.IsNullOrEmpty(ServerAdress) ? DefaultServerAdress : ServerAdress;
    }

    IEnumerator DownloadAndCashDynamicBanners()
    {
        if (DynamicBannerInfoTable.Count == 0) yield break;

        foreach (var info in DynamicBannerInfoTable)
        {
            // Banners already loaded from the cache are skipped. The rest download one at a time,
            // each waiting for the one before.
            if (!DynamicBannerTextureTable.ContainsKey(info.Key))
            {
                var www = new WWW(info.Value.Url);
                yield return www;
                // A failed download caches nothing, so that banner is tried again on the next
                // settings load.
                if (string.IsNullOrEmpty(www.error))
                {
                    DynamicBannerTextureTable[info.Key] = www.texture;
                    if (LocalAdvManager.HasInstance) LocalAdvManager.Instance.InitBanner();
                    var data = www.texture.EncodeToPNG();
                    CacheDownloadedBanner(info.Key, data);
                }
            }
        }
    }


    void CacheDownloadedBanner(string bannerName, byte[] data)
    {
        // Only a bare file name is written; a key with a directory part, or . or .., is skipped.
        // An existing file with the same name is kept, not overwritten.
        var fileName = Path.GetFileName(bannerName);
        if (string.IsNullOrEmpty(fileName) || fileName != bannerName || fileName == "." || fileName == "..")
        {
            return;
        }
        if (!Directory.Exists(CachePath))
        {
            Directory.CreateDirectory(CachePath);
        }
        var path = Path.Combine(CachePath, fileName);
        if (!File.Exists(path))
        {
            File.WriteAllBytes(path, data);
        }
    }

    IEnumerator LoadCachedBanners()
    {
        if (!Directory.Exists(CachePath))
        {
            yield break;
        }
        var bannerFiles = Directory.GetFiles(CachePath, "*.png");
        foreach (var bannerFile in bannerFiles)
        {
            // The key is the file name with its .png extension, so it matches a dynamic banner
            // only when that banner's image URL ends in the same file name.
            var bannerName = Path.GetFileName(bannerFile);
            var data = File.ReadAllBytes(bannerFile);
            var texture = new Texture2D(667, 100);
            texture.LoadImage(data);
            DynamicBannerTextureTable[bannerName] = texture;
            yield return null;
        }
    }

    IEnumerator DownloadAndCashSpecialAd(string url, int code)
    {
        var www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            SpecialAdImage = www.texture;
            var data = www.texture.EncodeToPNG();
            CacheDownloadedSpecialAd(code, data);
        }
    }

    void CacheDownloadedSpecialAd(int code, byte[] data)
    {
        if (!Directory.Exists(SpecialCachePath))
        {
            Directory.CreateDirectory(SpecialCachePath);
        }
        // Special-ad images are keyed by code, so code 12 gives sp_12.png. A file already there is
        // kept.
        var fileName = "sp_" + code + ".png";
        var path = Path.Combine(SpecialCachePath, fileName);
        if (!File.Exists(path))
        {
            File.WriteAllBytes(path, data);
        }
    }

    IEnumerator LoadCachedSpecialAd(int code)
    {
        if (!Directory.Exists(SpecialCachePath))
        {
            yield break;
        }
        var fileName = "sp_" + code + ".png";
        var path = Path.Combine(SpecialCachePath, fileName);
        if (!File.Exists(path))
        {
            yield break;
        }
        var data = File.ReadAllBytes(path);
        var texture = new Texture2D(0, 0);
        texture.LoadImage(data);
        SpecialAdImage = texture;
        yield return null;
    }

}

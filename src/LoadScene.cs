/*
 * Loads a target scene behind a progress bar after trying to load design settings from a zipped
 * CSV archive. Download coroutines run at once from a main and a backup URL. The first archive
 * that parses applies its tables to GameDesignSettings and is saved. Start waits until one loads,
 * both fail or the timeout passes, and falls back to the saved archive if none loaded. Downloads
 * fill the first fifth of the bar and the scene load fills the rest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using ICSharpCode.SharpZipLib.Zip;

public class LoadScene : MonoBehaviour
{
    private const float Timeout = 15;
    private const int SettingUrlCount = 2;

    /// <summary>
    /// Share of the bar given to the settings download; the scene load maps into the remainder.
    /// </summary>
    private float settingLoadingProgressPrecent = 0.2f;//i know the load of CSV is 20%     

    public string SceneName;
    public float Delay = 0;

    public tk2dUIProgressBar ProgressBar = null;

    public GameDesignSettings Settings = null;

    float _progress;
    bool _downloaded;
    bool _loaded;
    /// <summary>
    /// Counts failed downloads and failed parses; reaching SettingUrlCount means both URLs failed,
    /// which ends the wait early.
    /// </summary>
    int _failCount;

    public bool LoadOnlineSetting = true;

    float _startTime;

    IEnumerator Start()
    {        
        // Save data at or past both thresholds is wiped, and the app quits before any scene loads.
        if (Game.StatsData.Level >= 100 && Game.StatsData.XP >= 10000000)
        {           
            Game.SaveUtility.Reset();
            Application.Quit();
            yield break;
        }

        if (string.IsNullOrEmpty(SceneName))
        {
            yield break;
        }

        Settings.OnlineSettingLoaded = false;

        if (LoadOnlineSetting)
        {
            FetchOnlineSettings();

            // Polls every half second; the timeout uses real time since startup, so time scale
            // does not stretch it.
            while (!_loaded && _failCount < SettingUrlCount && Time.realtimeSinceStartup - _startTime <= Timeout)
            {
                yield return new WaitForSeconds(.5f);
            }

            if (!_loaded)            
            {                
                    // Uses the archive saved by an earlier success, with save false so it isn't
                    // written back.
                    if (Game.StatsData.CsvSettingVersion >= 0)
                    {
                        FetchLocalSettings();
                    }                
            }
        }

        yield return new WaitForSeconds(Delay);

        var op = Application.LoadLevelAsync(SceneName);

        while (!op.isDone)
        {                   
            // op.progress is mapped into 0.2 to 1: at 0.5 the bar reads 0.5 × 0.8 + 0.2 = 0.6.
            _progress = Mathf.Lerp(0, 1f - settingLoadingProgressPrecent, op.progress) + settingLoadingProgressPrecent;            
            ProgressBar.Value = _progress;

            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator DownloadCSVSetting(string url)
    {
        WWW www = new WWW(url);
        while (!www.isDone)
        {            
            _progress = Mathf.Lerp(0, this.settingLoadingProgressPrecent, www.progress);
            // Taking the max stops two parallel downloads from pulling the bar back and forth.
            ProgressBar.Value = Mathf.Max(_progress, ProgressBar.Value);
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            OnCSVSettingDownloaded(www.bytes);
        }
        else
        {
            _failCount++;
        }
    }

    void FetchOnlineSettings()
    {
        _loaded = _downloaded = false;
        _failCount = 0;
        _startTime = Time.realtimeSinceStartup;

        StartCoroutine(DownloadCSVSetting(GameDesignSettings.Instance.OnlineSettingsUrlCSV));
        StartCoroutine(DownloadCSVSetting(GameDesignSettings.Instance.OnlineSettingsUrlBackupCSV));
    }

    void FetchLocalSettings()
    {
        OnCSVSettingDownloaded(Game.StatsData.CsvSetting, false);
    }

    void OnCSVSettingDownloaded(byte[] data, bool save = true)
    {
        // The first archive to parse wins; a later one from the other URL is ignored.
        if (_downloaded)
        {
            return;
        }

        Dictionary<string, string> settingsDictionary;
        List<Dictionary<string, string>> levelsList;
        List<Dictionary<string, string>> policeVariationList;
        List<Dictionary<string, string>> levelScoresList;
        List<Dictionary<string, string>> carVariationList;
        // A corrupt archive or one without an expected entry counts as a failed download: it is not
        // saved, and the other URL or the saved copy can still load.
        try
        {
            using (var memoryStream = new MemoryStream(data))
            {
                var zipFile = new ZipFile(memoryStream);

                levelsList = Utility.GetNameValueTableListForAllRows(Utility.GetZipFileContent(zipFile, "SPLevels.csv"));
                policeVariationList = Utility.GetNameValueTableListForAllRows(Utility.GetZipFileContent(zipFile,"PoliceVariations.csv"));
                levelScoresList = Utility.GetNameValueTableListForAllRows(Utility.GetZipFileContent(zipFile, "LevelScore.csv"));
                carVariationList = Utility.GetNameValueTableListForAllRows(Utility.GetZipFileContent(zipFile, "Cars.csv"));        
                // Settings.csv is read as a single name-value table from row 1 rather than as a
                // list of rows.
                settingsDictionary = Utility.GetNameValueTableForRow(Utility.GetZipFileContent(zipFile, "Settings.csv"), 1);
            }

            GameDesignSettings.ExtractSettings(GameDesignSettings.Instance, levelsList, policeVariationList, settingsDictionary, levelScoresList, carVariationList);
        }
        catch (Exception)
        {
            _failCount++;
            return;
        }
        _downloaded = true;

        if (save)
        {
            Game.StatsData.CsvSetting = data;
            Game.StatsData.CsvSettingVersion = 1;
            Game.SaveUtility.SaveToDisk(false); 
        }

        // Set only after every table was parsed and applied without an exception.
        GameDesignSettings.Instance.OnlineSettingLoaded = true;

        _loaded = true;
    }
}

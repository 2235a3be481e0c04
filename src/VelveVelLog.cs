/*
 * Builds the game's analytics records from Game.StatsData, SystemInfo and the AnalyticManager play
 * log, serializes them to JSON bytes and hands them to GallavanLog, each kind with its own service
 * URL and cache file. Every send goes through SendLogAsRegularType, so a failed post is cached and
 * a later successful post of the same kind resends that cache. SendCachedLog starts those resends
 * directly. Debug, purchase and in-game purchase events are wrapped by SendInfoLog as a key plus
 * JSON text in an info record.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Controllers.Commands;
using Newtonsoft.Json;
using SimpleJSON;
using UnityEngine;

public class VelveVelLog : SingletonMono<VelveVelLog>
{
	const string BaseServiceUrl = "http://www.score-service.example/scoreapi/api";
	//URLs
	const string PushNotifictionUrl = "http://www.score-service.example/scoreapi/api/PushNotifiction";
	const string PlayLogUrl = "http://www.score-service.example/scoreapi/api/PlayScope";
	const string PurchaseLogUrl = "http://www.score-service.example/scoreapi/api/PurchaseInCafebazaar";
	const string PlayerLogUrl = "http://www.score-service.example/scoreapi/api/PlayerScope";
	const string InfoLogUrl = "http://www.score-service.example/scoreapi/api/info";
	const string NetGameLogUrl = "http://www.score-service.example/scoreapi/api/OnlineCompetition";

	//Cache File Names
	const string PushNotifictionCacheFileName = @"\nlogcache.c";
	const string PlayLogCacheFileName = @"\blogcache.c";
	const string PurchaseLogCacheFileName = @"\pulogcache.c";
	const string PlayerLogCacheFileName = @"\plogcache.c";
	const string InfoLogCacheFileName = @"\ilogcache.c";
	const string NetGameLogCacheFileName = @"\nglogcache.c";

	int AppCode = 5001;

	/// <summary>
	/// Removes the dots from Application.version and parses the rest, so "1.2.3" becomes 123.
	/// </summary>
	float AppVer
	{
		get
		{
			var versionStr = Application.version.Replace(".", string.Empty);
			return float.Parse(versionStr);
		}
	}

	private GallavanLog Logger { get { return Singleton<GallavanLog>.Instance; } }

	/// <summary>
	/// Removes the push, play, purchase, player and info cache files; File.Delete does nothing for
	/// a file that does not exist.
	/// </summary>
	public static void DeleteCaches()
	{
		File.Delete(Application.persistentDataPath + PushNotifictionCacheFileName);
		File.Delete(Application.persistentDataPath + PlayLogCacheFileName);
		File.Delete(Application.persistentDataPath + PurchaseLogCacheFileName);
		File.Delete(Application.persistentDataPath + PlayerLogCacheFileName);
		File.Delete(Application.persistentDataPath + InfoLogCacheFileName);
	}

	/// <summary>
	/// If HasInstance already reports an instance, this whole game object is destroyed; otherwise
	/// this component becomes Instance.
	/// </summary>
	void Awake()
	{
		if (HasInstance)
		{
			Destroy(gameObject);
		}
		else
		{
			Instance = this;
		}
	}

	/// <summary>
	/// Starts one independent resend coroutine per URL and cache file pair; they run side by side
	/// and do not wait on one another.
	/// </summary>
	public void SendCachedLog()
	{
		Logger.SendCashedLogs(PlayLogUrl, PlayLogCacheFileName);
		Logger.SendCashedLogs(PlayerLogUrl, PlayerLogCacheFileName);
		Logger.SendCashedLogs(InfoLogUrl, InfoLogCacheFileName);
		Logger.SendCashedLogs(PurchaseLogUrl, PurchaseLogCacheFileName);
		Logger.SendCashedLogs(PushNotifictionUrl, PushNotifictionCacheFileName);
		Logger.SendCashedLogs(NetGameLogUrl, NetGameLogCacheFileName);
	}

	public void SendPushNotificationLog()
	{
		var cmd = new CreatePushNotifictionCommand()
		{
			AppCode = this.AppCode,
			AppVersion = AppVer,
			Platform = 1,
			PushNotifictionId = Game.StatsData.NotficationId,
		};

		var bodyData = GallavanLog.GetSerializedObjectAsJsonInBytes(cmd);
		Logger.SendLogAsRegularType(bodyData, PushNotifictionUrl, PushNotifictionCacheFileName);
	}

	public void SendPlayerLog()
	{
		// Snapshot of the player's cumulative counters at the moment of the call; AppGuid falls
		// back to "-" when Password is null.
		var cmd = new CreatePlayerScopeCommand()
		{
			DeviceName = SystemInfo.deviceModel,
			DeviceId = SystemInfo.deviceUniqueIdentifier,
			AppGuid = Game.StatsData.Password ?? "-",
			UnityGuid = Game.StatsData.NotficationId,
			AppCode = this.AppCode,
			AppVersion = AppVer,
			CurrentSession = Game.StatsData.PlayCount,
			CurrentCoin = Game.StatsData.Cash,
			TotalPurchase = Game.StatsData.TotalPurchases,
			TotalCoin = Game.StatsData.TotalCoin,
			TotalPlay = Game.StatsData.PlayCount,
			TotalPurchaseCoin = Game.StatsData.TotalGemPurchase,
			TotalExpenseCoin = Game.StatsData.TotalCoinExpense,
			TotalPlayTime = Game.StatsData.TotalPlayTime,
			TotalSession = Game.StatsData.SessionCount,
			CurrentGem = Game.StatsData.Gem,
			TotalGem = Game.StatsData.TotalGem,
			CurrentLevel = Game.StatsData.Level,
			TotalExpenseCoinForCar = Game.StatsData.TotalExpenseCoinForCar,
			TotalExpenseGemForCar = Game.StatsData.TotalExpenseGemForCar,
			TotalExpenseCoinForKit = Game.StatsData.TotalExpenseCoinForKit,
			TotalExpenseGemForKit = Game.StatsData.TotalExpenseGemForKit,
			TotalExpenseCoinForWheel = Game.StatsData.TotalExpenseCoinForWheel,
			TotalExpenseGemForWheel = Game.StatsData.TotalExpenseGemForWheel,
			TotalExpenseCoinForSpoiler = Game.StatsData.TotalExpenseCoinForSpoiler,
			TotalExpenseGemForSpoiler = Game.StatsData.TotalExpenseGemForSpoiler,
			TotalExpenseCoinForColor = Game.StatsData.TotalExpenseCoinForColor,
			TotalExpenseGemForColor = Game.StatsData.TotalExpenseGemForColor,
			TotalExpenseGemFor2XCoin = Game.StatsData.TotalExpenseGemFor2XCoin,
			TotalExpenseGemFor2XDistance = Game.StatsData.TotalExpenseGemFor2XDistance,
			TotalExpenseGemForExtraHealth = Game.StatsData.TotalExpenseGemForExtraHealth,
			TotalExpenseGem = Game.StatsData.TotalGemExpense
		};
		var bodyData = GallavanLog.GetSerializedObjectAsJsonInBytes(cmd);
		Logger.SendLogAsRegularType(bodyData, PlayerLogUrl, PlayerLogCacheFileName);
	}

	public void SendNetGameLog(CreateOnlineCompetitionCommand data)
	{
		var bodyData = GallavanLog.GetSerializedObjectAsJsonInBytes(data);
		Logger.SendLogAsRegularType(bodyData, NetGameLogUrl, NetGameLogCacheFileName);
	}

	public void SendCafeBazaarPurchaseInfoLog(CreatePurchaseInCafebazaarCommand purchaseData)
	{
		// Fills the identity fields on the caller's own object before serializing it, so the
		// caller sees the changes too.
		purchaseData.AppCode = AppCode;
		purchaseData.AppVersion = AppVer;
		purchaseData.Appguid = Game.StatsData.Password;
		purchaseData.DeviceId = SystemInfo.deviceUniqueIdentifier;
		purchaseData.UnityGuid = Game.StatsData.NotficationId;
		var bodyData = GallavanLog.GetSerializedObjectAsJsonInBytes(purchaseData);
		Logger.SendLogAsRegularType(bodyData, PurchaseLogUrl, PurchaseLogCacheFileName);
	}

	public void SendDebugInfoLog(string logStr, string stackTrace, LogType logType)
	{
		var json = new JSONClass();
		json["Device"] = new JSONData(SystemInfo.deviceModel);
		// AppVer truncated to an int, e.g. 123.
		json["Version"] = new JSONData((int)AppVer);
		json["LogString"] = logStr;
		json["StackTrace"] = stackTrace;
		var outputStr = json.ToString();
		// The MD5 of the full JSON text is the duplicate key, so a message with the same device,
		// version, text and stack trace is sent once. The mark is set and saved with SaveToDisk
		// before sending, whatever the outcome of the post.
		var keyStr = Crypto.GenerateMD5(outputStr);
		if(Game.StatsData.ExceptionLogsSent.ContainsKey(keyStr))
		{
			return;
		}
		Game.StatsData.ExceptionLogsSent[keyStr] = true;
		Game.SaveUtility.SaveToDisk(false);
		SendInfoLog("Debug." + logType.ToString(), outputStr);
	}

	public void SendPurchaseInfoLog(string purchaseState, string token, string itemName, string extra)
	{
		var json = new JSONClass();
		json["Device"] = new JSONData(SystemInfo.deviceModel);
		// One more than the stored TotalPurchases, e.g. 4 when 3 are recorded.
		json["TotalPurchases"] = new JSONData(Game.StatsData.TotalPurchases + 1);
		json["State"] = purchaseState;
		json["Token"] = token;
		json["Item Name"] = itemName;
		json["Extra"] = extra;
		
		SendInfoLog("Purchase", json.ToString());
	}

	public void SendVirtualPurchaseInfoLog(string itemName, int price, string currency)
	{
		var json = new JSONClass();
		json["Device"] = new JSONData(SystemInfo.deviceModel);
		json["Item"] = new JSONData(itemName);
		json["Price"] = new JSONData(price);
		json["Currency"] = new JSONData(currency);
		json["CurrentCoins"] = new JSONData(Game.StatsData.Cash);
		json["CurrentGems"] = new JSONData(Game.StatsData.Gem);

		SendInfoLog("PurchaseInGame", json.ToString());
	}

	/// <summary>
	/// Shared envelope for the info service. The key names the event kind, such as "Purchase" or
	/// "Debug.Error", and the value carries that event's JSON text as a string.
	/// </summary>
	private void SendInfoLog(string key, string value)
	{
		var cmd = new CreateInfoCommand()
		{
			AppCode = this.AppCode,
			AppVersion = AppVer,
			DeviceId = SystemInfo.deviceUniqueIdentifier,
			AppGuid = Game.StatsData.Password,
			UnityGuid = Game.StatsData.NotficationId,
			Key = key,
			Value = value
		};

		var bodyData = GallavanLog.GetSerializedObjectAsJsonInBytes(cmd);
		Logger.SendLogAsRegularType(bodyData, InfoLogUrl, InfoLogCacheFileName);
	}

	public void SendPlayLog()
	{
		// PlayTime is local time from DateTime.Now, and AppVersion is AppVer truncated to a whole
		// number. Lists are joined with '-', so chunk damages 3 and 7 become "3-7". FinishState is
		// 2 after a hard-crash loss and 1 otherwise.
		var cmd = new CreatePlayScopeCommand()
		{
			PlayTime = DateTime.Now,
			AppCode = this.AppCode,
			AppVersion = (long)AppVer,
			Session = Game.StatsData.PlayCount,
			Score = Game.Instance.Record,
			DurationTime = (int)Mathf.Round(Game.Instance.PlayTime),
			CarName = SingletonMono<AnalyticManager>.Instance.Log.CarName,
			CarRate = SingletonMono<AnalyticManager>.Instance.Log.CarRating,
			ChunkDamage = string.Join("-", SingletonMono<AnalyticManager>.Instance.Log.ChunkDamages.ToArray()),
			ChunkSuddenDeath = SingletonMono<AnalyticManager>.Instance.Log.HardCrashChunk,
			Coin = Game.Instance.Coin,
			FinishState = SingletonMono<AnalyticManager>.Instance.Log.LossByHardCrash ? 2 : 1,
			GameLevel = Game.StatsData.Level,
			NumberOfContinue = SingletonMono<AnalyticManager>.Instance.Log.ContinueUse,
			StartItems = string.Join("-", SingletonMono<AnalyticManager>.Instance.Log.StartItems.ToArray()),
		};

		var bodyData = GallavanLog.GetSerializedObjectAsJsonInBytes(cmd);
		Logger.SendLogAsRegularType(bodyData, PlayLogUrl, PlayLogCacheFileName);
	}

	/// <summary>
	/// Editor-only test. ContextMenu exposes it in the inspector menu, and Conditional drops calls
	/// to it from builds without UNITY_EDITOR. It posts a fixed sample record through the normal
	/// info path, caching included.
	/// </summary>
	[ContextMenu("Test Send Info")]
	[Conditional("UNITY_EDITOR")]
	void TestSendInfo()
	{
		var cmd = new CreateInfoCommand()
		{
			AppCode = 1000,
			AppVersion = 100,
			DeviceId = "abc",
			AppGuid = "abc",
			UnityGuid = "abc",
			Key = "a",
			Value = "b"
		};

		var bodyData = GallavanLog.GetSerializedObjectAsJsonInBytes(cmd);
		Logger.SendLogAsRegularType(bodyData, InfoLogUrl, InfoLogCacheFileName);
	}

	/// <summary>
	/// Editor-only test that sends a fixed online-competition record through SendNetGameLog, so it
	/// uses the same URL and cache file as real matches.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	[ContextMenu("Test Send Net")]
	void TestSendNet()
	{
		CreateOnlineCompetitionCommand cmd = new CreateOnlineCompetitionCommand
		{
			Result = 0,
			CarName2 = "شاهین",
			HardCrash2 = false,
			CarRate2 = 1,
			CarRate1 = 2,
			MaterialRate1 = 1,
			BodyRate2 = 1,
			BodyRate1 = 2,
			MaterialRate2 = 1,
			WheelRate1 = 1,
			SpoilerRate1 = 5,
			SpoilerRate2 = 3,
			WheelRate2 = 2,
			CarIndex2 = 1,
			CarName1 = "شهاب",
			CarIndex1 = 1,
			HardCrash1 = false,
			SoftCrash1 = 1,
			SoftCrash2 = 2,
		};

		SendNetGameLog(cmd);
	}
}

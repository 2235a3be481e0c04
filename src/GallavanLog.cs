/*
 * Sends log bodies to HTTP services with Unity's WWW and keeps any that fail in JSON cache files
 * under Application.persistentDataPath, so they can be resent later. A regular send that fails
 * adds its headers and body to a cache file, and a send that succeeds starts a coroutine that
 * resends that file's entries. The batch path works the same way with typed records, which are
 * regrouped into JSON arrays of up to 20. All cache reads and writes go through ReadCache and
 * WriteCache, and files are opened with FileShare.ReadWrite so a coroutine holding a file open
 * across network waits does not block new entries from being cached.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Controllers.Commands;
using Newtonsoft.Json;
using SimpleJSON;
using System.Text;

public class GallavanLog : MonoBehaviour
{
	/// <summary>
	/// Upper bound on entries in one cache file. Once it is reached, the next cached entry empties
	/// the list first, so after a write a file holds between 1 and 100 entries.
	/// </summary>
	public const int CachCapacity = 100;

	private Dictionary<string, string> _headers;

	/// <summary>
	/// Built on first access and reused afterwards, so the authentication token is read from
	/// ServiceManager only once per component.
	/// </summary>
	private Dictionary<string, string> Headers
	{
		get
		{
			if (_headers == null)
			{
				_headers = new Dictionary<string, string>
				{
					{"Accept", "application/json"},
					{"Content-Type", "application/json; charset=utf-8"},
					{"UserAuthenticationToken", SingletonMono<ServiceManager>.Instance.GetName()}
				};
			}
			return _headers;
		}
	}

	/// <summary>
	/// One failed request as it is written to disk; SendCachedLogsCo resends its headers and body
	/// unchanged.
	/// </summary>
	[Serializable]
	public class WWWFormData
	{
		public Dictionary<string, string> Headers;
		public byte[] Data;
		public Dictionary<string, string> OtherData;
	}

	[Serializable]
	public class LogCache
	{
		public List<WWWFormData> FormDatas = new List<WWWFormData>();
	}

	/// <summary>
	/// Disk form of the batch cache; records are stored as objects and serialized again when they
	/// are regrouped into batches.
	/// </summary>
	[Serializable]
	public class BatchLogCache<T>
	{
		public List<T> Datas = new List<T>();
	}

	public void SendLogAsRegularType(byte[] bodyData, string logServiceUrl, string cacheFileName)
	{
		StartCoroutine(SendLogAsRegularTypeCo(bodyData, logServiceUrl, cacheFileName));
	}

	IEnumerator SendLogAsRegularTypeCo(byte[] bodyData, string logServiceUrl, string cacheFileName)
	{
		var www = new WWW(logServiceUrl, bodyData, Headers);
		yield return www;
		if (string.IsNullOrEmpty(www.error) == false)
		{
			CacheLog(new WWWFormData() { Headers = Headers, Data = bodyData }, cacheFileName);
		}
		else
		{
			SendCashedLogs(logServiceUrl, cacheFileName);
		}
	}

	public void SendCashedLogs(string logServiceUrl, string cacheFileName)
	{
		StartCoroutine(SendCachedLogsCo(cacheFileName, logServiceUrl));
	}

	public void SendLogAsBatchType<T>(byte[] bodyData, string logServiceUrl, string batchLogServiceUrl, string batchLogCacheFileName, T data) where T : class, new()
	{
		StartCoroutine(SendLogAsBatchTypeCo(bodyData, logServiceUrl, batchLogServiceUrl, batchLogCacheFileName, data));
	}

	IEnumerator SendLogAsBatchTypeCo<T>(byte[] bodyData, string logServiceUrl, string batchLogServiceUrl, string batchLogCacheFileName, T data) where T : class, new()
	{
		var www = new WWW(logServiceUrl, bodyData, Headers);
		yield return www;
		if (string.IsNullOrEmpty(www.error))
		{
			SendBatchCacheLogs<CreatePlayScopeCommand>(batchLogCacheFileName, batchLogServiceUrl);
		}
		else
		{
			CacheBatchLog(data, batchLogCacheFileName);
		}
	}

	/// <summary>
	/// Rewrites the whole file: the old list is loaded, the new entry is appended, and the file is
	/// written again. A missing, empty or unparsable file starts from a fresh list.
	/// </summary>
	public void CacheLog(WWWFormData formData, string fileName)
	{
		var path = Application.persistentDataPath + fileName;
		var lastLog = new LogCache();
		using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
		{
			if (file.Length > 0)
			{
				var lastLogs = ReadCache<LogCache>(file);
				if (lastLogs != null)
				{
					lastLog = lastLogs;
				}
			}
		}
		// Example: with 100 entries stored, the list is emptied and the new entry becomes the only
		// one.
		if (lastLog.FormDatas.Count >= CachCapacity)
		{
			lastLog.FormDatas.Clear();
		}
		lastLog.FormDatas.Add(formData);
		using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
		{
			WriteCache(file, lastLog);
		}
	}

	IEnumerator SendCachedLogsCo(string fileName, string serviceUrl)
	{
		var path = Application.persistentDataPath + fileName;
		if (File.Exists(path) == false)
			yield break;
		var lastLog = new LogCache();
		var count = 0;
		// This stream stays open across the yields below; FileShare.ReadWrite lets CacheLog open
		// the same file in the meantime.
		using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
		{
			lastLog = ReadCache<LogCache>(file);
			if (lastLog != null)
			{
				count = lastLog.FormDatas.Count;
				// Resends newest first and removes each entry that succeeds. The first failure
				// stops the loop, leaving that entry and every older one in lastLog.
				for (int i = count - 1; i >= 0; i--)
				{
					var formData = lastLog.FormDatas[i];
					var www = new WWW(serviceUrl, formData.Data, formData.Headers);
					yield return www;
					if (string.IsNullOrEmpty(www.error))
					{
						lastLog.FormDatas.RemoveAt(i);
					}
					else
					{
						break;
					}
				}
			}
		}
		// Example: 5 entries are read, the last 3 are sent before a failure, and 1 entry is cached
		// meanwhile. lastLog keeps 2, the re-read file has 6, GetRange(5, 1) adds the new one, and
		// 3 are written.
		using (var fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
		{
			// Logs cached while these were being sent were added after the ones read above; they stay.
			var cached = ReadCache<LogCache>(fs);
			if (lastLog != null && cached != null && cached.FormDatas.Count > count)
				lastLog.FormDatas.AddRange(cached.FormDatas.GetRange(count, cached.FormDatas.Count - count));
			WriteCache(fs, lastLog);
		}
	}

	void SendBatchCacheLogs<T>(string fileName, string serviceUrl) where T : class, new()
	{
		StartCoroutine(SendBatchCacheLogsCo<T>(fileName, serviceUrl));
	}

	IEnumerator SendBatchCacheLogsCo<T>(string fileName, string serviceUrl) where T : class, new()
	{
		var path = Application.persistentDataPath + fileName;
		if (File.Exists(path) == false)
			yield break;
		var lastLog = new BatchLogCache<T>();
		var count = 0;
		List<byte[]> batchedDatas = new List<byte[]>();
		using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
		{
			lastLog = ReadCache<BatchLogCache<T>>(file);
			if (lastLog != null)
			{
				count = lastLog.Datas.Count;
				var batches = new List<List<T>>();
				var currentCount = 0;
				var batch = new List<T>();
				foreach (var data in lastLog.Datas)
				{
					batch.Add(data);
					currentCount++;
					// Closes a batch after every 20th record, and the trailing batch is added even
					// when empty. So 45 records give batches of 20, 20 and 5, and 40 records give
					// 20, 20 and an empty one.
					if (currentCount % 20 == 0)
					{
						batches.Add(batch);
						batch = new List<T>();
					}
				}
				batches.Add(batch);
				foreach (var b in batches)
				{
					JsonSerializer ser = new JsonSerializer();
					var txtwrtr = new StringWriter();
					ser.Serialize(txtwrtr, b);
					var bodyStr = txtwrtr.ToString();
					var data = Encoding.UTF8.GetBytes(bodyStr);
					batchedDatas.Add(data);
				}

				var sentCount = 0;
				// Batches go out in order, and sentCount counts the leading ones that succeeded;
				// sending stops at the first error.
				foreach (var data in batchedDatas)
				{
					var www = new WWW(serviceUrl, data, Headers);
					yield return www;
					if (string.IsNullOrEmpty(www.error) == true)
					{
						sentCount += 1;
					}
					else
						break;
				}

				var datas = new List<T>();
				// Unsent batches are collected from the last back to sentCount. With three batches
				// and sentCount 1, the kept list holds batch 2's records, then batch 1's, each
				// batch in its own order.
				for (int i = batches.Count - 1; i >= sentCount; i--)
				{
					var b = batches[i];
					foreach (var d in b)
						datas.Add(d);
				}
				lastLog.Datas = datas;
			}
		}

		if (lastLog != null)
		{
			using (var fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
			{
				// Logs cached while the batches were being sent were added after the ones read above.
				var cached = ReadCache<BatchLogCache<T>>(fs);
				if (cached != null && cached.Datas.Count > count)
					lastLog.Datas.AddRange(cached.Datas.GetRange(count, cached.Datas.Count - count));
				WriteCache(fs, lastLog);
			}
		}
	}

	/// <summary>
	/// Same read, append and rewrite cycle and the same capacity rule as CacheLog, for typed
	/// records.
	/// </summary>
	void CacheBatchLog<T>(T data, string fileName) where T : class, new()
	{
		var path = Application.persistentDataPath + fileName;
		var lastLog = new BatchLogCache<T>();
		using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
		{
			if (file.Length > 0)
			{
				var lastLogs = ReadCache<BatchLogCache<T>>(file);
				if (lastLogs != null)
				{
					lastLog = lastLogs;
				}
			}
		}
		if (lastLog.Datas.Count >= CachCapacity)
		{
			lastLog.Datas.Clear();
		}
		lastLog.Datas.Add(data);
		using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
		{
			WriteCache(file, lastLog);
		}
	}

	/// <summary>
	/// Reads the rest of the stream as UTF-8 text and returns null when Json.NET rejects it. The
	/// reader is not disposed, so the stream stays owned by the caller.
	/// </summary>
	static TCache ReadCache<TCache>(Stream stream) where TCache : class
	{
		var reader = new StreamReader(stream, Encoding.UTF8);
		try
		{
			return JsonConvert.DeserializeObject<TCache>(reader.ReadToEnd());
		}
		catch (JsonException)
		{
			return null;
		}
	}

	static void WriteCache(Stream stream, object cache)
	{
		// Truncating is needed because OpenOrCreate keeps the old bytes and an earlier read leaves
		// the position at the end. It also drops leftover text when the new JSON is shorter.
		stream.SetLength(0);
		// UTF8Encoding(false) writes no byte-order mark. Flush pushes the text into the stream
		// before the caller's using block closes it.
		var writer = new StreamWriter(stream, new UTF8Encoding(false));
		writer.Write(JsonConvert.SerializeObject(cache));
		writer.Flush();
	}

	public static byte[] GetSerializedObjectAsJsonInBytes(object obj)
	{
		JsonSerializer ser = new JsonSerializer();
		var txtwrtr = new StringWriter();
		ser.Serialize(txtwrtr, obj);
		var bodyStr = txtwrtr.ToString();
		return Encoding.UTF8.GetBytes(bodyStr);
	}
}

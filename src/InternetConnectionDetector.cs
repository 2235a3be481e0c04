using System;
using System.Collections;
using UnityEngine;

public class InternetConnectionDetector : SingletonMono<InternetConnectionDetector>
{
	public const string InternetTestUrl = "http://www.connection-check.example/CheckFiles/InternetConnection.txt";

	public const string InternetTestUrlBackup = "http://203.0.113.10:9801/InternetConnection.txt";

	private const int CheckInterval = 120;

	private bool _internetCheckInProgress;

	public Action<bool> OnTestConnectionFinished;

	private float _lastTimeCheck;


	private bool _hasInternetConnection;

	public bool HasInternetConnection
	{
		get { return _hasInternetConnection; }
		private set
		{
			_hasInternetConnection = value;
		}
	}

	private void Awake()
	{
		if (HasInstance)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		CheckInternetConnection();
	}


	private void FixedUpdate()
	{
		// Rechecks roughly every 10 seconds of real time. CheckInterval is not read here.
		if (Time.realtimeSinceStartup - _lastTimeCheck > 10f)
			CheckInternetConnection();
	}

	public void CheckInternetConnection(Action<bool> onTestConnectionFinished = null)
	{
		_lastTimeCheck = Time.realtimeSinceStartup;
		StartCoroutine(CheckInternetConnectionCo(onTestConnectionFinished));
	}

	private string _alternateUrl = "http://www.google.com";

	/// <summary>
	/// Waits until at least one second after startup before the first request. Callbacks queued
	/// while a check is running are still invoked, with the current result, instead of starting a
	/// second check.
	/// </summary>
	private IEnumerator CheckInternetConnectionCo(Action<bool> onTestConnectionFinished = null)
	{
		if (Time.realtimeSinceStartup < 1)
			yield return new WaitForSeconds(1f);

		// Subscribers added here are never removed, so every later check calls them again.
		OnTestConnectionFinished += onTestConnectionFinished;
		if (!_internetCheckInProgress)
		{
			_internetCheckInProgress = true;
			for (var i = 0; i < 2; i++)
			{
				// Tries the test file first, then the alternate URL. The alternate counts as
				// reachable on any error-free response, while the test file must begin with the
				// expected marker text.
				var www = new WWW(i == 0 ? InternetTestUrl : _alternateUrl);
				yield return www;
				HasInternetConnection = (string.IsNullOrEmpty(www.error) && (i == 1 || www.text.StartsWith("YouHaveInternetConnection")));
				if (HasInternetConnection)
					break;
			}
			_internetCheckInProgress = false;
		}
		if (OnTestConnectionFinished != null)
			OnTestConnectionFinished(HasInternetConnection);

	}
}

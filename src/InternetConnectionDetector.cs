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
	/// Waits until at least one second after startup before the first request. A call made while a
	/// check is running waits for that check and gets its result, instead of starting a second
	/// check. Listeners of OnTestConnectionFinished hear every check once; a caller's callback is
	/// called once.
	/// </summary>
	private IEnumerator CheckInternetConnectionCo(Action<bool> onTestConnectionFinished = null)
	{
		if (Time.realtimeSinceStartup < 1)
			yield return new WaitForSeconds(1f);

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
			if (OnTestConnectionFinished != null)
				OnTestConnectionFinished(HasInternetConnection);
		}
		else
		{
			while (_internetCheckInProgress)
				yield return null;
		}
		if (onTestConnectionFinished != null)
			onTestConnectionFinished(HasInternetConnection);

	}
}

/*
 * Singleton loading overlay that shows a localized loading line, a tip and animated dots while a
 * scene loads. ShowScreen sets the fade duration and delay; Show fills the texts and starts
 * ShowCo, which waits Delay, fades the UI and loads the scene once FadeDuration has passed.
 * HideScreen hides the overlay but keeps the tip up for at least the tip database's minimum
 * display time. With no instance, ShowScreen loads the scene directly.
 */
using System.Collections;
using UnityEngine;

public class LoadingScreen : SingletonMono<LoadingScreen>
{
    public tk2dTextMesh LoadingText;
    public tk2dTextMesh TipTitleText;
    public tk2dTextMesh TipContentText;
    public tk2dSprite IconSprite;
    public tk2dTextMesh DotsText;
    public GameObject UIRoot;
    public GameObject Background;
    public float FadeDuration = 1f;
    private float _loadTextChangeInterval = 0.8f;
    private string _loadingText;
    private int _currentDotCount = 3;
    private bool _active;
    private float _nextLoadTextChangeTime;
    public float Delay;
    private float _showTime;

    private void Awake()
    {
        // A second copy destroys itself so the first registered instance keeps serving ShowScreen
        // and HideScreen.
        if (HasInstance)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        // Applies the fade helper with the true flag and zero durations at startup; ShowCo later
        // calls it with false over FadeDuration.
        Utility.FadeGUIElements(UIRoot, true, 0f, 0f);
    }

    public static void ShowScreen(string sceneToLoad, float fadeDuration = 1f, float delay = 0f)
    {
        if (!HasInstance)
        {
            if (!string.IsNullOrEmpty(sceneToLoad))
            {
                Application.LoadLevel(sceneToLoad);
            }
            return;
        }
        Instance.FadeDuration = fadeDuration;
        Instance.Delay = delay;
        Instance.Show(sceneToLoad);
    }

    public static void HideScreen()
    {
        if (!HasInstance)
        {
            return;
        }
        Instance.Hide();
    }

    public void Show(string sceneToLoad)
    {
        _loadingText = "LOADING";
        TipDatabase.TipGroup group = GameDesignSettings.Instance.TipDatabase.CurrentTipGroupBag.Next();
        TipDatabase.TipContent tipContent;
        // A first play means at most one session and no plays yet. It uses the dedicated
        // first-play title and tip, though the group bag is still advanced.
        bool firstPlay = Game.StatsData.SessionCount <= 1 && Game.StatsData.PlayCount == 0;
        if (firstPlay)
        {
            tipContent = GameDesignSettings.Instance.TipDatabase.FirstPlayTip;
        }
        else
        {
            tipContent = group.TipBag.Next();
        }
        _loadingText =
            LocalizationManager.Instance.GetText(
                GameDesignSettings.Instance.TipDatabase.CurrentLoadingTextBag.Next());
        Utility.SetPlainText(LoadingText, _loadingText);
        // The dots sit just left of the loading text's rendered bounds. The placement is repeated
        // in ShowCo after the fade ends.
        PlaceDotText();
        Utility.SetPlainText(DotsText, "...");
        _currentDotCount = 3;
        Utility.SetPlainText(TipTitleText,
            LocalizationManager.Instance.GetText(firstPlay
                ? GameDesignSettings.Instance.TipDatabase.FirstPlayTitle
                : group.Title));
        Utility.SetPlainText(TipContentText, LocalizationManager.Instance.GetText(tipContent.Text));
        if (string.IsNullOrEmpty(tipContent.SpriteName))
        {
            IconSprite.gameObject.SetActive(false);
        }
        else
        {
            IconSprite.SetSprite(tipContent.SpriteName);
            IconSprite.gameObject.SetActive(true);
        }
        _active = true;
        StartCoroutine(ShowCo(sceneToLoad));
    }

    private void PlaceDotText()
    {
        Bounds textBounds = LoadingText.GetComponent<MeshRenderer>().bounds;
        DotsText.transform.position = new Vector3(textBounds.min.x - .1f,
            textBounds.center.y + .1f,
            textBounds.center.z);
    }

    private IEnumerator ShowCo(string sceneName)
    {
        yield return new WaitForSeconds(Delay);
        // The show time is stamped after Delay, so the minimum tip duration in Hide counts from
        // the start of the fade.
        _showTime = Time.realtimeSinceStartup;
        Utility.FadeGUIElements(UIRoot, false, FadeDuration, 0f);
        // Loading runs in its own coroutine that waits FadeDuration, so the level switch comes
        // only after the fade has had its full time.
        StartCoroutine(LoadScene(sceneName, FadeDuration));
        yield return new WaitForSeconds(FadeDuration);
        PlaceDotText();
	}

    private IEnumerator LoadScene(string sceneName, float delay)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            yield break;
        }
        yield return new WaitForSeconds(delay);
        Application.LoadLevel(sceneName);
    }

    public void Hide()
    {
        if (!_active) return;
        float elapsed = Time.realtimeSinceStartup - _showTime;
        // Example: with a 3 second minimum and 1.2 seconds elapsed, HideCo waits the remaining 1.8
        // seconds before deactivating UIRoot.
        if(elapsed>=GameDesignSettings.Instance.TipDatabase.MinTipDisplayDuration)
        {
            _active = false;
            UIRoot.SetActive(false);    
        }
        else
        {
            StartCoroutine(HideCo(GameDesignSettings.Instance.TipDatabase.MinTipDisplayDuration - elapsed));
        }  
    }

    private IEnumerator HideCo(float delay)
    {
        yield return new WaitForSeconds(delay);
        _active = false;
        UIRoot.SetActive(false);
    }

	private void Update()
	{
        if (!_active) return;
	    if (Time.realtimeSinceStartup > _nextLoadTextChangeTime)
	    {
	        _nextLoadTextChangeTime = Time.realtimeSinceStartup + _loadTextChangeInterval;
            // The count cycles 1, 2, 0 and the text shows count plus one dots. After Show's three
            // dots, the display therefore runs two, three, one, two, three, one step per 0.8
            // seconds of real time.
            _currentDotCount = (_currentDotCount + 1) % 3;
            Utility.SetPlainText(DotsText, new string('.',_currentDotCount + 1));
	    }
	}
}

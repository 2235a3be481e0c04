/*
 * Shows full-screen interstitial ads and rotating banners, using images either built into the
 * scene or downloaded at runtime. For interstitials, Init either fills a shuffle bag of built-in
 * indices or starts CacheAdv, which downloads an image into a table keyed by ad id with stall and
 * total timeouts. ShowInterstitial places the ready image, or sets a waiting flag so the running
 * download shows it on completion, and each online placement starts caching again. Static events
 * report display, close, dismiss and load failure. For banners, InitBanner builds a weighted bag
 * from the GlobalSettings tables or the built-in list, ShowHideBanner picks between the Adad
 * plugin banner and its own banner, and Update refreshes its own banner every thirty seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A banner is drawn from SpriteName when that sprite exists, otherwise from Image.
/// </summary>
[Serializable]
public class AdImageLink
{
    public string ImageUrl;
    
    public Texture2D Image;
    
    public string SpriteName; //for prebuilt sprites
    public string AdLink;
    public bool OthersAdv;
}

public class LocalAdvManager : SingletonMono<LocalAdvManager>
{
	
	/// <summary>
	/// A download fails when its progress has moved by less than one percentage point for this many
	/// seconds.
	/// </summary>
	private const float Timeout = 4f;
	
	/// <summary>
	/// A hard cap on total download time, whatever the progress.
	/// </summary>
	private const float LoadTime = 5f;
	
	/// <summary>
	/// Compared against seconds accumulated in Update.
	/// </summary>
	private const int BannerRefereshInterval = 30; //seconds
	
	#region Interstitial
	
	public GameObject AdvWindow;
	
	/// <summary>
	/// These events are static, so listeners need no instance reference. They are raised only
	/// through the null-checked helpers below.
	/// </summary>
	public static event System.Action DidDisplayInterstitial;
	
	public static event System.Action DidCloseInterstitial;
	
	public static event System.Action DidDismissInterstitial;
	
	public static event System.Action DidFailToLoadInterstitial;
	
	public tk2dSpriteFromTexture AdHolderSprite;
	
	/// <summary>
	/// Holds downloaded interstitials by ad id. An id already present skips the download.
	/// </summary>
	private Dictionary<int, AdImageLink> _titalAdvIdImageTable;
	
	private ShuffleBag<int> _interstitialShuffleBag;
    private ShuffleBag<AdImageLink> _bannerShuffleBag;
	
	/// <summary>
	/// Decides whether closing the window raises Close (an ad was placed) or Dismiss.
	/// </summary>
	private bool _advLoaded;
	
	/// <summary>
	/// In built-in mode this holds the first drawn index instead of an online id.
	/// </summary>
	private int _currentOnlineTitialId;
	
	private string _currentAdLink;
	
	/// <summary>
	/// Together with the next field, this tracks the last progress change for the stall timeout.
	/// </summary>
	private float _lastProgressValue;
	
	private float _lastProgressUpdateTime;
	
	private float _loadStartTime;
	
	public bool TitialUseBuiltinAdvs;
	public AdImageLink[] BuiltinAdvs;
	
    public bool BannerUseBuiltinAdvs;
    public AdImageLink[] BuiltinBanners;
	
    /// <summary>
    /// When false, NextBanner skips banners flagged OthersAdv.
    /// </summary>
    public static bool ShowOthersAdv;
    #endregion
	
	#region Unity
	private void Awake()
	{		
		// Only registers the singleton; ads stay empty until Init is called.
		SingletonMono<LocalAdvManager>.Instance = this;
	}
	#endregion
	
	public void Init()
	{
		InitInterestitial();
		InitBanner();
	}
	
	#region Interstitial
	private void InitInterestitial()
	{
		_titalAdvIdImageTable = new Dictionary<int, AdImageLink>();
		
		if (TitialUseBuiltinAdvs)
		{
            // The bag holds indices into BuiltinAdvs, so three built-in ads give 0, 1 and 2.
            _interstitialShuffleBag = new ShuffleBag<int>(BuiltinAdvs.Length);
            for(int i = 0; i < BuiltinAdvs.Length; i++)
            {
                _interstitialShuffleBag.Add(i);
            }
            // ShowInterstitial draws its own index for each show, so this first draw is not what
            // gets displayed.
            _currentOnlineTitialId = _interstitialShuffleBag.Next();
		}
		else
		{
			CashInterstitial();
		}
	}
    #endregion
	
	#region Banner
	
	/// <summary>
	/// HasInterstitial counts a running download as an available ad.
	/// </summary>
	private bool _downloadingImage;
	
	/// <summary>
	/// Set when a show was requested mid-download, so CacheAdv places the image once it arrives.
	/// </summary>
	private bool _waitingForAdvLoad;
	
    private AdImageLink _currentBanner;
	
	private string _currentBannerAdLink;
	
    private bool _shouldShowBanner;
	
	private bool _showingBanner;
	
    private AdImageLink[] _onlineBanners;
	
	/// <summary>
	/// Seconds the current own banner has been on screen.
	/// </summary>
	private float _bannerDisplayTimer;
	
	public GameObject BannerRoot;
	
	public tk2dSpriteFromTexture BannerSprite;
	
	public tk2dSprite PrebuildSprite;
	
	public GameObject DynamicBanner;
	
	public Material DynamicBannerMaterial;
	
	#endregion
	
    /// <summary>
    /// Stays -1 until the first built-in interstitial is shown.
    /// </summary>
    private int _currentBuiltInTitialId = -1;
	
    /// <summary>
    /// The chance of using the Adad banner over an own banner. GlobalSettings.AdadProbability
    /// replaces it when settings are loaded.
    /// </summary>
    private float _adadBannerChance = 0.7f;
	
    /// <summary>
    /// Cashes the interstitial.
    /// </summary>
    public void CashInterstitial()
    {
        StartCoroutine(CacheAdv());
    }

    private System.Collections.IEnumerator CacheAdv()
    {
        int id = 1665976;
        string imageUrl = "http://wwww.site.com/image.png";
        string adUrl = "www.google.com";
	
        // Recorded before the cache check, so lookups target this id even when it is already
        // cached.
        _currentOnlineTitialId = id;

        if (_titalAdvIdImageTable.ContainsKey(id))
        {
            yield break;
        }
		
        // Resets the stall tracking for this download.
        _loadStartTime = Time.realtimeSinceStartup;
        _lastProgressValue = 0;
        _lastProgressUpdateTime = Time.realtimeSinceStartup;
		
        _downloadingImage = true;
		
        WWW www = new WWW(imageUrl);
		
        while (!www.isDone)
        {
            //check timeout
            if (Mathf.Abs(_lastProgressValue - www.progress)*100f < 1)
            {
                // A stall means progress moved under one point, for example from 0.420 to 0.425,
                // and the last real change was more than Timeout seconds ago.
                if (Time.realtimeSinceStartup - _lastProgressUpdateTime > Timeout)
                {
                    //timeout
                    _downloadingImage = false;
                    _waitingForAdvLoad = false;
                    // Timeouts raise the failure event whether or not a show is waiting.
                    AdvWindow.SetActive(false);
								
                    OnDidFailToLoadInterstitial();
				
                    yield break;
                }
            }
            else
            {
                _lastProgressValue = www.progress;
                _lastProgressUpdateTime = Time.realtimeSinceStartup;
            }
				
            if (Time.realtimeSinceStartup - _loadStartTime > LoadTime)
            {
                //timeout
                _downloadingImage = false;
                _waitingForAdvLoad = false;
                AdvWindow.SetActive(false);
							
                OnDidFailToLoadInterstitial();
				
                yield break;
            }
				
            // Polls once per frame.
            yield return new WaitForEndOfFrame();
        }
		
        // On a download error, failure is reported only if a show is waiting.
        if (!string.IsNullOrEmpty(www.error))
        {
            _downloadingImage = false;
				
            if (_waitingForAdvLoad)
            {
                _waitingForAdvLoad = false;
                OnDidFailToLoadInterstitial();
            }
			
            yield break;
        }
		
        Texture2D image = www.texture;
		
		
        AdImageLink adImageLink = new AdImageLink
        {
            Image = image,
            AdLink = adUrl
        };
		
        // Stored before any deferred show, so HasInterstitial sees it at once.
        _titalAdvIdImageTable[id] = adImageLink;

        if (_waitingForAdvLoad)
        {
            _waitingForAdvLoad = false;
			
            PlaceAdvImage(adImageLink);
        }
    }
	
    /// <summary>
    /// Determines whether this instance has interstitial.
    /// </summary>
    /// <returns><c>true</c> if this instance has interstitial; otherwise, <c>false</c>.</returns>
    public bool HasInterstitial()
    {
        // Here && binds tighter than ||. The result is true for built-in mode with entries, for a
        // cached non-null current id, or while a download runs.
        return    
            TitialUseBuiltinAdvs && BuiltinAdvs.Length > 0 ||
                (_titalAdvIdImageTable.ContainsKey(_currentOnlineTitialId) && _titalAdvIdImageTable[_currentOnlineTitialId] != null) ||
				_downloadingImage;
    }

    /// <summary>
    /// Shows the interstitial.
    /// </summary>
    public void ShowInterstitial()
    {
        if (HasInterstitial()) 
        {
            if (TitialUseBuiltinAdvs)
            {
                // Each show draws a fresh index from the bag.
                _currentBuiltInTitialId = _interstitialShuffleBag.Next();
                PlaceAdvImage(BuiltinAdvs[_currentBuiltInTitialId]);
            }
            else
            {
                if (_downloadingImage)
                {
                    // The running download raises display or failure for this request.
                    _waitingForAdvLoad = true;
                    return;
                }

                PlaceAdvImage(_titalAdvIdImageTable[_currentOnlineTitialId]);
            }
        } 
        else 
        {
            OnDidFailToLoadInterstitial();
            AdvWindow.SetActive(false);
        }
    }
	
    /// <summary>
    /// Places the advertise image.
    /// </summary>
    /// <param name="adImageLink">Ad image and link.</param>
	private void PlaceAdvImage( AdImageLink adImageLink)
	{
		// Marks that an ad was placed, so the later close raises Close rather than Dismiss.
		_advLoaded = true;
		
		AdHolderSprite.texture = adImageLink.Image;
		_currentAdLink = adImageLink.AdLink;
		AdvWindow.SetActive(true);
		
		OnDidDisplayInterstitial();

		
		// CacheAdv returns at once when its id is already in the table.
		if (!TitialUseBuiltinAdvs)
		{
			StartCoroutine(CacheAdv());
		}
	}
	
    /// <summary>
    /// Raises the advert button pressed event.
    /// </summary>
	void OnAdButtonPressed()
	{
		if (!string.IsNullOrEmpty(_currentAdLink))
		{
			Application.OpenURL(_currentAdLink);
		}
	}
	
    /// <summary>
    /// Raises the advert window close event.
    /// </summary>
	void OnAdvWindowClose()
	{
		// Cleared so a button press after closing opens nothing.
		_currentAdLink = string.Empty;
		
		AdvWindow.SetActive(false);
		
		if (_advLoaded)
		{
			OnDidCloseInterstitial();
		}
		else
		{
			OnDidDismissInterstitial();
		}
		// Only the next ad shown makes a later close a Close again.
		_advLoaded = false;
	}
	
    /// <summary>
    /// Raises the did display interstitial event.
    /// </summary>
	private static void OnDidDisplayInterstitial()
	{
		if (DidDisplayInterstitial != null)
		{
			DidDisplayInterstitial();
		}
	}

    /// <summary>
    /// Raises the did close interstitial event.
    /// </summary>
    private static void OnDidCloseInterstitial()
    {
		if (DidCloseInterstitial != null) 
		{
			DidCloseInterstitial();
		}
    }

    /// <summary>
    /// Raises the did dismiss interstitial event.
    /// </summary>
    private static void OnDidDismissInterstitial()
    {
		if (DidDismissInterstitial != null) 
		{
			DidDismissInterstitial();
		}
    }
	
    /// <summary>
    /// Raises the did fail to load interstitial event.
    /// </summary>
	private static void OnDidFailToLoadInterstitial()
	{
		if (DidFailToLoadInterstitial != null) 
		{
			DidFailToLoadInterstitial();
		}
	}

    /// <summary>
    /// Initializes the banner.
    /// </summary>
    public void InitBanner()
    {
        _bannerShuffleBag = new ShuffleBag<AdImageLink>();
		
        // Loaded settings take priority over BannerUseBuiltinAdvs.
        if (GlobalSettings.Loaded) 
        {
            _adadBannerChance = GlobalSettings.AdadProbability;
			
            // Indexes built-in banners by sprite name. With duplicate names, the last one wins.
            Dictionary<string, AdImageLink> builtinBannerTable = new Dictionary<string, AdImageLink>();
			
            foreach(AdImageLink banner in BuiltinBanners)
            {
                builtinBannerTable[banner.SpriteName] = banner;
            }
			
            //add local built in banners
            foreach (KeyValuePair<string, AdInfo> kv in SingletonMono<GlobalSettings>.Instance.BuiltInBannerInfoTable) 
            {
                // Only settings entries that match a built-in sprite are added. Each uses the
                // settings probability as its weight and takes its link and OthersAdv from the
                // built-in entry.
                if (builtinBannerTable.ContainsKey(kv.Key))
                {
                    AdImageLink builtinBanner = builtinBannerTable[kv.Key];
                    _bannerShuffleBag.AddEntity(new AdImageLink {SpriteName = kv.Key, AdLink = builtinBanner.AdLink, OthersAdv = builtinBanner.OthersAdv}, kv.Value.Probability);
                }
            }

            //add online banners
            foreach (KeyValuePair<string, Texture2D> kv in SingletonMono<GlobalSettings>.Instance.DynamicBannerTextureTable) 
            {
                // Downloaded textures without matching info are skipped.
                if (!SingletonMono<GlobalSettings>.Instance.DynamicBannerInfoTable.ContainsKey(kv.Key))
                {
					continue;
                } 

                AdInfo adInfo = SingletonMono<GlobalSettings>.Instance.DynamicBannerInfoTable[kv.Key];
                _bannerShuffleBag.AddEntity(new AdImageLink {Image = kv.Value, AdLink = adInfo.Link}, adInfo.Probability);
            }
        } 
		else if (BannerUseBuiltinAdvs) 
		{
            for (int i = 0; i < BuiltinBanners.Length; i++) 
            {
                _bannerShuffleBag.Add(BuiltinBanners[i]);
            }
        }
		
        _bannerShuffleBag.ShuffleEntities();
		
        CreateBannerView();
		
        // Starts with the plugin banner hidden.
        AdadPlugin.ShowHideBanner(false);
		
        // Starts with an empty online banner list.
        _onlineBanners = new AdImageLink[0];
    }

    /// <summary>
    /// Cache Banner
    /// </summary>
    private void CacheBanner() 
    {
        // Draws the next banner and shows it only if a show is pending.
        _currentBanner = NextBanner();
		
        if (_shouldShowBanner) 
        {
            ShowBanner(_currentBanner);
        }
    }

    /// <summary>
    /// The id must index _onlineBanners. A download error ends silently without showing anything.
    /// </summary>
    private System.Collections.IEnumerator CachBannerCo(int id) 
    {
        string url = _onlineBanners[id].ImageUrl;
		
        WWW www = new WWW(url);
		
        yield return www;
		
        if (!string.IsNullOrEmpty(www.error)) 
        {
            yield break;
        }
		
        _onlineBanners[id].Image = www.texture;
		
        if (_shouldShowBanner) 
        {
            ShowBanner(_onlineBanners[id]);
        }
    }

    /// <summary>
    /// Create banner view
    /// </summary>
    private void CreateBannerView() 
    {
        AdadPlugin.ShowHideBanner(false);
        AdadPlugin.CreateBannerView();

        CacheBanner();
    }
	
    /// <summary>
    /// Shows the hide banner.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowHideBanner(bool show)
    {                
        // Hides everything first, then re-decides which banner to show.
        _shouldShowBanner = false;
        
        if (BannerRoot != null) 
        {
            BannerRoot.SetActive(false);
        }
        
        AdadPlugin.ShowHideBanner(false);
		
        if (show)
        {  
            // Requires a connection and a roll below the chance; with 0.7, about seven in ten
            // shows use the Adad banner.
            if ( SingletonMono<InternetConnectionDetector>.Instance.HasInternetConnection && 
                UnityEngine.Random.value < _adadBannerChance) 
            {
                AdadPlugin.ShowHideBanner(true);
				
                //No idea why we have to call it two times!!!
                AdadPlugin.CreateBannerView();
                AdadPlugin.CreateBannerView();
            } 
            else 
            {
                if (_bannerShuffleBag != null && _bannerShuffleBag.Size > 0)
                {
                    _shouldShowBanner = true;

                    // Built-in mode reuses the current banner and draws one only if none is set.
                    if (BannerUseBuiltinAdvs) 
                    {
                        if (_currentBanner == null)
                        {
                            _currentBanner = NextBanner();
                        }
                        
                        ShowBanner(_currentBanner);
                    } 
                    else 
                    {
                        // Online mode shows the current banner if its image is loaded, otherwise
                        // draws another. With no current banner, nothing is shown.
                        if (_currentBanner != null) 
                        {
                            if (_currentBanner.Image != null) 
                            {
                                ShowBanner(_currentBanner);
                            }
                            else 
                            {
                                CacheBanner();
                            }
                        }
                    }
                }
            }
        } 
        else 
        {
            _showingBanner = false;
            if (BannerRoot != null) 
            {
                BannerRoot.SetActive(false);
            }
            AdadPlugin.ShowHideBanner(false);
        }
    }
	
    /// <summary>
    /// Nexs the banner.
    /// </summary>
    /// <returns>The banner.</returns>
    private AdImageLink NextBanner()
    {
        AdImageLink banner = _bannerShuffleBag.Next();
        if(!ShowOthersAdv)
        {
            // Two rounds of the bag draw every entry at least once; when all of them are OthersAdv
            // (or the bag is empty) there is no banner to show.
            var draws = 0;
            while(banner != null && banner.OthersAdv)
            {
                // With Size 3, the loop allows six draws in all before giving up with null.
                banner = ++draws < 2 * _bannerShuffleBag.Size ? _bannerShuffleBag.Next() : null;
            }
        }
        return banner;
    }

    /// <summary>
    /// Refereshs the banner.
    /// </summary>
    private void RefereshBanner() 
    {
        // Resetting the timer starts a new thirty-second period.
        _bannerDisplayTimer = 0;
        CacheBanner();
        // Re-rolls the choice between the Adad banner and an own banner.
        ShowHideBanner(true);
    }
	
    /// <summary>
    /// Raises the banner pressed event.
    /// </summary>
    private void OnBannerPressed() 
    {
        // Opens the link of the banner that was tapped, then refreshes.
        if (!string.IsNullOrEmpty(_currentBannerAdLink)) 
        {
            Application.OpenURL(_currentBannerAdLink);
        }
		
        // Tapping always moves on to another banner.
        RefereshBanner();
    }
	
    /// <summary>
    /// Shows the banner.
    /// </summary>
    /// <param name="banner">Banner.</param>
    private void ShowBanner(AdImageLink banner)
    {
        // A null from NextBanner leaves the current display unchanged.
        if (banner == null) return;
        _currentBannerAdLink = banner.AdLink;
        _showingBanner = true;
		
        // All three views are hidden first, so only the matching one ends up visible.
        PrebuildSprite.gameObject.SetActive(false);
        BannerSprite.gameObject.SetActive(false);
        DynamicBanner.SetActive(false);
		
        // GetSpriteIdByName returns -1 for an unknown name, which falls through to the texture. If
        // neither exists, nothing is shown but _showingBanner stays set.
        if (!string.IsNullOrEmpty(banner.SpriteName) && PrebuildSprite.GetSpriteIdByName(banner.SpriteName) != -1) 
        {
            PrebuildSprite.SetSprite(banner.SpriteName);
            PrebuildSprite.gameObject.SetActive(true);
            BannerRoot.SetActive(true);
        } 
        else if (banner.Image != null)
        {
            DynamicBannerMaterial.mainTexture = banner.Image;
            DynamicBanner.SetActive(true);
            BannerRoot.SetActive(true);
        }
    }
	
    /// <summary>
    /// Update
    /// </summary>
    private void Update()
    {	
        if (_showingBanner) 
        {
            // Accumulates frame time only while _showingBanner is set.
            _bannerDisplayTimer += Time.deltaTime;
			
            if (_bannerDisplayTimer > BannerRefereshInterval) 
            {
                // Cleared before refreshing; ShowBanner sets it again when a banner is placed.
                _showingBanner = false;
                RefereshBanner();
            }
        }
    }
}

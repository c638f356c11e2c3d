/*
 * Sets up a single persistent ad controller that reads a JSON config and then shows AdMob and
 * Appodeal banners, interstitials and non-skippable videos. Awake keeps the first instance across
 * scene loads and, when isAutoInit is on, calls Init, which downloads the config in LoadExtConfig
 * and hands the text to ParseAnswer. ParseAnswer turns the inspector enable_* switches plus the
 * config flags into the private enabled_* state, ad IDs, banner positions and per-scene block
 * lists. The show methods read that state, and showInterstitial rate-limits full-screen ads with a
 * counter kept in PlayerPrefs. The SDK callbacks log events, fall back from a failed AdMob
 * interstitial to Appodeal, reload AdMob interstitials after they close, and raise
 * onInterstitialShow whenever a full-screen ad closes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using GoogleMobileAds.Api;
using System;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;

public class AdsManager : MonoBehaviour, IInterstitialAdListener, IBannerAdListener, INonSkippableVideoAdListener, IRewardedVideoAdListener, IPermissionGrantedListener {

    /// <summary>
    /// The numeric value is the index into disabledScenes: banner is 0, interstitial is 1.
    /// </summary>
    public enum AdsType
    {
        banner,
        interstitial
    };

    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static AdsManager instance;
    public const string version = "1.3";

    [Header("GDPR")]
    [Tooltip("Включить поддержку GDPR")]
    public bool useGDPR;
    [Header("Внешний конфиг")]
    [Tooltip("URL внешнего конфига на сервере")]
    public string cfgUrl = string.Empty;
    [Header("adMob App ID")]
    [Tooltip("App ID приложения")]
    public string appId = string.Empty;
    [Header("adMob ID баннера")]
    [Tooltip("ID баннера adMob")]
    public string adMobID1 = string.Empty;
    [Header("adMob ID interstitial")]
    [Tooltip("ID межстранички adMob")]
    public string adMobID2 = string.Empty;
    [Header("Appodeal app key")]
    [Tooltip("Ключ приложения в Appodeal")]
    public string appKey = string.Empty;
    [Header("ID тестового устройства")]
    [Tooltip("ID тестового устройства")]
    public string testDeviceID = string.Empty;
    [Header("Согласие на рекламу")]
    [Tooltip("Согласие на персонализированную рекламу")]
    public bool consentValue = true;
    [Space]
    public bool enable_admob_banner = true;
    public bool enable_admob_interstitial = true;
    public bool enable_appodeal_banner = true;
    public bool enable_appodeal_interstitial = true;
    public bool enable_appodeal_video = true;
    [Header("Сцены, где реклама запрещена")]
    [Tooltip("Сцены для которых реклама запрещена (список через зпт). 0 - баннеры, 1 - межстраничка")]
    public string[] disabledScenes = { string.Empty , string.Empty  };
    public bool tagForChildrenUse = false;
    [Header("Runtime флаги (не редактим)")]
    public bool isPaused = false;
    /// <summary>
    /// Both flags are set by ParseAnswer as soon as the config parses, even when that config turns
    /// ads off.
    /// </summary>
    public bool isExtConfigLoaded = false;
    public bool isInitialized = false;

    public delegate void MethodOnInterstitialShow();

    private AdPosition admobBannerPos = AdPosition.Bottom ;
    private int appedealBannerPos = Appodeal.BANNER_BOTTOM ;
    BannerView bannerView;
    InterstitialAd interstitial;
    /// <summary>
    /// adr is the request for interstitials and adrb the one for banners; both come from
    /// createAdRequest.
    /// </summary>
    AdRequest adr;
    AdRequest adrb;
    bool loaded_admob_banner = false;
    bool loaded_admob_interstitial = false;
    bool fail_banner = false;
    bool fail_interstitial = false;
    /// <summary>
    /// fail_video is read by onInterstitialFailedToLoad to decide whether the video fallback is
    /// worth trying.
    /// </summary>
    bool fail_video = false;
    int adCounter = 0;
    /// <summary>
    /// showInterstitial shows ads only when the stored counter is a multiple of this value; the
    /// config's "adCounter" field replaces it, -1 means every call, and 0 would make the modulo
    /// throw DivideByZeroException.
    /// </summary>
    private int adDelitel = 2;
    /// <summary>
    /// One-shot flag shared by the AdMob and Appodeal load handlers; each handler clears it after
    /// acting on it.
    /// </summary>
    bool showAdmobInterstitialOnLoad = false;
    /// <summary>
    /// The enabled_* flags are true only when both the inspector switch and the config allow that
    /// ad type; they start false, so nothing shows before ParseAnswer runs.
    /// </summary>
    bool enabled_admob_banner = false;
    bool enabled_admob_interstitial = false;
    bool enabled_appodeal_banner = false;
    bool enabled_appodeal_interstitial = false;
    bool enabled_appodeal_video = false;
    /// <summary>
    /// When true, each Appodeal full-screen show picks either the interstitial or the video at
    /// random instead of requesting both.
    /// </summary>
    bool mixAppodealFullAds = false;

    /// <summary>
    /// ParseAnswer falls back to this object when it gets no text, which is how Init(JSONObject)
    /// feeds it.
    /// </summary>
    public JSONObject cfg = new JSONObject() ;
    [Header("Auto Init")]
    public bool isAutoInit = true;

    public AdsManager()
    {
        Debug.Log("call AdsManager");
    }

    public event MethodOnInterstitialShow onInterstitialShow;

    void Awake()
    {
        Debug.Log("call AdsManager.Awake");
        #region GDPR

        // Runs before the singleton check, so every copy, including ones about to be destroyed,
        // asks for the permissions.
        Appodeal.requestAndroidMPermissions(this);//нужно для совместимости с Marshmallow в других случаях - не работает
        #endregion
        if (instance == null)
        {
            Debug.Log("AdsManager instance null");
            instance = this;
            // Only the surviving instance is kept alive across scene changes.
            DontDestroyOnLoad(gameObject);
			if (isAutoInit) {
				Init();
			}
        }
        else if (instance != this)
        {
            Debug.Log("AdsManager instance != this");
            Destroy(gameObject);
        }
    }

    public void Init()
    {
        // Uses the inspector URL; the overload with an argument lets callers point at another
        // config.
        Init(cfgUrl);
    }
    public void Init(string url)
    {
        Debug.Log("call Init");
        // The download is asynchronous: until the coroutine finishes and ParseAnswer runs, every
        // enabled_* flag is false and the show methods do nothing.
        StartCoroutine(LoadExtConfig(url));
    }

    public void Init(JSONObject extCfg) {
        cfg = extCfg;
        // Passing null makes ParseAnswer skip parsing and use the cfg just assigned.
        ParseAnswer(null);
    }

    /// <summary>
    /// Example: with disabledScenes[0] = ",menu,game," and sceneName "Menu", the case-insensitive
    /// search for ",Menu," hits index 0, so banners are refused.
    /// </summary>
    public bool checkEnabledAdsForScene(string sceneName, AdsType type)
    {
        Debug.Log("call checkEnabledAdsForScene: "+sceneName);
        Boolean canShown = true;
        if (disabledScenes[(int)type].IndexOf("," + sceneName + ",", StringComparison.CurrentCultureIgnoreCase) >= 0)
        {
            canShown = false;
        }
        return canShown;
    }

    /// <summary>
    /// For AdMob this is where the banner is actually loaded; RequestBanner only builds the view
    /// and the request.
    /// </summary>
    public void showBannerForScene(string sceneName)
  {
    Debug.Log("call showBannerForScene: " + sceneName);
    Debug.Log("enabled_admob_banner: " + enabled_admob_banner + " enabled_appodeal_banner: " + enabled_appodeal_banner);
    if (checkEnabledAdsForScene(sceneName, AdsType.banner))
    {
      if (enabled_admob_banner && bannerView != null)
      {
        bannerView.LoadAd(adrb);
      }
      if (enabled_appodeal_banner)
      {
        Appodeal.show(appedealBannerPos);
      }
    }
  }

  /// <summary>
  /// Only hides or reveals; unlike showBannerForScene it neither loads the AdMob banner nor checks
  /// the scene list.
  /// </summary>
  public void showBanner(bool flag)
  {
    Debug.Log("call showBanner: " + flag);
    if (enabled_admob_banner && bannerView != null)
    {
      if (flag)
      {
        bannerView.Show();
      }
      else
      {
        bannerView.Hide();
      }
    }
    if (enabled_appodeal_banner)
    {
      if (flag)
      {
        Appodeal.show(appedealBannerPos);
      }
      else
      {
        Appodeal.hide(appedealBannerPos);
      }
    }
  }

    public void showInterstitialForScene(string sceneName)
    {
        Debug.Log("call showInterstitialForScene: " + sceneName);
        if (checkEnabledAdsForScene(sceneName, AdsType.interstitial))
        {
            showInterstitial();
        }
    }

    /// <summary>
    /// Example with adDelitel 2 and no stored counter: the first call reads 1, 1 % 2 is 1, nothing
    /// shows and 2 is saved; the next call gets 0 and shows. The counter is saved on every call,
    /// and it carries over to later sessions.
    /// </summary>
    public void showInterstitial()
    {
        Debug.Log("call showInterstitial");
        adCounter = PlayerPrefs.GetInt("adCounter", 1);
        Debug.Log("adCounter: " + adCounter + " adDelitel: " + adDelitel);
        int flag2 = adCounter % adDelitel;
        if (adDelitel == -1) {
            flag2 = 0;
        }
        Debug.Log("flag2: " + flag2);
        // AdMob and Appodeal are not exclusive: if both are enabled, a single call asks both
        // networks to show.
        if (enabled_admob_interstitial && interstitial != null && flag2 == 0)
        {
            //если включена межстраничка у admob и есть место показа
            ShowAdmobInterstitial();
        }
        //если включена межстраничка у appodeal и есть место показа
        if (enabled_appodeal_interstitial && flag2 == 0)
        {
            Debug.Log("show appodeal interstitial");
            // Random.Range with int bounds excludes the upper bound, so flag is 0 or 1.
            int flag = UnityEngine.Random.Range(0, 2);
            Debug.Log("flag: " + flag);
            if (enabled_appodeal_interstitial)
            {
                if (mixAppodealFullAds == false || (mixAppodealFullAds && flag == 0))
                {
                    Debug.Log("show Appodeal.INTERSTITIAL");
                    Appodeal.show(Appodeal.INTERSTITIAL);
                }
            }
            // This video check sits inside the Appodeal interstitial branch, so videos are shown
            // from here only while Appodeal interstitials are enabled.
            if (enabled_appodeal_video)
            {
                if (mixAppodealFullAds == false || (mixAppodealFullAds && flag == 1))
                {
                    Debug.Log("show Appodeal.NON_SKIPPABLE_VIDEO");
                    Appodeal.show(Appodeal.NON_SKIPPABLE_VIDEO);
                }
            }
        }
        PlayerPrefs.SetInt("adCounter", adCounter + 1);
    }

    IEnumerator LoadExtConfig(string url) {
        Debug.Log("call LoadExtConfig "+url);
        UnityWebRequest webRequest = UnityWebRequest.Get(url);
        yield return webRequest.SendWebRequest();
        // Network errors and status codes from 400 up skip parsing. In that case no ads are set
        // up and isInitialized stays false.
        if (webRequest.isNetworkError || webRequest.responseCode >= 400) {
            Debug.Log("Network error: " + webRequest.error);
        }
        else {
            ParseAnswer(webRequest.downloadHandler.text);
        }
        // Dispose runs after either branch, so the request is released whether or not the config
        // loaded.
        webRequest.Dispose();
    }

    /// <summary>
    /// Null or empty text reuses cfg; text that fails to parse is logged and returns early, leaving
    /// isInitialized false.
    /// </summary>
    private void ParseAnswer(string s) {
        Debug.Log("call ParseAnswer: "+s);
        JSONObject j = cfg;
        if (s!=null && s != string.Empty) {
            try {
              j = new JSONObject(s);
            } catch (Exception e) {
                Debug.Log(e.Message);
                return;
            }
        }
        isInitialized = true;
        isExtConfigLoaded = true;
        // A missing "enabled" field counts as enabled; only an explicit false stops setup here.
        if (j == null || (j.GetField("enabled") != null && !j.GetField("enabled").b)) {
            return;
        }
        cfg = j;
        if (j.GetField("testDeviceID") != null) {
            testDeviceID = j.GetField("testDeviceID").str;
        }
        if (j.GetField("adCounter") != null) {
            adDelitel = (int)j.GetField("adCounter").i;
        }
        if (j.GetField("tagForChildrenUse") != null) {
            tagForChildrenUse = j.GetField("tagForChildrenUse").b;
        }
        MobileAds.SetiOSAppPauseOnBackground(true);
        // Only optional fields are null-checked: "admob" and "appodeal", each with an "enabled"
        // field, are expected in every config.
        if (j.GetField("admob").GetField("enabled").b) {
            if (j.GetField("admob").GetField("appId") != null && j.GetField("admob").GetField("appId").str != string.Empty) {
                appId = j.GetField("admob").GetField("appId").str;
                MobileAds.Initialize(appId);
            }
            // The config can only narrow the inspector switch, never turn on a type switched off
            // there.
            if (enable_admob_banner && j.GetField("admob").GetField("banner").GetField("enabled").b) {
                Debug.Log("adMob banner ads enabled!");
                enabled_admob_banner = true;
                adMobID1 = j.GetField("admob").GetField("banner").GetField("adMobId").str;
                JSONObject pos = j.GetField("admob").GetField("banner").GetField("pos");
                if (pos != null)
                {
                    // Any other value leaves the previous position in place.
                    switch (pos.str)
                    {
                        case "top":
                            admobBannerPos = AdPosition.Top;
                            break;
                        case "bottom":
                            admobBannerPos = AdPosition.Bottom;
                            break;
                    }
                }
                RequestBanner();
                if (j.GetField("admob").GetField("banner").GetField("disabled") != null) {
                    // Example: "Menu,Game" becomes ",menu,game," for checkEnabledAdsForScene.
                    // Spaces are kept, so "menu, game" stores ", game," and the scene "game" would
                    // not match.
                    disabledScenes[(int)AdsType.banner] = "," + j.GetField("admob").GetField("banner").GetField("disabled").str.ToLower() + ",";
                }
            }
            // Unlike the banner, the interstitial is loaded right away by RequestInterstitial.
            if (enable_admob_interstitial && j.GetField("admob").GetField("interstitial").GetField("enabled").b) {
                Debug.Log("adMob interstitial ads enabled!");
                enabled_admob_interstitial = true;
                adMobID2 = j.GetField("admob").GetField("interstitial").GetField("adMobId").str;
                if (j.GetField("admob").GetField("interstitial").GetField("showOnLoad") != null) {
                    showAdmobInterstitialOnLoad = j.GetField("admob").GetField("interstitial").GetField("showOnLoad").b;
                }
                RequestInterstitial();
                if (j.GetField("admob").GetField("interstitial").GetField("disabled") != null) {
                    // Scene block lists are read only from the admob section; the appodeal section
                    // sets none.
                    disabledScenes[(int)AdsType.interstitial] = "," + j.GetField("admob").GetField("interstitial").GetField("disabled").str.ToLower() + ",";
                }
            }
        }
        if (j.GetField("appodeal").GetField("enabled").b) {
            Debug.Log("Appodeal ads enabled!");
            appKey = j.GetField("appodeal").GetField("appKey").str;
            Appodeal.setLogLevel(Appodeal.LogLevel.Debug);
            if (j.GetField("appodeal").GetField("mixFullAds") != null) {
                mixAppodealFullAds = j.GetField("appodeal").GetField("mixFullAds").b;
            }
            // In the appodeal section, "banner", "interstitial" and "video" are plain booleans,
            // not objects with an "enabled" field as under admob.
            if (enable_appodeal_banner && j.GetField("appodeal").GetField("banner").b) {
                Debug.Log("Show appodeal banner");
                enabled_appodeal_banner = true;
                Appodeal.setSmartBanners(true);
                Appodeal.setBannerAnimation(true);
                Appodeal.setBannerBackground(false);
                Appodeal.muteVideosIfCallsMuted(true);
                // Position comes from the appodeal root, not from a banner object.
                JSONObject pos = j.GetField("appodeal").GetField("pos");
                if (pos != null)
                {
                    switch (pos.str)
                    {
                        case "top":
                            appedealBannerPos = Appodeal.BANNER_TOP;
                            break;
                        case "bottom":
                            appedealBannerPos = Appodeal.BANNER_BOTTOM;
                            break;
                    }
                }
                if (useGDPR) {
                    // BANNER_TOP is passed here whatever "pos" says; the chosen position is
                    // applied when showing, through appedealBannerPos.
                    Appodeal.initialize(appKey, Appodeal.BANNER_TOP, consentValue);
                } else {
                    Appodeal.initialize(appKey, Appodeal.BANNER_TOP);
                }
                Appodeal.setBannerCallbacks(this);
            }
            if (enable_appodeal_interstitial && j.GetField("appodeal").GetField("interstitial").b) {
                Debug.Log("Show appodeal interstitial");
                enabled_appodeal_interstitial = true;
                if (j.GetField("appodeal").GetField("showOnLoad") != null) {
                    // Writes the same flag as the AdMob "showOnLoad", and this section runs later,
                    // so its value wins when both are present.
                    showAdmobInterstitialOnLoad = j.GetField("appodeal").GetField("showOnLoad").b;
                }
                // Each Appodeal ad type gets its own initialize call, with the consent value only
                // when useGDPR is on.
                if (useGDPR) {
                    Appodeal.initialize(appKey, Appodeal.INTERSTITIAL, consentValue);
                } else {
                    Appodeal.initialize(appKey, Appodeal.INTERSTITIAL);
                }
                Appodeal.setInterstitialCallbacks(this);
            }
            if (enable_appodeal_video && j.GetField("appodeal").GetField("video").b) {
                Debug.Log("Show appodeal video");
                enabled_appodeal_video = true;
                if (useGDPR) {
                    Appodeal.initialize(appKey, Appodeal.NON_SKIPPABLE_VIDEO, consentValue);
                } else {
                    Appodeal.initialize(appKey, Appodeal.NON_SKIPPABLE_VIDEO);
                }
                Appodeal.setNonSkippableVideoCallbacks(this);
            }
        }
    }

    /// <summary>
    /// Builds the view and request but does not load; showBannerForScene calls LoadAd with adrb.
    /// </summary>
    void RequestBanner()
    {
        Debug.Log("call RequestBanner");
        string adUnitId = adMobID1;
        Debug.Log("adUnitId: "+ adUnitId);
        bannerView = new BannerView(adUnitId, AdSize.SmartBanner, admobBannerPos);
        bannerView.OnAdLoaded += HandleAdLoaded;
        bannerView.OnAdFailedToLoad += HandleAdFailedToLoad;
        bannerView.OnAdOpening += HandleAdOpened;
        bannerView.OnAdClosed += HandleAdClosed;
        bannerView.OnAdLeavingApplication += HandleAdLeftApplication;
        adrb = createAdRequest("banner");
    }

    /// <summary>
    /// Creates a fresh InterstitialAd each time and starts loading at once;
    /// HandleInterstitialClosed calls it again so a new ad is ready for the next show.
    /// </summary>
    void RequestInterstitial()
    {
        Debug.Log("call RequestInterstitial");
        string adUnitId = adMobID2;
        Debug.Log("adUnitId:"+ adUnitId);
        interstitial = new InterstitialAd(adUnitId);
        interstitial.OnAdLoaded += HandleInterstitialLoaded;
        interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
        interstitial.OnAdOpening += HandleInterstitialOpened;
        interstitial.OnAdClosed += HandleInterstitialClosed;
        adr = createAdRequest("interstitial");
        interstitial.LoadAd(adr);
    }

    /// <summary>
    /// The type argument is only logged; banner and interstitial requests are built the same way.
    /// </summary>
    AdRequest createAdRequest(string type) {
        Debug.Log("call createAdRequest: "+type);
        // "SIMULATOR" is always registered as a test device; testDeviceID is added as well when it
        // is set.
        AdRequest.Builder adBuilder = new AdRequest.Builder().AddTestDevice("SIMULATOR");
        if (testDeviceID != string.Empty) {
            adBuilder.AddTestDevice(testDeviceID);
        }
        adBuilder.TagForChildDirectedTreatment(tagForChildrenUse);
        if (useGDPR && !consentValue) {
            // "npa" = "1" is the AdMob extra for non-personalized ads, sent only when GDPR
            // handling is on and consent was refused.
            adBuilder.AddExtra("npa", "1"); 
        }
        return adBuilder.Build();
    }

    void ShowAdmobInterstitial()
    {
        Debug.Log("call admob ShowAdmobInterstitial");
        Debug.Log("interstitial: "+ interstitial + " isPaused: "+ isPaused);
        // If the ad has not loaded yet, this only logs; there is no retry.
        if (interstitial.IsLoaded() && isPaused==false) {
            print("Show Interstitial");
            interstitial.Show();
        } else {
            print("Interstitial is not ready yet.");
        }
    }

    void ShowInterstitial() {
        Debug.Log("call ShowInterstitial");
        StartCoroutine(GoogleShowAdWhenReady());
    }

    /// <summary>
    /// Checks IsLoaded once per frame with no time limit, then shows only if not paused.
    /// </summary>
    IEnumerator GoogleShowAdWhenReady()
    {
        Debug.Log("call GoogleShowAdWhenReady");
        while (!interstitial.IsLoaded())
        {
            Debug.Log("wait admon interstitial load");
            yield return null;
        }
        if (isPaused == false) {
            Debug.Log("Show admob interstitial");
            interstitial.Show();
        }
    }

    /// <summary>
    /// Returns "cdn" for mobile data, "wifi" for a local network, and an empty string when there is
    /// no connection.
    /// </summary>
    public string getConnectionType() {
        string s = string.Empty;
        if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
            s = "cdn";
        }
        if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
            s = "wifi";
        }
        return s;
    }

    //appedeal 
    public void onBannerLoaded(bool isPrecache)
    {
        Debug.Log("Appodeal.onBannerLoaded isPrecache:" + isPrecache);
    }

    public void onBannerFailedToLoad()
    {
        Debug.Log("Appodeal Banner failed");
        fail_banner = true;
    }

    public void onBannerShown()
    {
        Debug.Log("Appodeal.onBannerShown");
    }

    public void onBannerClicked()
    {
        Debug.Log("Appodeal.onBannerClicked");
    }

    public void onInterstitialLoaded(bool isPrecach)
    {
        Debug.Log("Appodeal.onInterstitialLoaded isPrecach:" + isPrecach);
        // Shows the first loaded Appodeal interstitial once, when showOnLoad was set in the
        // config.
        if (showAdmobInterstitialOnLoad)
        {
            Appodeal.show(Appodeal.INTERSTITIAL);
            showAdmobInterstitialOnLoad = false;
        }
    }

    public void onInterstitialFailedToLoad()
    {
        Debug.Log("Appodeal.onInterstitialFailedToLoad");
        fail_interstitial = true;
        // If no video has failed yet, a failed interstitial falls back to a non-skippable video.
        if (fail_video==false) {
            Appodeal.show(Appodeal.NON_SKIPPABLE_VIDEO);
        }
    }

    public void onInterstitialShown()
    {
        Debug.Log("Appodeal.onInterstitialShown");
    }

    public void onInterstitialClosed()
    {
        Debug.Log("Appodeal.onInterstitialClosed");
        // Subscribers hear about every full-screen close: Appodeal interstitial, Appodeal video
        // and AdMob interstitial.
        if (onInterstitialShow != null) {
            onInterstitialShow();
        }
    }

    public void onInterstitialClicked()
    {
        Debug.Log("Appodeal.onInterstitialClicked");
    }

    public void onNonSkippableVideoLoaded()
    {
        Debug.Log("Appodeal NonSkippable Video loaded");
    }

    public void onNonSkippableVideoFailedToLoad()
    {
        Debug.Log("Appodeal NonSkippable Video failed");
        fail_video = true;
    }

    public void onNonSkippableVideoShown()
    {
        Debug.Log("Appodeal.onNonSkippableVideoShown");
    }

    public void onNonSkippableVideoClosed(bool isFinished)
    {
        Debug.Log("Appodeal.onNonSkippableVideoClosed isFinished:" + isFinished);
        if (onInterstitialShow != null) {
            onInterstitialShow();
        }
    }

    public void onNonSkippableVideoFinished()
    {
        Debug.Log("Appodeal.onNonSkippableVideoFinished");
    }

    //~ декоратор для IRewardedVideoAdListener
    public void onRewardedVideoLoaded()
    {
        Debug.Log("Appodeal.onRewardedVideoLoaded");
    }

    //~ декоратор для IRewardedVideoAdListener
    public void onRewardedVideoFailedToLoad()
    {
        Debug.Log("Appodeal.onRewardedVideoFailedToLoad");
    }

    //~ декоратор для IRewardedVideoAdListener
    public void onRewardedVideoShown()
    {
        Debug.Log("Appodeal.onRewardedVideoShown");
    }

    //~ декоратор для IRewardedVideoAdListener
    public void onRewardedVideoClosed(bool isFinished)
    {
        Debug.Log("Appodeal.onRewardedVideoClosed finished:" + isFinished);
    }

    //~ декоратор для IRewardedVideoAdListener
    public void onRewardedVideoFinished(int amount, string name)
    {
        Debug.Log("Appodeal.onRewardedVideoFinished: " + amount + " " + name);
    }

    //google admob event handle
    public void HandleAdLoaded(object sender, EventArgs args)
    {
        Debug.Log("admob.HandleAdLoaded args:" + args);
        loaded_admob_banner = true;
    }

    public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        Debug.Log("admob.HandleAdFailedToLoad msg: " + args.Message);
        loaded_admob_banner = false;
        fail_banner = true;
    }

    public void HandleAdOpened(object sender, EventArgs args)
    {
        Debug.Log("admob.HandleAdOpened");
    }

    public void HandleAdClosed(object sender, EventArgs args)
    {
        Debug.Log("admob.HandleAdClosed");
    }

    public void HandleAdLeftApplication(object sender, EventArgs args)
    {
        Debug.Log("admob.HandleAdLeftApplication");
    }

    public void HandleInterstitialLoaded(object sender, EventArgs args)
    {
        Debug.Log("admob HandleInterstitialLoaded showAdmobInterstitialOnLoad:" + showAdmobInterstitialOnLoad);
        loaded_admob_interstitial = true;
        // One-shot, like the Appodeal handler. ShowAdmobInterstitial still skips the ad while
        // paused, and the flag is cleared anyway.
        if (showAdmobInterstitialOnLoad)
        {
            ShowAdmobInterstitial();
            showAdmobInterstitialOnLoad = false;
        }
    }

    public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        Debug.Log("admob HandleInterstitialFailedToLoad msg:" + args.Message);
        loaded_admob_interstitial = false;
        fail_interstitial = true;
        // Falls back to Appodeal with the current appKey even if the config's appodeal section is
        // off, and shows the ad at once, whether or not a show was asked for.
        Appodeal.initialize(appKey, Appodeal.INTERSTITIAL | Appodeal.NON_SKIPPABLE_VIDEO);
        Appodeal.setInterstitialCallbacks(this);
        Appodeal.show(Appodeal.INTERSTITIAL | Appodeal.NON_SKIPPABLE_VIDEO);
    }

    public void HandleInterstitialOpened(object sender, EventArgs args)
    {
        Debug.Log("admob HandleInterstitialOpened");
    }

    public void HandleInterstitialClosed(object sender, EventArgs args)
    {
        Debug.Log("admob HandleInterstitialClosed");
        // Reloads before notifying, so the next showInterstitial can find a ready ad.
        RequestInterstitial();
        if (onInterstitialShow != null)
        {
            onInterstitialShow();
        }
    }

    public void writeExternalStorageResponse(int result)
    {
        // API 23 and higher only
        if (result == 0)
        {
            Debug.Log("WRITE_EXTERNAL_STORAGE permission granted");
        }
        else
        {
            Debug.Log("WRITE_EXTERNAL_STORAGE permission grant refused");
        }
    }

    public void accessCoarseLocationResponse(int result)
    {
        // API 23 and higher only
        if (result == 0)
        {
            Debug.Log("ACCESS_COARSE_LOCATION permission granted");
        }
        else
        {
            Debug.Log("ACCESS_COARSE_LOCATION permission grant refused");
        }
    }
  /// <summary>
  /// These callbacks have empty bodies and do nothing here; the logging versions of the load
  /// handlers are the parameterless ones above.
  /// </summary>
  public void onInterstitialExpired()
  {
  }

  public void onBannerExpired()
  {
  }

  public void onNonSkippableVideoLoaded(bool isPrecache)
  {
  }

  public void onNonSkippableVideoExpired()
  {
  }

  public void onRewardedVideoLoaded(bool precache)
  {
  }

  public void onRewardedVideoFinished(double amount, string name)
  {
  }

  public void onRewardedVideoExpired()
  {
  }
}

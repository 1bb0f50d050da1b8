/*
 * Runs the game's banner, interstitial and rewarded video ads through the mediation SDK from one
 * scene object that other scripts reach through the static instance. Start calls Setup, which
 * outside the editor picks debug or release placement ids, builds the banner unless
 * GameManager.instance.noAds is set, wires the rewarded video events and starts the first loads.
 * Interstitials share one cooldown, nextAdTime, which setup, each shown interstitial and each
 * rewarded video push forward. A rewarded video reports its result to the caller through
 * rewardedVideoCompleted, and rvFinished keeps the closed event from reporting a failure after a
 * reward was already reported.
 */
using UnityEngine;
using System;
using YumiMediationSDK.Api;

public class AdsManager : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake, so the most recently awakened AdsManager is the one other scripts reach.
    /// </summary>
    public static AdsManager instance;

    private YumiBannerView bannerView;
    private YumiInterstitialAd interstitialAd;
    private YumiRewardVideoAd rewardVideoAd;

    private string bannerPlacementId;
    private string rvPlacementId;
    private string interstitialPlacementId;
    private const string gameVersionId = "YOUR_GAME_VERSION_ID";
    private const string channelId = "zw001";

    /// <summary>
    /// Set to true only by HandleAdLoaded and never cleared, so ShowBanner and HideBanner act only
    /// after the first successful banner load.
    /// </summary>
    bool bannerLoaded = false;
    /// <summary>
    /// Measured on the Time.time clock in seconds; ShowInterstitialIfReady refuses to show anything
    /// before this moment.
    /// </summary>
    float nextAdTime;
    const float time_between_ads = 30f;
    const float time_to_first_ad = 30f;


    [HideInInspector]
    public System.Action<bool> rewardedVideoCompleted; // true means success, false means aborted.

    void Awake() {
        instance = this;
    }


    void Start() {
        Setup();
    }

    /// <summary>
    /// Stored in PlayerPrefs as 1 or 0 and read back as false when the key has never been written.
    /// </summary>
    public bool GDPR_NonPersonalAds {
        set {
            PlayerPrefs.SetInt("GDPR_NonPersonalAds", value ? 1 : 0 );
        }
        get {
            return PlayerPrefs.GetInt("GDPR_NonPersonalAds", 0) == 1;
        }
    }

    void Setup()
    {
        // In the editor nothing is created, so the banner, interstitial and rewarded video fields
        // all stay null.
        if (Application.isEditor)
        {
            return;
        }
        Logger.SetDebug(true);
        if (Debug.isDebugBuild)
        {
            rvPlacementId = "YOUR_DEBUG_RV_PLACEMENT_ID";
            interstitialPlacementId = "YOUR_DEBUG_INTERSTITIAL_PLACEMENT_ID";
            bannerPlacementId = "YOUR_DEBUG_BANNER_PLACEMENT_ID";
        } else {
            rvPlacementId = "YOUR_RELEASE_RV_PLACEMENT_ID";
            interstitialPlacementId = "YOUR_RELEASE_INTERSTITIAL_PLACEMENT_ID";
            bannerPlacementId = "YOUR_RELEASE_BANNER_PLACEMENT_ID";
        }

        // With noAds set, bannerView stays null and RequestBanner, ShowBanner and HideBanner all
        // return without doing anything; the rewarded video below is set up either way.
        if (!GameManager.instance.noAds)
        {
            YumiBannerViewOptions options = new YumiBannerViewOptionsBuilder().Build();
            bannerView = new YumiBannerView(bannerPlacementId, channelId, gameVersionId, options);
            bannerView.OnAdLoaded += this.HandleAdLoaded;
            bannerView.OnAdFailedToLoad += this.HandleAdFailedToLoad;
            bannerView.OnAdClick += this.HandleAdClicked;
        }

        rewardVideoAd = YumiRewardVideoAd.Instance;
        rewardVideoAd.OnAdOpening += this.HandleRewardVideoAdOpened;
        rewardVideoAd.OnAdStartPlaying += HandleRewardVideoAdStartPlaying;
        rewardVideoAd.OnAdRewarded += HandleRewardVideoAdReward;
        rewardVideoAd.OnAdClosed += HandleRewardVideoAdClosed;
        rewardVideoAd.LoadAd(rvPlacementId, channelId, gameVersionId);

        // Called after the handlers are attached, so a banner load is caught by HandleAdLoaded and
        // shown automatically.
        RequestBanner();
        RequestInterstitial();

        // Example: if Setup runs at Time.time 5, no interstitial can be shown before Time.time 35.
        nextAdTime = Time.time + time_to_first_ad;
    }

    public void RequestBanner()
    {
        if (bannerView == null)
            return;
        bannerView.LoadAd();
    }

    public void ShowBanner()
    {
        if (Application.isEditor)
            return;
        
        if (bannerView == null)
            return;
        if (bannerLoaded)
        {
            Logger.Log("AdsManager.ShowBanner()");
            bannerView.Show();
        } else {
            Logger.Log("AdsManager.ShowBanner() - not loaded");
        }
    }

    public void HideBanner()
    {
        if (Application.isEditor)
            return;
        
        if (bannerView == null)
            return;
        Logger.Log("AdsManager.HideBanner()");
        if (bannerLoaded)
            bannerView.Hide();
    }

    /// <summary>
    /// Marks the banner as loaded and displays it, unless noAds has been switched on since setup.
    /// </summary>
    public void HandleAdLoaded (object sender, EventArgs args) {
        Logger.Log("AdsManager.HandleAdLoaded() banner avent received");
        bannerLoaded = true;
        if (!GameManager.instance.noAds)
            ShowBanner();
    }
    
    public void HandleAdFailedToLoad (object sender, YumiAdFailedToLoadEventArgs args) {
        Logger.Log("AdsManager.HandleFailedToReceiveAd banner event received with message: " + args.Message);
    }
    
    public void HandleAdClicked (object sender, EventArgs args) {
        Logger.Log("AdsManager.Handle banner Ad Clicked");
    }
  
    public void RequestInterstitial()
    {
        if (Application.isEditor)
            return;
        if (GameManager.instance.noAds)
            return;
        
        // The old ad's handlers are detached and the ad destroyed before a new one replaces it, so
        // events from the previous instance no longer reach this manager.
        if (interstitialAd != null)
        {
            interstitialAd.OnAdLoaded -= HandleInterstitialAdLoaded;
            interstitialAd.OnAdFailedToLoad -= HandleInterstitialAdFailedToLoad;
            interstitialAd.OnAdClicked -= HandleInterstitialAdClicked;
            interstitialAd.OnAdClosed -= HandleInterstitialAdClosed;
            interstitialAd.Destroy();
        }
        Logger.Log("AdsManager.RequestInterstitial( " + interstitialPlacementId + "," + channelId + ", " + gameVersionId + ")" );
        interstitialAd = new YumiInterstitialAd(interstitialPlacementId, channelId, gameVersionId);
        interstitialAd.OnAdLoaded += HandleInterstitialAdLoaded;
        interstitialAd.OnAdFailedToLoad += HandleInterstitialAdFailedToLoad;
        interstitialAd.OnAdClicked += HandleInterstitialAdClicked;
        interstitialAd.OnAdClosed += HandleInterstitialAdClosed;

    }

    //Called when an ad request has successfully loaded.
    public void HandleInterstitialAdLoaded (object sender, EventArgs args)
    {
        Logger.Log("AdsManager.HandleInterstitialAdLoaded event received");
    }
    //Called when an ad request failed to load.
    public void HandleInterstitialAdFailedToLoad (object sender, YumiAdFailedToLoadEventArgs args)
    {
        Logger.Log("AdsManager.HandleInterstitialAdFailedToLoad event received with message: " + args.Message);
    }

    //Called when the ad is clicked.
    public void HandleInterstitialAdClicked (object sender, EventArgs args)
    {
        Logger.Log("AdsManager.HandleInterstitialAdClicked Clicked");
    }

    //Called when the interstitial ad is closed.
    public void HandleInterstitialAdClosed (object sender, EventArgs args)
    {
        Logger.Log("AdsManager.HandleInterstitialAdClosed Ad closed");
        // A closed interstitial is replaced immediately, so a fresh instance is already in place
        // for the next ShowInterstitialIfReady call.
        RequestInterstitial();
    }

    /// <summary>
    /// Returns true only when an ad was actually shown; the editor, a missing ad, an unfinished
    /// cooldown or an ad that is not ready each return false. Example: an ad shown at Time.time 100
    /// blocks the next one until 130.
    /// </summary>
    public bool ShowInterstitialIfReady()
    {
        if (Application.isEditor)
            return false;
        if (interstitialAd == null)
            return false;
        if (Time.time < nextAdTime)
        {
            Logger.Log("AdsManager - time to next ad:" + (nextAdTime - Time.time));
            return false;
        }
        if (interstitialAd.IsReady())
        {
            Logger.Log("AdsManager.ShowInterstitialIfReady()");
            interstitialAd.Show();
            AnalyticsManager.instance.ShowInterstitial();
            nextAdTime = Time.time + time_between_ads;
            return true;
        } else {
            Logger.Log("AdsManager.ShowInterstitialIfReady() - not ready");
            return false;
        }
    }

    //Called when the ad is opened.
    public void HandleRewardVideoAdOpened (object sender, EventArgs args)
    {
        Logger.Log("AdsManager.HandleRewardVideoAdOpened event opened");
    }
    //Called when the ad starts playing.
    public void HandleRewardVideoAdStartPlaying (object sender, EventArgs args)
    {
        Logger.Log("AdsManager.HandleRewardVideoAdStartPlaying event start playing ");
        // Marks the current video as unresolved, so closing it without a reward reports false.
        rvFinished = false;
    }

    //Called when the user has completed this rewarded ad.
    public void HandleRewardVideoAdReward (object sender, EventArgs args)
    {
        Logger.Log("AdsManager.HandleRewardVideoAdReward reward");
        // Reports success and sets rvFinished, which stops HandleRewardVideoAdClosed from also
        // reporting a failure for the same video.
        if (rewardedVideoCompleted != null)
        {
            rewardedVideoCompleted(true);
            rvFinished = true;
        }
    }

    //Called when the ad is closed.
    public void HandleRewardVideoAdClosed (object sender, EventArgs args)
    {
        Logger.Log("AdsManager.HandleRewardVideoAdClosed Ad closed");
        // Reached when the video closes before any reward was reported, so the caller is told the
        // video was aborted.
        if (!rvFinished)
        {
            rewardedVideoCompleted(false);
            rvFinished = true;
        }
    }

    /// <summary>
    /// Starts true, so a closed event with no playing video before it reports nothing.
    /// </summary>
    bool rvFinished = true;
    public bool IsRewardedVideoReady()
    {
        return rewardVideoAd.IsReady();
    }

    /// <summary>
    /// Replaces any earlier callback, so only the most recent caller hears the result.
    /// </summary>
    public void ShowRewardedVideo(System.Action<bool> callback)
    {
        Logger.Log("AdsManager.ShowRewardedVideo()");
        rewardedVideoCompleted = callback;
        rewardVideoAd.Play();
        // Holds interstitials back for 60 seconds after a rewarded video; one started at Time.time
        // 100 blocks them until 160.
        nextAdTime = Time.time + time_to_first_ad + time_between_ads;
    }
}

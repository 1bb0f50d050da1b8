// Stand-in of the ad mediation SDK: ads fill at once, nothing is shown. The banner loads and
// records Show/Hide; an interstitial is ready once made and is watched and closed when shown; the
// rewarded video is ready after LoadAd and plays to its reward.
using System;

namespace YumiMediationSDK.Api
{
    public class YumiAdFailedToLoadEventArgs : EventArgs
    {
        public string Message;
    }

    public class YumiBannerViewOptions { }

    public class YumiBannerViewOptionsBuilder
    {
        public YumiBannerViewOptions Build() { return new YumiBannerViewOptions(); }
    }

    public class YumiBannerView
    {
        /// <summary>The banner made last, and whether it is on screen.</summary>
        public static YumiBannerView last;
        public bool visible;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<YumiAdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClick;

        public YumiBannerView(string placementId, string channelId, string versionId, YumiBannerViewOptions options)
        {
            last = this;
        }

        public void LoadAd()
        {
            if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
        }

        public void Show() { visible = true; }

        public void Hide() { visible = false; }
    }

    public class YumiInterstitialAd
    {
        /// <summary>How many interstitials were shown since the app started.</summary>
        public static int shown;
        bool ready = true;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<YumiAdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClicked;
        public event EventHandler<EventArgs> OnAdClosed;

        public YumiInterstitialAd(string placementId, string channelId, string versionId) { }

        public bool IsReady() { return ready; }

        public void Show()
        {
            ready = false;
            shown++;
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }

        public void Destroy() { ready = false; }
    }

    public class YumiRewardVideoAd
    {
        public static YumiRewardVideoAd Instance = new YumiRewardVideoAd();
        /// <summary>How many videos were played.</summary>
        public int plays;
        bool loaded;

        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStartPlaying;
        public event EventHandler<EventArgs> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(string placementId, string channelId, string versionId) { loaded = true; }

        public bool IsReady() { return loaded; }

        /// <summary>The video is watched to its end.</summary>
        public void Play()
        {
            plays++;
            if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
            if (OnAdStartPlaying != null) OnAdStartPlaying(this, EventArgs.Empty);
            if (OnAdRewarded != null) OnAdRewarded(this, EventArgs.Empty);
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }
    }
}

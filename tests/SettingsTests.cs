/*
 * Checks the settings fan, the sound and vibration cycles, haptics in a race, the no-ads purchase,
 * interstitial timing and the banner. The platform stubs record what the game asked for, and the
 * tests read those records: impacts in TapticManager.impacts, interstitials in
 * YumiInterstitialAd.shown, banner visibility on YumiBannerView.last, and the mixer's current
 * snapshot.
 */
using System.Collections.Generic;
using TapticPlugin;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Purchasing;
using Xunit;
using YumiMediationSDK.Api;

public class SettingsTests : GameTest
{
    static SettingsButton settings { get { return SettingsButton.instance; } }

    [Fact]
    public void FanOpensAndSoundAndVibrationCycleAndAreSaved()
    {
        StartGame();
        // The fan opens over time; after a second the sound button is shown and the vibrate button
        // is at full scale.
        settings.settingsButton.onClick.Invoke();
        Engine.RunSeconds(1);
        Assert.True(settings.soundButton.gameObject.activeSelf);
        Assert.Equal(Vector3.one, settings.vibratebutton.transform.localScale);

        // Sound cycles through three states: music off with SoundOn 1, then all off with the Off
        // snapshot and sprite 2, then on again with SoundOn 0.
        settings.soundButton.onClick.Invoke();
        Assert.Equal("MusicOff", AudioMixerSnapshot.current.name);
        Assert.Equal(1, PlayerPrefs.GetInt("SoundOn"));
        settings.soundButton.onClick.Invoke();
        Assert.Equal("Off", AudioMixerSnapshot.current.name);
        Assert.Equal(settings.soundSprites[2], settings.soundIcon.sprite);
        settings.soundButton.onClick.Invoke();
        Assert.Equal(0, PlayerPrefs.GetInt("SoundOn"));

        // The first tap turns vibration off and stores VibrateOn 1 with no impact; the second
        // turns it back on and plays a medium impact as feedback.
        settings.vibratebutton.onClick.Invoke();
        Assert.Equal(1, PlayerPrefs.GetInt("VibrateOn"));
        Assert.Empty(TapticManager.impacts);
        settings.vibratebutton.onClick.Invoke();
        Assert.Equal(new[] { ImpactFeedback.Medium }, TapticManager.impacts);

        // Closing and reopening within 0.2 seconds leaves the fan open; only a tap followed by a
        // full second leaves it closed.
        settings.settingsButton.onClick.Invoke();
        Engine.RunSeconds(0.2f);
        settings.settingsButton.onClick.Invoke();
        Engine.RunSeconds(1);
        Assert.True(settings.soundButton.gameObject.activeSelf);

        settings.settingsButton.onClick.Invoke();
        Engine.RunSeconds(1);
        Assert.False(settings.soundButton.gameObject.activeSelf);
    }

    [Fact]
    public void RaceHapticsOnlyWhenVibrationIsOn()
    {
        // VibrateOn 1 means vibration is off, so fever gives no impact until ToggleVibrate turns
        // vibration on; after that, fever plays a heavy impact.
        PlayerPrefs.SetInt("VibrateOn", 1);
        StartGame();
        Press();
        game.playerCar.StartFever();
        Assert.Empty(TapticManager.impacts);
        settings.ToggleVibrate();
        game.playerCar.StartFever();
        Assert.Contains(ImpactFeedback.Heavy, TapticManager.impacts);
    }

    [Fact]
    public void NoAdsPurchaseAnswersUnpaidUntilPaidAndRestoreIsRefused()
    {
        StartGame();
        Engine.RunSeconds(0.2f);
        Assert.True(settings.noAdsButton.interactable);
        string restoreFailure = null;
        // The handler is static, so it is cleared right after the call; the refusal names the
        // platform.
        IAPManager.OnRestoreIAPFailed = error => restoreFailure = error;
        settings.restoreButton.onClick.Invoke();
        IAPManager.OnRestoreIAPFailed = null;
        Assert.Equal("Not supported on LinuxPlayer", restoreFailure);

        // Without PayNextPurchase the purchase is not paid: noAds stays off and the banner stays
        // visible.
        settings.noAdsButton.onClick.Invoke();
        Assert.False(game.noAds);
        Assert.True(YumiBannerView.last.visible);

        // PayNextPurchase makes the next purchase succeed, which stores noAds and hides both the
        // banner and the button.
        UnityPurchasing.PayNextPurchase();
        settings.noAdsButton.onClick.Invoke();
        Assert.True(game.noAds);
        Assert.Equal(1, PlayerPrefs.GetInt("noAds"));
        Assert.False(YumiBannerView.last.visible);
        Assert.False(settings.noAdsButton.gameObject.activeSelf);
        // 31 seconds pass the 30-second wait, yet a loss and a tap show no interstitial, because
        // ads are off.
        Engine.RunSeconds(31);
        LoseTheRace();
        Press();
        Assert.Equal(0, YumiInterstitialAd.shown);
    }

    [Fact]
    public void InterstitialsWaitThirtySecondsAfterStartAndEachOtherAndSixtyAfterAVideo()
    {
        StartGame();
        AdsManager ads = AdsManager.instance;
        // None is shown at 0 s and one at 30 s, then none 29 s later. At 30.1 s after the first, a
        // rewarded video plays instead and the next wait becomes 60 s: 59 s gives none and 60.1 s
        // gives the second.
        Assert.False(ads.ShowInterstitialIfReady());
        Engine.RunSeconds(30);
        Assert.True(ads.ShowInterstitialIfReady());
        Assert.Contains(Facebook.Unity.FB.events, e => e.name == "show_interstitial");
        Engine.RunSeconds(29);
        Assert.False(ads.ShowInterstitialIfReady());
        Engine.RunSeconds(1.1f);
        ads.ShowRewardedVideo(completed => { });
        Engine.RunSeconds(59);
        Assert.False(ads.ShowInterstitialIfReady());
        Engine.RunSeconds(1.1f);
        Assert.True(ads.ShowInterstitialIfReady());
        Assert.Equal(2, YumiInterstitialAd.shown);
    }

    [Fact]
    public void BannerHidesWithTheSkinsGridAndShowsAgain()
    {
        StartGame();
        // Opening the skins grid hides the banner, and closing it shows the banner again.
        AvatarManager.instance.ShowGrid();
        Assert.False(YumiBannerView.last.visible);
        AvatarManager.instance.HideGrid();
        Assert.True(YumiBannerView.last.visible);
    }
}

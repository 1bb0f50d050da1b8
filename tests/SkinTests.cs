/*
 * Drives the skin screen through the AvatarManager singleton after StartGame. The tests check the
 * grid, the progress shown on locked cells, the unlock popups and the unread queue, timed skins
 * with their notification, start order, and the fallback for an unknown saved skin. Each test sets
 * up or verifies its state through the PlayerPrefs keys selectedSkin and unlocked, and calls
 * HidePopup before the next step so that only one popup is open at a time.
 */
using System;
using System.Globalization;
using System.Linq;
using Device;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SkinTests : GameTest
{
    /// <summary>
    /// Reads AvatarManager.instance on every use instead of caching it, so each test sees the
    /// instance that belongs to the scene StartGame just built.
    /// </summary>
    static AvatarManager avatars { get { return AvatarManager.instance; } }

    [Fact]
    public void GridShowsLockedProgressAndChoosingAnUnlockedSkinSwapsTheDuck()
    {
        StartGame();
        SettingsButton.instance.avatarButton.onClick.Invoke();
        Assert.True(avatars.avatarBG.activeSelf);
        Assert.Equal(24, avatars.grid.childCount);
        Assert.Equal("duck_outline", avatars.GetAvatardata("normal").cell.avatarImage.sprite.name);
        AvatarCell rank2 = avatars.GetAvatardata("rank2").cell;
        Assert.Equal(0.5f, rank2.avatarImage.fillAmount);
        Assert.Equal(0.4f, rank2.avatarImage.color.a);
        // Opening the grid is expected to hide the banner view.
        Assert.False(YumiMediationSDK.Api.YumiBannerView.last.visible);

        // Clicking a locked cell opens a popup with the requirement and the current progress
        // instead of selecting the skin.
        avatars.GetAvatardata("rank5").cell.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Reach Ranking Level 5 (1/5)", AvatarPopup.instance.description.text);
        avatars.HidePopup();

        // An unlock opens a popup at once, with the skin's display name under the UNLOCKED line.
        avatars.UnLockAvatar("boss9");
        Assert.Equal("UNLOCKED\nKing", AvatarPopup.instance.title.text);
        avatars.HidePopup();
        Engine.RunFrames(1);
        // Choosing an unlocked cell saves the key, closes the grid, spawns the skin's model in
        // place of the duck and updates the skins button icon.
        avatars.GetAvatardata("boss9").cell.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("boss9", PlayerPrefs.GetString("selectedSkin"));
        Assert.False(avatars.avatarBG.activeSelf);
        Assert.Equal("king(Clone)", game.playerCar.model.name);
        Assert.Equal("king", SkinsButton.instance.icon.sprite.name);
    }

    [Fact]
    public void TimedSkinCountsDownAndSchedulesItsNotification()
    {
        // Sets the start date 13 hours in the past, in the fixed yyyyMMddHHmmss layout.
        DateTime start = DateTime.Now.AddHours(-13);
        PlayerPrefs.SetString("startDate", start.ToString("yyyyMMddHHmmss"));
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The th-TH culture uses the Thai Buddhist calendar by default, so culture-dependent date
        // formatting or parsing would shift the year. The test expects the same countdown and
        // notification under it.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        try
        {
            StartGame();
            Engine.RunSeconds(1.5f);
            Assert.Contains("12h", avatars.unreadSkins);
            Assert.Equal("The Pirate Duck is now available.", NotificationCenter.scheduled.Single().message);
            avatars.ShowGrid();
            avatars.HidePopup();
        }
        finally
        {
            // Puts the culture back even when an assertion fails, so later tests are not affected.
            CultureInfo.CurrentCulture = culture;
        }

        // Opening and closing the grid must leave exactly one notification scheduled, set to fire
        // about 24 hours from now.
        Assert.Equal("The Pirate Duck is now available.", NotificationCenter.scheduled.Single().message);
        Assert.InRange((NotificationCenter.scheduled.Single().fireTime - DateTime.Now).TotalHours, 23.9, 24);
    }

    [Fact]
    public void UnlocksWaitAsUnreadAndShowOnePopupAtATime()
    {
        StartGame();
        Engine.RunSeconds(2.5f);
        // Two unlocks with no popup shown yet both wait as unread, so the badge shows 2.
        avatars.UnLockAvatar("jump10");
        avatars.UnLockAvatar("video5");
        Assert.Equal("2", SkinsButton.instance.unreadLabel.text);
        Assert.True(SkinsButton.instance.badge.activeSelf);
        Assert.Equal("3d", SkinsButton.instance.icon.sprite.name);

        // Opening the grid shows the oldest unread unlock and removes it from the queue. Hiding
        // that popup shows the next one.
        avatars.ShowGrid();
        Assert.Equal("UNLOCKED\nCop", AvatarPopup.instance.title.text);
        Assert.Equal(new[] { "video5" }, avatars.unreadSkins);
        avatars.HidePopup();
        Assert.Equal("UNLOCKED\nMovie Duck", AvatarPopup.instance.title.text);
        Assert.Empty(avatars.unreadSkins);
        // Unlocked keys are saved comma-separated, starting with normal and then in unlock order.
        Assert.Equal("normal,jump10,video5", PlayerPrefs.GetString("unlocked"));
    }

    [Fact]
    public void AvatarManagerStartingFirstStillBuildsItsTable()
    {
        Scenes.Load("DuckGame");
        // Starts AvatarManager before the rest of the scene. Its table must still build with no
        // errors and with the default icon.
        Engine.SendMessage(avatars.gameObject, "Start");

        Assert.Empty(Engine.errors);
        Assert.Equal("duck", SkinsButton.instance.icon.sprite.name);
    }

    [Fact]
    public void UnknownSavedSkinFallsBackToTheFirstDuck()
    {
        // A saved skin that is not in the table is reset to normal and dropped from the unlocked
        // list.
        PlayerPrefs.SetString("selectedSkin", "ghost");
        PlayerPrefs.SetString("unlocked", "normal,ghost");
        StartGame();

        Assert.Equal("normal", PlayerPrefs.GetString("selectedSkin"));
        Assert.Equal("normal", PlayerPrefs.GetString("unlocked"));
        Assert.Equal("duck(Clone)", game.playerCar.model.name);
    }
}

/*
 * Checks the first and second launches. On the first, the database file is copied into dataPath,
 * the session count and last-login string are stored, and the level is set up in touchToStart with
 * the finish piece just before the goal. The second test keeps PlayerPrefs across Engine.Reset,
 * which shows that the saved level, the session count and a no-ads purchase persist.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using YumiMediationSDK.Api;

public class StartTests : GameTest
{
    [Fact]
    public void FirstStartCopiesTheDatabaseCountsTheSessionAndBuildsTheLevel()
    {
        StartGame();

        Assert.True(File.Exists(Path.Combine(dataPath, "LocalDB001.db")));
        Assert.Equal("2019-01-01 10:00:00", PlayerPrefs.GetString("last_login"));
        Assert.Equal(1, PlayerPrefs.GetInt("session"));
        Assert.Equal(1, game.playerData.level);
        Assert.True(YumiBannerView.last.visible);
        Assert.Equal(GameManager.GameState.touchToStart, game.state);
        Assert.Equal(RoadType.fi1, game.road.roadList[game.road.goalIndex - 1].roadType);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void SecondStartContinuesFromTheSavedProgress()
    {
        PlayerPrefs.SetInt("level", 4);
        StartGame();
        Engine.RunSeconds(0.2f);
        // Makes the next purchase succeed, so the no-ads button completes it and the next start
        // creates no banner view.
        UnityPurchasing.PayNextPurchase();
        SettingsButton.instance.noAdsButton.onClick.Invoke();
        Engine.Reset();
        PlayerPrefs.SetString("last_login", "2024-05-05 12:00:00");
        StartGame();

        Assert.Equal(2, PlayerPrefs.GetInt("session"));
        Assert.Equal(4, game.playerData.level);
        Assert.Null(YumiBannerView.last);
        Assert.Equal("2024-05-05 12:00:00", PlayerPrefs.GetString("last_login"));
    }
}

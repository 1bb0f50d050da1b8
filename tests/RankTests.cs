using UnityEngine;
using Xunit;

public class RankTests : GameTest
{
    [Fact]
    public void WinMovesTheRaceScoreIntoTheRankAndRanksUp()
    {
        PlayerPrefs.SetInt("RankScore", 60);
        StartGame();
        Assert.True(RankLevelScript.instance.hideGroup.activeSelf);
        Assert.Equal("1", RankLevelScript.instance.rankLabel.text);

        Press();
        game.playerCar.roadProgress = 100;
        game.UpdateRanks();
        game.AddJumpScore(1.6f);
        game.EnterGoal(game.playerCar);

        Assert.Equal(1, PlayerPrefs.GetInt("RankLevel"));
        Assert.Equal(5, PlayerPrefs.GetInt("RankScore"));
        Assert.Equal(0f, game.playerData.score);
        Assert.Contains("rank2", AvatarManager.instance.unreadSkins);
        Engine.RunSeconds(3);
        Assert.True(RankLevelScript.instance.rankUp.activeSelf);
        Assert.Equal("2", RankLevelScript.instance.rankLabel.text);
    }

    [Theory]
    [InlineData(0, 0, 500, 1, 435)]
    [InlineData(0, 60, 5, 0, 65)]
    [InlineData(1, 100, 30, 2, 10)]
    [InlineData(2, 240, 20, 3, 10)]
    [InlineData(5, 280, 10, 6, 7)]
    public void RankLimitsAreSixtyFiveOneTwentyTwoFiftyThenGrowByTwoAndAHalfPercent(int level, int score, int raceScore, int newLevel, int newScore)
    {
        PlayerPrefs.SetInt("RankLevel", level);
        PlayerPrefs.SetInt("RankScore", score);
        StartGame();
        game.playerData.score = raceScore;
        RankLevelScript.instance.AddScore();

        Assert.Equal(newLevel, PlayerPrefs.GetInt("RankLevel"));
        Assert.Equal(newScore, PlayerPrefs.GetInt("RankScore"));
    }

    [Fact]
    public void RankPanelShowsAfterALoss()
    {
        PlayerPrefs.SetInt("RankLevel", 3);
        StartGame();
        LoseTheRace();
        Press();

        Assert.True(RankLevelScript.instance.hideGroup.activeSelf);
        Assert.Equal("4", RankLevelScript.instance.rankLabel.text);
    }
}

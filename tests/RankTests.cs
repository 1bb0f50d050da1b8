/*
 * Checks how race scores fill the stored rank: a win adds the race score to RankScore, going past
 * the level's limit raises RankLevel and carries the rest over, and the rank panel shows its level
 * after a loss.
 */
using UnityEngine;
using Xunit;

public class RankTests : GameTest
{
    [Fact]
    public void FirstBigWinMovesTheRaceScoreIntoTheRankAndRanksUp()
    {
        StartRaceInFront();
        game.playerData.score = 123;
        game.AddJumpScore(1.6f);
        game.EnterGoal(game.playerCar);

        Assert.Equal(1, PlayerPrefs.GetInt("RankLevel"));
        // The race score of 123 plus the 10 of a win with this jump makes 133. That passes the
        // level 0 limit of 65, so 68 carries into level 1 and the race score is cleared.
        Assert.Equal(68, PlayerPrefs.GetInt("RankScore"));
        Assert.Equal(0f, game.playerData.score);
        Assert.Contains("rank2", AvatarManager.instance.unreadSkins);
        Engine.RunSeconds(3);
        Assert.True(RankLevelScript.instance.rankUp.activeSelf);
        Assert.Equal("2", RankLevelScript.instance.rankLabel.text);
        // The rank label shows RankLevel plus one, and the bar is filled 68 of 120 at level 1.
        Assert.Equal(68f / 120, RankLevelScript.instance.rankingProgress.fillAmount, 3);
    }

    [Theory]
    [InlineData(0, 60, 5, 0, 65)]
    [InlineData(5, 280, 10, 6, 7)]
    public void RankUpNeedsMoreThanTheLimitWhichGrowsByTwoAndAHalfPercentFromLevelThree(int level, int score, int raceScore, int newLevel, int newScore)
    {
        // Reaching the limit exactly is not enough: 60 + 5 = 65 stays at level 0. At level 5, 280
        // + 10 = 290 rises to level 6 with 7 left over, so the limit there is 283.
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
        // The tap after a loss shows the rank panel, and a stored RankLevel of 3 shows as 4.
        Press();

        Assert.True(RankLevelScript.instance.hideGroup.activeSelf);
        Assert.Equal("4", RankLevelScript.instance.rankLabel.text);
    }
}

/*
 * Checks rules that need little of a race: seeded random numbers, the success ratio after each
 * kind of result, the time-left format, and when a crash offers a revive.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests : GameTest
{
    [Fact]
    public void SeededRandomRepeatsItsSequenceAndStaysInBounds()
    {
        RSRandom.SetSeed(42);
        int[] first = Enumerable.Range(0, 200).Select(i => RSRandom.Range(2, 5)).ToArray();
        RSRandom.SetSeed(42);
        int[] second = Enumerable.Range(0, 200).Select(i => RSRandom.Range(2, 5)).ToArray();

        Assert.Equal(first, second);
        // Without the third argument, Range(2, 5) gives 2 to 4; with true, the upper bound 5 is
        // included too.
        Assert.Equal(new[] { 2, 3, 4 }, first.Distinct().OrderBy(i => i));
        Assert.Equal(new[] { 2, 3, 4, 5 }, Enumerable.Range(0, 400).Select(i => RSRandom.Range(2, 5, true)).Distinct().OrderBy(i => i));
        Assert.All(Enumerable.Range(0, 400).Select(i => RSRandom.WeightedRandom(0, 9, 2)), v => Assert.InRange(v, 0, 9));
        // Random(3) stays within 0 to 3, both ends included by InRange.
        Assert.All(Enumerable.Range(0, 400).Select(i => RSRandom.Random(3)), v => Assert.InRange(v, 0, 3));
    }

    [Theory]
    [InlineData(true, 0, 0.64f)]
    [InlineData(false, 2, 0.51f)]
    [InlineData(false, 1, 0.594f)]
    [InlineData(false, 0, 0.6f)]
    public void SuccessRatioMovesWithEachKindOfResult(bool succeeded, int failedType, float ratio)
    {
        PlayerData data = new PlayerData();
        data.LevelEnded(succeeded, failedType);

        Assert.Equal(ratio, data.successRatio, 4);
        // A new PlayerData reads the same ratio back, so LevelEnded saves it.
        Assert.Equal(ratio, new PlayerData().successRatio, 4);
    }

    [Fact]
    public void TimeLeftShowsHoursMinutesAndSeconds()
    {
        // 90061 seconds are 25 hours, 1 minute and 1 second; the hours do not wrap at 24.
        Assert.Equal("25:01:01", 90061.ToTimeLeft());
    }

    [Theory]
    [InlineData(0, 13, false)]
    [InlineData(1, 13, true)]
    [InlineData(29, 30, false)]
    [InlineData(31, 30, true)]
    public void ReviveIsOfferedOnlyWhenTheDuckCanStillCatchTheLeader(int respawnIndex, int leaderIndex, bool offered)
    {
        RaceFromTile(respawnIndex);
        // The last rival in computerCars is set as the leader. In these cases, a crash at tile 0
        // gets no revive even 13 tiles behind, and neither does one at 29 behind a leader on 30,
        // while tiles 1 and 31 do.
        game.computerCars.Last().roadIndex = leaderIndex;
        game.CarDidCrash();

        Assert.Equal(offered, game.state == GameManager.GameState.waitRespawn);
    }

    [Fact]
    public void NoSecondReviveInTheSameLevel()
    {
        RaceFromTile(15);
        game.CarDidCrash();
        // RespawnTapped revives without the video. After that, a second crash goes straight to
        // game over, and the panel stays hidden.
        game.RespawnTapped();
        Engine.RunFrames(3);
        Press();
        Release();
        game.CarDidCrash();

        Assert.Equal(GameManager.GameState.gameOver, game.state);
        Assert.False(game.reviveObject.activeSelf);
    }
}

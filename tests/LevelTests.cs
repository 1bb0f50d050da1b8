/*
 * Checks what the road builder produces for chosen levels: the goal tile, sequence features such
 * as fever, lanes, fences and arrows, rival start tiles, generated roads that repeat, and the boss
 * and new-world intros. Each test picks its level in one of two ways: it stores the level in
 * PlayerPrefs before StartGame, or it sets playerData.level and calls RestartGame once a scene is
 * running.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
    [Fact]
    public void HandBuiltLevelHasItsGoalSequencesFencesFeverAndRivals()
    {
        PlayerPrefs.SetInt("level", 5);
        StartGame();
        RoadScript road = game.road;

        // The tile just before goalIndex has the fi1 type, here and for every level checked in the
        // next test.
        Assert.Equal(RoadType.fi1, road.roadList[road.goalIndex - 1].roadType);
        RoadTile[] turn = road.roadList.Where(t => t.sequenceType == SequenceType.left270).ToArray();
        Assert.Equal(SequenceType.left270, road.roadList[3].sequenceType);
        // Assert.Equal compares in order, so the fever tiles must first appear with sequence
        // indices 4, 5, 6 and 7, in that order; Distinct folds repeated indices together.
        Assert.Equal(new[] { 4, 5, 6, 7 }, turn.Where(t => t.hasFever).Select(t => t.sequenceIndex).Distinct());
        // Indices 4, 5 and 6 of the turn have no optimal lane, which is marked by -1.
        Assert.True(turn.Where(t => t.sequenceIndex > 3 && t.sequenceIndex < 7).All(t => t.optimalLane == -1));
        Assert.True(road.roadList.Where(t => t.sequenceType == SequenceType.goalFinish).All(t => t.hasFence));
        Assert.True(road.roadList.Where(t => t.sequenceType != SequenceType.goalFinish).All(t => !t.hasFence));
        Assert.Contains(road.roadList, t => t.arrow90.activeSelf);
        // On every tile, hasArrow must be true exactly when either arrow object is active.
        Assert.All(road.roadList, t => Assert.Equal(t.arrow90.activeSelf || t.arrow135.activeSelf, t.hasArrow));
        // Rivals start four tiles apart, at 5, 9, 13 and 17, in the order of computerCars, and the
        // fourth stands between 0.2 and 0.25 units from its tile's position.
        Assert.Equal(new[] { 5, 9, 13, 17 }, game.computerCars.Select(c => c.roadIndex));
        Assert.InRange(Vector3.Distance(road.roadList[17].transform.position, game.computerCars[3].transform.position), 0.2f, 0.25f);
    }

    [Fact]
    public void EveryHandBuiltLevelEndsInItsGoal()
    {
        StartGame();
        // Levels 10 and 15 are not in this list, so they are not checked here.
        foreach (int level in new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 11, 12, 13, 14, 16, 17, 18, 19 })
        {
            // Setting the level and restarting rebuilds the road inside the running scene; the ten
            // frames match StartGame's wait for the level to be built.
            game.playerData.level = level;
            game.RestartGame();
            Engine.RunFrames(10);
            Assert.Equal(RoadType.fi1, game.road.roadList[game.road.goalIndex - 1].roadType);
            Assert.Equal(SequenceType.goalFinish, game.road.lastTile.sequenceType);
        }
        // Errors from all the rebuilds collect in Engine.errors, so this one check covers every
        // level in the list.
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void GeneratedLevelIsTheSameRoadForTheSameSeed()
    {
        PlayerPrefs.SetInt("level", 23);
        StartGame();
        string[] first = game.road.roadList.Select(t => t.roadType.ToString()).ToArray();
        game.RestartGame();
        Engine.RunFrames(10);
        string[] second = game.road.roadList.Select(t => t.roadType.ToString()).ToArray();

        Assert.Equal(first, second);
        // For level 23, Mathf.Log(23) is about 3.135 and 20 times that truncates to 62, so 40 + 62
        // - 4 puts the goal at index 98 or later.
        Assert.True(game.road.goalIndex >= 40 + (int)(20 * Mathf.Log(23)) - 4);
        // Level 23 lies in the desert universe, and the floor takes the colour of theme index 2.
        Assert.Equal(UniverseType.desert, ColorManager.instance.universeType);
        Assert.Equal(ColorManager.instance.universeThemes[2].floorColor, game.road.floorMaterial.color);
    }

    [Fact]
    public void BossLevelRacesOneBossFromTileTen()
    {
        PlayerPrefs.SetInt("level", 20);
        StartGame();

        // Level 20 races a single rival, a boss, which starts on tile 10.
        PlayerCar boss = Assert.Single(game.computerCars);
        Assert.True(boss.isBoss);
        Assert.Equal(10, boss.roadIndex);
        // After the splash is reported, five frames are enough for the boss intro and the boss
        // camera to appear.
        game.DidSplash();
        Engine.RunFrames(5);
        Assert.True(game.introObject.activeSelf);
        Assert.Equal("BOSS LEVEL", game.introTitle.text);
        Assert.True(BossCamera.instance.bossCam.enabled);
    }

    [Fact]
    public void NewWorldShowsItsIntroUntilATap()
    {
        PlayerPrefs.SetInt("level", 21);
        StartGame();
        game.DidSplash();
        // 1.1 seconds after the splash, the intro for level 21 names world 3 and shows the sprite
        // at index 2.
        Engine.RunSeconds(1.1f);

        Assert.True(game.introObject.activeSelf);
        Assert.Equal("WORLD 3", game.introText.text);
        Assert.Equal(game.introSprites[2], game.introImage.sprite);
        // The tap only closes the intro; the game then waits in touchToStart for another tap to
        // start the race.
        Press();
        Assert.False(game.introObject.activeSelf);
        Assert.Equal(GameManager.GameState.touchToStart, game.state);
    }
}

/*
 * Drives races through the game manager and the engine's simulated input. A press starts the run
 * and holds thrust, and progress sets the places. A fever pickup, a jump and rammed rivals add
 * score, and a boss falls after three rams. Each result stores its success ratio, its scores and
 * the next level. A crash opens the revive panel, whose two buttons either play the rewarded video
 * and return the duck to the crash tile or end the level.
 */
using System.Linq;
using Facebook.Unity;
using TapticPlugin;
using UnityEngine;
using Xunit;

public class RaceTests : GameTest
{
    /// <summary>What the physics hands a rival when the player's duck runs into it from behind.</summary>
    static void RamRival(PlayerCar rival)
    {
        // The duck gets a velocity of 2 toward the rival only while the collision message is
        // handled, then it is stopped so it does not keep moving in later frames; relativeVelocity
        // carries a speed of 3 along x.
        PlayerCar duck = game.playerCar;
        duck.rigidbody.velocity = (rival.transform.position - duck.transform.position).normalized * 2;
        Engine.SendMessage(rival.gameObject, "OnCollisionEnter", new Collision { gameObject = duck.gameObject, relativeVelocity = Vector3.right * 3 });
        duck.rigidbody.velocity = Vector3.zero;
    }

    [Fact]
    public void PressStartsTheRaceAndProgressFeverJumpsAndCrashesScore()
    {
        StartGame();
        Press();
        Assert.Equal(GameManager.GameState.running, game.state);
        Assert.Contains(FB.events, e => e.name == "level_start");
        Assert.True(game.playerCar.thrustOn);
        Assert.Equal(game.musicClip, game.musicSource.clip);
        Release();
        Assert.False(game.playerCar.thrustOn);

        // A roadProgress of 100 puts the duck ahead of every rival, and UpdateLevelProgress then
        // reorders the places: the duck is first with its crown shown, and the last rival in
        // computerCars has place 1.
        game.playerCar.roadProgress = 100;
        game.UpdateLevelProgress(50, 10);
        Assert.True(game.playerCar.isFirst);
        Assert.True(game.playerCar.crown.gameObject.activeSelf);
        Assert.Equal(1, game.computerCars.Last().place);

        // The pickup is built on the spot, with the FeverPickup tag and a collider, and handed to
        // the duck as a trigger contact.
        GameObject pickup = new GameObject("FeverPickup");
        pickup.tag = "FeverPickup";
        Engine.SendMessage(game.playerCar.gameObject, "OnTriggerEnter", pickup.AddComponent<SphereCollider>());
        Assert.True(game.playerCar.fever);
        // Fever brings the score to 5.1, and the newest reward label reads FEVER!.
        Assert.Equal(5.1f, game.playerData.score, 3);
        Assert.Equal("FEVER!\n", game.rewardContainer.gameObject.GetComponentsInChildren<RewardLabelScript>().Last().label.text);

        // The jump and the ram together add 11, taking the score from 5.1 to 16.1; the label shows
        // only the whole part, 16, and the jump is counted once in jumpCount.
        game.AddJumpScore(1.6f);
        RamRival(game.computerCars[0]);
        Assert.Equal(DuckState.isHit, game.computerCars[0].state);
        Assert.Equal(16.1f, game.playerData.score, 3);
        Assert.Equal("16", game.scoreLabel.text);
        Assert.Equal(1, PlayerPrefs.GetInt("jumpCount"));
        // TapticManager.impacts records each haptic the game asked for, and a medium impact is
        // among them.
        Assert.Contains(ImpactFeedback.Medium, TapticManager.impacts);
    }

    [Fact]
    public void BossTakesThreeHitsFromBehind()
    {
        // Level 10 races exactly one rival, the boss, so Single finds it.
        PlayerPrefs.SetInt("level", 10);
        StartGame();
        Press();
        Release();
        PlayerCar boss = game.computerCars.Single();
        // Each ram is followed by 30 frames before the next one, and the third leaves the boss
        // dead.
        for (int hit = 0; hit < 3; hit++)
        {
            RamRival(boss);
            Engine.RunFrames(30);
        }

        // Three rams on the boss give a score of 30, and the last reward label reads Awesome! with
        // +15 on its second line.
        Assert.Equal(30f, game.playerData.score, 3);
        Assert.Equal(DuckState.dead, boss.state);
        Assert.Equal("Awesome!\n+15", game.rewardContainer.gameObject.GetComponentsInChildren<RewardLabelScript>().Last().label.text);
    }

    [Fact]
    public void WinningSavesTheResultAndTheHoleMovesOnToTheNextLevel()
    {
        Engine.mousePosition = new Vector3(540, 960, 0);
        StartRaceInFront();
        game.AddJumpScore(1.6f);

        // EnterGoal returns true when the duck is first in. The win stores a success ratio of
        // 0.64, the value RuleTests gives for a success from a fresh PlayerData, and stores 10
        // both as best score and as rank score.
        Assert.True(game.EnterGoal(game.playerCar));
        Assert.Equal(GameManager.GameState.inGoal, game.state);
        Assert.Equal(0.64f, PlayerPrefs.GetFloat("successRatio", 0), 3);
        Assert.Equal(10f, PlayerPrefs.GetFloat("bestScore", 0));
        Assert.Equal(10, PlayerPrefs.GetInt("RankScore"));
        Assert.Equal(1, game.road.confetti.confettiLeft1.plays);

        // Falling into the hole completes the level: level and bestLevel both move from 1 to 2,
        // and the stage view appears.
        game.DidEnterHole(game.playerCar);
        Assert.Equal(GameManager.GameState.levelCompleted, game.state);
        Assert.Equal(2, PlayerPrefs.GetInt("level"));
        Assert.Equal(2, PlayerPrefs.GetInt("bestLevel"));
        Assert.True(game.stageView.container.activeSelf);
        // 1.5 seconds later the next level's road is built, the duck is dropped from more than 3
        // units above its first tile, and didSteer is cleared for the new race.
        Engine.RunSeconds(1.5f);
        Assert.Equal(GameManager.GameState.falling, game.state);
        Assert.Equal(RoadType.fi1, game.road.roadList[game.road.goalIndex - 1].roadType);
        Assert.True(game.playerCar.transform.position.y > game.road.firstTile.transform.position.y + 3);
        Assert.False(game.didSteer);
    }

    [Fact]
    public void RivalFirstIntoTheGoalIsGameOverAndATapGoesBack()
    {
        StartGame();
        // The game-over label reads the GoalPlace2 text, so the test waits until the server sync
        // has stored that key.
        RunUntil(() => game.localDB.GetLocalizationForKey("GoalPlace2", "en") != null);
        // Holding space works like a touch press and starts the race; releasing it turns thrust
        // off.
        Engine.SetKey("space", true);
        Engine.RunFrames(3);
        Assert.Equal(GameManager.GameState.running, game.state);
        Engine.SetKey("space", false);
        Engine.RunFrames(3);

        // A rival first into the goal returns false, and so does the duck behind it. The loss
        // stores 0.51, the ratio RuleTests gives for failure type 2.
        Assert.False(game.EnterGoal(game.computerCars.Last()));
        Assert.False(game.EnterGoal(game.playerCar));
        Assert.Equal(GameManager.GameState.gameOver, game.state);
        Assert.Equal(0.51f, PlayerPrefs.GetFloat("successRatio", 0), 3);
        Assert.Equal("2ND PLACE", game.scoreLabel.text);
        Assert.True(game.instructionLabel.transform.parent.gameObject.activeSelf);
        // A pointer down alone, with no release, leaves game over for prepareLevel within two
        // frames.
        Engine.PointerDown(MouseManager.instance.gameObject);
        Engine.RunFrames(2);
        Assert.Equal(GameManager.GameState.prepareLevel, game.state);
    }

    [Fact]
    public void CrashOffersARevivePlayedByTheRewardedVideo()
    {
        RaceFromTile(15);

        // The crash stores 0.594, the ratio for failure type 1, and the game waits for the revive
        // choice.
        game.CarDidCrash();
        Assert.Equal(GameManager.GameState.waitRespawn, game.state);
        Assert.Equal(0.594f, PlayerPrefs.GetFloat("successRatio", 0), 3);
        Assert.True(game.reviveObject.activeSelf);
        // The first button accepts the revive. The rewarded video plays, one
        // watched_rewarded_video event is sent and respawnCount becomes 1. The duck stands at tile
        // 15 again and waits for a tap.
        game.reviveObject.GetComponentsInChildren<UnityEngine.UI.Button>()[0].onClick.Invoke();
        Engine.RunFrames(3);

        Assert.Equal(GameManager.GameState.touchToStart, game.state);
        Assert.Equal(1, PlayerPrefs.GetInt("respawnCount"));
        Assert.Equal(game.road.roadList[15].transform.position, game.playerCar.transform.position);
        Assert.Single(FB.events, e => e.name == "watched_rewarded_video");
    }

    [Fact]
    public void DecliningTheReviveEndsInGameOver()
    {
        RaceFromTile(15);
        game.CarDidCrash();

        // The second button declines: the level ends at once in prepareLevel with a level_failed
        // event, and respawnCount stays 0.
        game.reviveObject.GetComponentsInChildren<UnityEngine.UI.Button>()[1].onClick.Invoke();
        Assert.Equal(GameManager.GameState.prepareLevel, game.state);
        Assert.Contains(FB.events, e => e.name == "level_failed");
        Assert.Equal(0, PlayerPrefs.GetInt("respawnCount"));
    }
}

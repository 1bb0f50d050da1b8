using System;
using System.IO;
using System.Threading;
using Server;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test is a new app install: its own persistent folder, its own server stand-in, and the
/// start program's scenes on a fresh engine.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly GameServer server;
    protected readonly string dataPath;

    protected GameTest()
    {
        Engine.Reset();
        Engine.logToConsole = false;
        Engine.systemLanguage = SystemLanguage.English;
        Engine.frameTime = 1f / 60f;
        dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
        server = new GameServer(RSPostServer.secret);
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
        RSPostServer.queue.Clear();
        MouseManager.OnMouseButtonEvent = null;
        MouseManager.state = MouseManager.fixedState = MouseManager.MouseState.normal;
        Scenes.Setup();
    }

    protected static GameManager game { get { return GameManager.instance; } }

    /// <summary>The DuckGame scene starts; the countdown runs until the level is built.</summary>
    protected void StartGame()
    {
        Scenes.Load("DuckGame");
        Engine.RunFrames(10);
    }

    /// <summary>A press and release of the touch, as the player taps the screen.</summary>
    protected static void Press()
    {
        Engine.PointerDown(MouseManager.instance.gameObject);
        Engine.RunFrames(3);
    }

    protected static void Release()
    {
        Engine.PointerUp(MouseManager.instance.gameObject);
        Engine.RunFrames(3);
    }

    /// <summary>Starts the race and lets the player's duck lead, as it would after overtaking.</summary>
    protected void StartRaceInFront()
    {
        StartGame();
        Press();
        game.playerCar.roadProgress = 100;
        game.UpdateRanks();
    }

    /// <summary>A race with thrust off where a rival is first into the goal.</summary>
    protected static void LoseTheRace()
    {
        Press();
        Release();
        game.EnterGoal(game.computerCars[0]);
        game.EnterGoal(game.playerCar);
    }

    /// <summary>A race with thrust off, the slowdown tip seen before, the duck last on road at a tile.</summary>
    protected void RaceFromTile(int respawnIndex)
    {
        PlayerPrefs.SetString("shown", "1");
        StartGame();
        Press();
        Release();
        game.playerCar.respawnIndex = respawnIndex;
    }

    /// <summary>Runs frames until the condition holds, giving the server time to answer.</summary>
    protected static void RunUntil(Func<bool> condition, float seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition() && DateTime.Now < end)
        {
            Engine.Frame();
            Thread.Sleep(2);
        }
        Assert.True(condition());
    }

    public void Dispose()
    {
        Engine.Reset();
        server.Dispose();
        try
        {
            Directory.Delete(dataPath, true);
        }
        catch (IOException)
        {
        }
    }
}

using System;
using System.Threading;
using Server;
using UnityEngine;

/// <summary>
/// Starts the game as a player does: the server stand-in, the DuckGame scene, the countdown to the
/// first level, then a press and hold of the touch that starts the race.
/// </summary>
public static class Program
{
    public static void Main()
    {
        using (GameServer server = new GameServer(RSPostServer.secret))
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_URL")))
            {
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
            }
            Scenes.Setup();
            Scenes.Load("DuckGame");
            Run(1.5f);
            Console.WriteLine("== The player presses and holds the touch");
            Engine.mousePosition = new Vector3(540, 600, 0);
            Engine.PointerDown(MouseManager.instance.gameObject);
            Run(2);
            Engine.PointerUp(MouseManager.instance.gameObject);
            Run(1);
            Console.WriteLine("== Level " + GameManager.instance.playerData.level + ", state " + GameManager.instance.state);
            Engine.Quit();
        }
    }

    /// <summary>Frames at the pace of real time, so the server's answers arrive as they would.</summary>
    static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += Engine.frameTime)
        {
            Engine.Frame();
            Thread.Sleep((int)(Engine.frameTime * 1000));
        }
    }
}

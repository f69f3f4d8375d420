using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Facebook.Unity;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as README's start command does, on a save folder of its own, with the position server stand-in.
/// </summary>
public static class TestGame
{
    static string server;
    public static string DataPath;

    public static void Start()
    {
        DataPath = Path.Combine(Path.GetTempPath(), "lander-tests", Guid.NewGuid().ToString());
        Directory.CreateDirectory(DataPath);
        FB.Reset();
        Restart();
    }

    /// <summary>
    /// Starts the program again on the same save folder, as a second run would.
    /// </summary>
    public static void Restart()
    {
        if (server == null)
        {
            server = new PositionServerStandIn(Encoding.ASCII.GetBytes("HMAC_KEY_PLACEHOLDER")).Start();
        }
        typeof(SaveGame).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        GameScenes.Start(DataPath, server);
        Assert.True(GameScenes.RunUntilReady());
    }

    /// <summary>
    /// Flies the lander to the platform and lands it there, as the lander does.
    /// </summary>
    public static Platform Land(int index)
    {
        Game.Instance.OnLaunch();
        Lander lander = Game.Instance.CurrentLander;
        lander.transform.position = lander.GetPositionInPlatform(index);
        Engine.Frame();
        Platform platform = WorldGenerator.Instance.PlatformGenerator.GetInstance(index);
        Game.Instance.OnLand(platform);
        Engine.Frame();
        return platform;
    }

    /// <summary>
    /// Runs frames, giving the network a moment each, until the condition holds or 400 frames have run.
    /// </summary>
    public static void Until(Func<bool> done)
    {
        for (int i = 0; i < 400 && !done(); i++)
        {
            Engine.Frame();
            Thread.Sleep(5);
        }
    }

    public static void Seconds(float seconds)
    {
        Engine.Frames(Mathf.CeilToInt(seconds * 60f));
    }
}

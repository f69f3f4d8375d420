/*
 * Checks that a restart puts the ready lander on the saved platform, and that Program.Main, run on
 * its own folder, prints the ready platform and the intro.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsReadyOnTheSavedPlatform()
    {
        TestGame.Start();
        Assert.Equal(1, SaveGame.Instance.LanderPlatform);
        TestGame.Land(2);
        TestGame.Restart();

        Lander lander = Game.Instance.CurrentLander;
        Assert.True(Game.Instance.Ready);
        Assert.Equal(2, SaveGame.Instance.LanderPlatform);
        Assert.Equal(WorldGenerator.Instance.PlatformGenerator.GetInstance(2).transform.position.x, lander.transform.position.x);

        // Two Main runs share the -start folder: the first reports platform 1 and the second
        // platform 2.
        string first = Run(TestGame.DataPath + "-start");
        Assert.Contains("== Ready\nPlatform 1 (best 1)", first);
        Assert.Contains("  [Intro] MARS |  Tap to start\n== Landed", first);
        Assert.Contains("== Ready\nPlatform 2 (best 2)", Run(TestGame.DataPath + "-start"));
    }

    /// <summary>
    /// Clears SaveGame's static instance so Main loads from dataPath. Output is captured with "\n"
    /// endings to match the expected text, and the console is restored in finally even if Main
    /// fails.
    /// </summary>
    static string Run(string dataPath)
    {
        typeof(SaveGame).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter { NewLine = "\n" };
        Console.SetOut(output);
        try
        {
            Assert.Equal(0, Program.Main(new[] { dataPath }));
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}

using System;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// Starts the game on the engine stand-in, with the position server stand-in on 127.0.0.1, lets the lander hop to the
/// next platform, and prints what the screen shows. The save is kept, so a second start goes on from it.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string dataPath = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lander-game");
        Directory.CreateDirectory(dataPath);
        PositionServerStandIn server = new PositionServerStandIn(Encoding.ASCII.GetBytes("HMAC_KEY_PLACEHOLDER"));
        GameScenes.Start(dataPath, server.Start());
        if (!GameScenes.RunUntilReady())
        {
            Console.WriteLine("The game did not get ready.");
            return 1;
        }
        // The lander, placed on its platform, touches down there, as it would in the engine.
        Game.Instance.OnLand(WorldGenerator.Instance.PlatformGenerator.GetInstance(SaveGame.Instance.LanderPlatform));
        Engine.Frames(120);
        Print("Ready");

        int next = SaveGame.Instance.LanderPlatform % GameVars.LastPlatform + 1;
        Game.Instance.OnLaunch();
        Engine.Frames(30);
        Lander lander = Game.Instance.CurrentLander;
        lander.transform.position = lander.GetPositionInPlatform(next);
        Engine.Frames(5);
        Game.Instance.OnLand(WorldGenerator.Instance.PlatformGenerator.GetInstance(next));
        Engine.Frames(120);
        Print("Landed on the next platform");
        server.Stop();
        return 0;
    }

    static void Print(string title)
    {
        SaveGame save = SaveGame.Instance;
        Console.WriteLine("== " + title);
        Console.WriteLine("Platform " + save.LanderPlatform + " (best " + save.MaxLanderPlatform + "), loop " + save.Loop + ", character " +
            save.CurrentCharacter + ", coins " + save.Coins + ", combo " + save.Combo + ", lander at x " + Game.Instance.CurrentLander.transform.position.x);
        foreach (GuiView view in Gui.Views.All.Where(v => v.Visible))
        {
            Console.WriteLine("  [" + view.name + "] " + string.Join(" | ", view.GetComponentsInChildren<TextMeshPro>(false).Select(t => t.text).Where(t => !string.IsNullOrEmpty(t))));
        }
    }
}

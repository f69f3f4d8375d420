using System.Collections.Generic;

/// <summary>
/// Platform positions along the loop, and the platforms the WorldGenerator has built, by index.
/// </summary>
public class PlatformGenerator
{
    public Dictionary<int, Platform> Instances = new Dictionary<int, Platform>();

    // Absolute x of a platform; index LastPlatform + 1 is LoopEnd, index 0 one spacing before LoopStart.
    public static float PlatformX(int index)
    {
        return GameVars.LoopStart + (index - 1) * (GameVars.LoopEnd - GameVars.LoopStart) / (float)GameVars.LastPlatform;
    }

    public Platform GetInstance(int index)
    {
        Platform platform;
        Instances.TryGetValue(index, out platform);
        return platform;
    }
}

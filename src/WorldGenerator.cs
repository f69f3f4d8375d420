/*
 * Each frame, unless Paused, makes sure every wrapped index within Reach of the lander's nearest
 * platform has a platform placed at its unwrapped x. It reuses built platforms, instantiates the
 * rest from the world's prefab or the default, and then destroys all others. TerrainReady checks
 * that same window without building, ClearPrefabs empties it so the next Update rebuilds it, and
 * Reoffset shifts platforms and lander together.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the platforms around the lander built, wrapping across the loop, and destroys the rest.
/// </summary>
public class WorldGenerator : SingletonMonoBehaviour<WorldGenerator>
{
    const int Reach = 3;

    public PlatformGenerator PlatformGenerator = new PlatformGenerator();

    public bool Paused;

    int NearestIndex()
    {
        float x = Game.Instance.Offset + Game.Instance.CurrentLander.transform.position.x;
        // Inverts PlatformX on the lander's absolute x. With LoopStart 0, LoopEnd 100 and
        // LastPlatform 10, x = 24 gives round(2.4) + 1 = 3, and PlatformX(3) is 20.
        return Mathf.RoundToInt((x - GameVars.LoopStart) * GameVars.LastPlatform / (GameVars.LoopEnd - GameVars.LoopStart)) + 1;
    }

    static int Wrap(int index)
    {
        // Maps any index into 1..LastPlatform, and the second modulo undoes C#'s negative
        // remainders. With LastPlatform 10, 0 gives 10 and 11 gives 1.
        return ((index - 1) % GameVars.LastPlatform + GameVars.LastPlatform) % GameVars.LastPlatform + 1;
    }

    void Update()
    {
        if (!Game.HasInstance() || Game.Instance.CurrentLander == null || Paused)
        {
            return;
        }

        GameObject prefab = Game.Instance.CurrentCustomizer != null && Game.Instance.CurrentCustomizer.Platform != null ? Game.Instance.CurrentCustomizer.Platform : Game.Instance.DefaultPlatform;
        Dictionary<int, Platform> wanted = new Dictionary<int, Platform>();
        int nearest = NearestIndex();
        // i stays unwrapped, so a platform past the loop end is placed beyond it, next to the
        // lander.
        for (int i = nearest - Reach; i <= nearest + Reach; i++)
        {
            int index = Wrap(i);
            Platform platform = PlatformGenerator.GetInstance(index);
            if (platform == null)
            {
                GameObject instance = Instantiate(prefab);
                platform = instance.GetComponent<Platform>();
                platform.Index = index;
                // Activated only after Index is set, so the clone is active even when the prefab
                // is inactive.
                instance.SetActive(true);
            }
            // A platform kept from across the loop wrap moves to where the lander now finds it.
            platform.transform.position = new Vector3(PlatformGenerator.PlatformX(i) - Game.Instance.Offset, 0f, 0f);
            wanted[index] = platform;
        }
        foreach (KeyValuePair<int, Platform> pair in PlatformGenerator.Instances)
        {
            if (!wanted.ContainsKey(pair.Key))
            {
                Destroy(pair.Value.gameObject);
            }
        }
        // The loop above only destroys and never removes while iterating; replacing the dictionary
        // is what drops the destroyed platforms.
        PlatformGenerator.Instances = wanted;
    }

    public bool TerrainReady()
    {
        int nearest = NearestIndex();
        for (int i = nearest - Reach; i <= nearest + Reach; i++)
        {
            if (PlatformGenerator.GetInstance(Wrap(i)) == null)
            {
                return false;
            }
        }
        return true;
    }

    // Destroys every platform; the next Update builds them again from the current world's prefab.
    public void ClearPrefabs()
    {
        foreach (Platform platform in PlatformGenerator.Instances.Values)
        {
            Destroy(platform.gameObject);
        }
        PlatformGenerator.Instances.Clear();
    }

    public void Reoffset(int delta)
    {
        foreach (Platform platform in PlatformGenerator.Instances.Values)
        {
            platform.transform.AbsoluteTranslate(-delta, 0f, 0f);
        }
        Game.Instance.CurrentLander.transform.AbsoluteTranslate(-delta, 0f, 0f);
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            // Resuming leaves Paused set; only ClearOnPause clears it.
            Paused = true;
        }
    }

    public void ClearOnPause()
    {
        Paused = false;
    }
}

/*
 * Keeps one time scale per priority and applies the lowest one to Time.timeScale, scaling the
 * fixed step to match.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Slow motion requests by priority; the lowest scale sets Time.timeScale.
/// </summary>
public static class GameTime
{
    public static float originalFixedDelta = 0.02f;

    static Dictionary<SlowMoPriority, float> scales = new Dictionary<SlowMoPriority, float>();

    public static float GetTimeScale(SlowMoPriority priority)
    {
        float scale;
        return scales.TryGetValue(priority, out scale) ? scale : 1f;
    }

    public static void Slow(float scale, SlowMoPriority priority)
    {
        scales[priority] = scale;
        // With two requests at 1 and 0.2, the timeScale becomes 0.2 and fixedDeltaTime becomes
        // 0.02 × 0.2 = 0.004.
        Time.timeScale = scales.Values.Min();
        Time.fixedDeltaTime = originalFixedDelta * Time.timeScale;
    }
}

/// <summary>
/// Easing functions: t time, b start value, c change, d duration.
/// </summary>
public static class Tween
{
    public static float CubicEaseInOut(float t, float b, float c, float d)
    {
        if ((t /= d / 2f) < 1f)
        {
            return c / 2f * t * t * t + b;
        }
        t -= 2f;
        return c / 2f * (t * t * t + 2f) + b;
    }
}

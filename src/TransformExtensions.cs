using UnityEngine;

/// <summary>
/// Moves a transform in world space.
/// </summary>
public static class TransformExtensions
{
    public static void AbsoluteTranslate(this Transform transform, float x, float y, float z)
    {
        transform.position = transform.position + new Vector3(x, y, z);
    }
}

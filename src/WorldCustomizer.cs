using UnityEngine;

/// <summary>
/// The root of a world scene: the platform prefab and the ground texture of that world.
/// </summary>
public class WorldCustomizer : MonoBehaviour
{
    public GameObject Platform;
    public Texture Ground;
}

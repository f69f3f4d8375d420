using UnityEngine;

/// <summary>
/// The player's ship: fuel, bounces and its place on a platform. No physics runs here.
/// </summary>
public class Lander : MonoBehaviour
{
    public float Fuel = 100, MaxFuel = 100;
    public bool InfiniteFuel, CustomMovement;
    public int BounceCount;
    public AudioSource ExplosionSound;

    public Rigidbody Rigidbody
    {
        get { return GetComponent<Rigidbody>(); }
    }

    public Vector3 GetPositionInPlatform(int index)
    {
        return new Vector3(PlatformGenerator.PlatformX(index) - Game.Instance.Offset, 1f, 0f);
    }

    /// <summary>
    /// Puts the lander back on its platform, standing there: on the built platform, wherever the loop wrap left it.
    /// </summary>
    public void Reset()
    {
        Platform platform = WorldGenerator.Instance.PlatformGenerator.GetInstance(SaveGame.Instance.LanderPlatform);
        transform.position = platform != null ? platform.transform.position + new Vector3(0f, 1f, 0f) : GetPositionInPlatform(SaveGame.Instance.LanderPlatform);
        Rigidbody.velocity = Vector3.zero;
        Fuel = MaxFuel;
        BounceCount = 0;
        Game.Instance.OnLand(null);
    }
}

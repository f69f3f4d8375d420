using UnityEngine;

/// <summary>
/// A numbered platform of the loop.
/// </summary>
public class Platform : MonoBehaviour
{
    public int Index;
    public bool Landed;

    /// <summary>
    /// Marks the landing and fills the lander's tank.
    /// </summary>
    public void OnLand()
    {
        Landed = true;
        Game.Instance.CurrentLander.Fuel = Game.Instance.CurrentLander.MaxFuel;
    }
}

using UnityEngine;

/// <summary>
/// A numbered platform of the loop.
/// </summary>
public class Platform : MonoBehaviour
{
    public int Index;
    public bool Landed;

    public void OnLand()
    {
        Landed = true;
    }
}

using UnityEngine;

/// <summary>
/// A coin to grab; a replay puts the grabbed ones back.
/// </summary>
public class Coin : MonoBehaviour
{
    public void Reset()
    {
        gameObject.SetActive(true);
    }
}

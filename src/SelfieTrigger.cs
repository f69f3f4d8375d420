using UnityEngine;

/// <summary>
/// A spot where a selfie can be taken once per visit.
/// </summary>
public class SelfieTrigger : MonoBehaviour
{
    public bool Taken;

    public void Reset()
    {
        Taken = false;
    }
}

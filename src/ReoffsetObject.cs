using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An object that moves with the world when Game shifts its origin.
/// </summary>
public class ReoffsetObject : MonoBehaviour
{
    public static List<ReoffsetObject> ReoffsetObjects = new List<ReoffsetObject>();

    void Awake()
    {
        ReoffsetObjects.Add(this);
    }

    void OnDestroy()
    {
        ReoffsetObjects.Remove(this);
    }

    public void Reoffset(int delta)
    {
        transform.AbsoluteTranslate(-delta, 0f, 0f);
    }
}

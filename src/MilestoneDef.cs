using System;
using UnityEngine;

/// <summary>
/// A landmark scene loaded additively when the lander comes near its bounds.
/// </summary>
[Serializable]
public class MilestoneDef
{
    public string SceneName;
    public Bounds Bounds;
    public bool Loaded;
}

using System;

/// <summary>
/// A playable character: the scene holding its lander and the world scene it lands in.
/// </summary>
[Serializable]
public class Character
{
    public string Name;
    public string Scene;
    public string World;
    public bool Enabled = true;
    public int MinPreviousCharacters;

    public string SceneName
    {
        get { return string.IsNullOrEmpty(Scene) ? "Character" + Name : Scene; }
    }
}

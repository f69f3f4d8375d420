using UnityEngine;

/// <summary>
/// Gives its renderer the ground texture of the current world.
/// </summary>
public class PropertyCustomizer : MonoBehaviour
{
    public static void CustomizeAll()
    {
        foreach (PropertyCustomizer customizer in FindObjectsOfType<PropertyCustomizer>())
        {
            customizer.Customize();
        }
    }

    public void Customize()
    {
        if (Game.Instance.CurrentCustomizer != null)
        {
            GetComponent<Renderer>().material.mainTexture = Game.Instance.CurrentCustomizer.Ground;
        }
    }
}

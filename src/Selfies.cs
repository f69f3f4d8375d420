using System.IO;
using UnityEngine;

/// <summary>
/// Counts the selfies saved as pictures under persistentDataPath/selfies.
/// </summary>
public static class Selfies
{
    public const int Total = 30;

    public static int TakenCount
    {
        get
        {
            string folder = Application.persistentDataPath + "/selfies";
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.png").Length : 0;
        }
    }
}

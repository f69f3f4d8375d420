using UnityEngine;

/// <summary>
/// Stands in for an analytics service: each event is written to the log.
/// </summary>
public static class Analytics
{
    public static void LogEvent(string name)
    {
        Debug.Log("Analytics: " + name);
    }

    public static void LogLandPlatform(int platform, int tries)
    {
        LogEvent("platform.land " + platform + " tries " + tries);
    }

    public static void LogCombo(int combo)
    {
        LogEvent("combo " + combo);
    }

    public static void LogCharacterLoad(string name)
    {
        LogEvent("character.load " + name);
    }

    public static void LogLaunch(string type)
    {
        LogEvent("ticket.launch " + type);
    }
}

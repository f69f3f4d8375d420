using GooglePlayGames;

/// <summary>
/// Posts the combo score to the Play Games leaderboard when signed in.
/// </summary>
public static class Leaderboard
{
    public static void PostComboScore(int combo)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.ReportScore(combo, "YOUR_LEADERBOARD_ID", ok => { });
        }
    }
}

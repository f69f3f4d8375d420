using System.Globalization;

/// <summary>
/// Language checks for layouts that differ by language.
/// </summary>
public static class LocalizeUtil
{
    public static bool IsJapanese
    {
        get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja"; }
    }
}

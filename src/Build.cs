/// <summary>
/// The version of this build, sent to the position server.
/// </summary>
public static class Build
{
    public const string BundleVersion = "1.0";
}

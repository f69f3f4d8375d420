/// <summary>
/// Who asks for slow motion; the slowest request wins.
/// </summary>
public enum SlowMoPriority
{
    Tutorial
}

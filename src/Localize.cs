/// <summary>
/// Text ids of the Languages_&lt;LANG&gt; files.
/// </summary>
public enum Localize
{
    ActivityMissionFormat = 1210,
}

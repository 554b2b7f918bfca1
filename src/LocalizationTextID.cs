/// <summary>
/// Text ids of the Languages_&lt;LANG&gt; files.
/// </summary>
public enum LocalizationTextID
{
    SplashSceneText01 = 1200,
    Version = 1201,
    EditorVersion = 1202,
}

/// <summary>
/// Analytics event naming a failed level; its public field becomes an event parameter.
/// </summary>
public class LevelFailEvent
{
    public string levelName;
    public LevelFailEvent()
    {
    }
}

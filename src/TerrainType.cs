/// <summary>
/// Names terrain kinds, with Normal as the zero default.
/// </summary>
public enum TerrainType
{
    Normal = 0,
    GoalZone = 1,
    StartPoint = 2,
    Draggable = 3,
    /// <summary>
    /// Implicitly numbered four, one past Draggable.
    /// </summary>
    SpikeWeed
}

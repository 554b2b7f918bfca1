/// <summary>
/// String constants for GameObject tag names.
/// </summary>
public class Tag {
    public const string Player = "Player";
    public const string CollectableItem = "CollectableItem";
}

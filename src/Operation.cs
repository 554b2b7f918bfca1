/// <summary>
/// Bit indexes in the saved trigger-tutorial state.
/// </summary>
public enum Operation
{
    CompleteStory = 4,
}

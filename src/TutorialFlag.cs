/// <summary>
/// Bits of the saved trigger-tutorial state; they share it with TriggerTutorialFlagBits, the
/// story bit of MainMenuCardController and the intro bit 16384.
/// </summary>
public enum TutorialFlag : uint
{
    DragMoveBlock = 1,
    DragMoveBlockA = 2,
}

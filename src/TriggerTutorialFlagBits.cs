/// <summary>
/// Bits of the saved trigger-tutorial state, beside those of TutorialFlag.
/// </summary>
public enum TriggerTutorialFlagBits : uint
{
    CharacterItem = 4,
    CharacterItemAdHand = 8,
}

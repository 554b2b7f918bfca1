using System;

namespace Gravity.DOB
{
    /// <summary>
    /// Slot bits follow the card's index in the level's card list: SlotA is 1 &lt;&lt; 0.
    /// </summary>
    [Flags]
    public enum CardSlotItem
    {
        None = 0,
        SlotA = 1,
        SlotB = 2,
        SlotC = 4,
        SlotD = 8,
        SlotE = 16,
    }
}

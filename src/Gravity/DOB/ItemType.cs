/*
 * Item kinds, fixed from 0 to 9; None is 0, so an unset field reads as None.
 */
namespace Gravity.DOB
{
    public enum ItemType
    {
        None = 0,
        Currency = 1,
        Character = 2,
        Pet = 3,
        Package = 4,
        Hint = 5,
        AdHint = 6,
        CardItem = 7,
        Fragment = 8,
        SpecialItem = 9,
    }
}

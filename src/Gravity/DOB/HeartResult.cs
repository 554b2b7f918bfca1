/*
 * Reasons a heart operation is refused: NotEnoughGold or NotEnoughRuble.
 */
namespace Gravity.DOB
{
    public enum HeartResult
    {
        NotEnoughGold,
        NotEnoughRuble,
    }
}

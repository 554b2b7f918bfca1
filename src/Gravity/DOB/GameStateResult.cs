/*
 * Result codes for game state operations; no member is named in code.
 */
namespace Gravity.DOB
{
    public enum GameStateResult
    {
    }
}

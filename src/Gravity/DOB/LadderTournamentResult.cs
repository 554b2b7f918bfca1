/*
 * Result codes for ladder tournament operations; no member is named in code.
 */
namespace Gravity.DOB
{
    public enum LadderTournamentResult
    {
    }
}

/*
 * Endless run difficulty; EndlessLevelDataContainer.PickLevel treats any value other than Easy or
 * Normal as Hard.
 */
namespace Gravity.DOB
{
    public enum EndlessDifficulty
    {
        Easy = 0,
        Normal = 1,
        Hard = 2,
    }
}

/*
 * Holds the build's platform as a compile-time constant, set to PlatformType.Test.
 */
namespace Gravity.Platform
{
    public static class GameBuildSettings
    {
        public const PlatformType Platform = PlatformType.Test;
    }
}

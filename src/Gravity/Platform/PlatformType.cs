/*
 * Build platform choices, where None is 0, the default of an unset field.
 */
namespace Gravity.Platform
{
    public enum PlatformType
    {
        None,
        Test,
        CK,
        Ios,
    }
}

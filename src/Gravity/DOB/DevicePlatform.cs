/*
 * The device platform the game runs on, Android or iOS.
 */
namespace Gravity.DOB
{
    public enum DevicePlatform
    {
        Android,
        iOS,
    }
}

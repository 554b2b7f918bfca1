/*
 * Outcome of claiming a free reward, Success or Failed.
 */
namespace Gravity.DOB
{
    public enum FreeRewardResult
    {
        Success,
        Failed,
    }
}

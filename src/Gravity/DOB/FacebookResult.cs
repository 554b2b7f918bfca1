/*
 * Outcome of a Facebook action: Success, Failed or Cancel.
 */
namespace Gravity.DOB
{
    public enum FacebookResult
    {
        Success,
        Failed,
        Cancel,
    }
}

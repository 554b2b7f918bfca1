/*
 * Outcome of a login: Success or InvalidUsername.
 */
namespace Gravity.DOB
{
    public enum LoginResult
    {
        Success,
        InvalidUsername,
    }
}

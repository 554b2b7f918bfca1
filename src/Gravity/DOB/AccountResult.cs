/*
 * Results of an account operation; Valid is its one member.
 */
namespace Gravity.DOB
{
    public enum AccountResult
    {
        Valid,
    }
}

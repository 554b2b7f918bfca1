/*
 * Declares Account in Gravity.DOB as a class with no members.
 */
namespace Gravity.DOB
{
    public class Account
    {
    }
}

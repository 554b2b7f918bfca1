/*
 * Result codes for mail operations; no member is named in code.
 */
namespace Gravity.DOB
{
    public enum MailResult
    {
    }
}

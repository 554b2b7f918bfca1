namespace Gravity.DOB
{
    // No member of these is named in code; they travel as integers.
    public enum MailType
    {
    }

    public enum MailContentType
    {
    }

    public enum MailExpireType
    {
    }

    public enum MailState
    {
    }
}

namespace Gravity.DOB
{
    /// <summary>
    /// No member is named in code; the data gives the values as integers.
    /// </summary>
    public enum CharacterEnum
    {
    }
}

/// <summary>
/// Lists observer kinds, with None as the zero default and AvaterIcon as one.
/// </summary>
public enum ObserverType
{
    None              = 0,
    AvaterIcon        = 1,
}

using System;

/// <summary>
/// Day rules use the device's local clock: a new day starts at local midnight.
/// </summary>
public static class TimeUtility
{
    public static DateTime Now()
    {
        return DateTime.Now;
    }

    public static bool IsSameDay(DateTime a, DateTime b)
    {
        return a.Date == b.Date;
    }

    /// <summary>
    /// Calendar days from one date to the other: 23:59 to 00:01 the next day is one day.
    /// </summary>
    public static int DaysSpan(DateTime from, DateTime to)
    {
        return (to.Date - from.Date).Days;
    }
}

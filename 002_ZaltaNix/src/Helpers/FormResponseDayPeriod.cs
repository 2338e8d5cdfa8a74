namespace ZaltaNix.Helpers;

/// <summary>Coarse part-of-day bucket for Admin time-of-day UI (current user's local clock).</summary>
public enum FormResponseDayPeriod
{
    /// <summary>
    /// Part of the day is worked out on the current user's local clock, not UTC.
    /// </summary>
    Morning,
    Afternoon,
    Evening,
}

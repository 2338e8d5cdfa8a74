namespace ZaltaNix.Helpers;

/// <summary>
/// Relative labels for asks and recent questions.
/// </summary>
public static class HaystackRelativeTime
{
    /// <summary>
    /// A DateTime with Unspecified kind is read as UTC, not local. Future times give a negative
    /// diff and show "just now".
    /// </summary>
    public static string Format(DateTime? value, DateTime? nowUtc = null)
    {
        if (value is null)
            return string.Empty;

        var now = nowUtc ?? DateTime.UtcNow;
        var utc = value.Value.Kind == DateTimeKind.Unspecified
            ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
            : value.Value.ToUniversalTime();
        var diff = now.ToUniversalTime() - utc;

        // Example: 90s shows "1m ago", 23h59m shows "23h ago", and 8 days shows the local month
        // and day, such as "Mar 4".
        if (diff.TotalSeconds < 45)
            return "just now";
        if (diff.TotalMinutes < 60)
            return $"{Math.Max(1, (int)diff.TotalMinutes)}m ago";
        if (diff.TotalHours < 24)
            return $"{Math.Max(1, (int)diff.TotalHours)}h ago";
        if (diff.TotalDays < 7)
            return $"{Math.Max(1, (int)diff.TotalDays)}d ago";

        // The month and day use the current culture.
        return utc.ToLocalTime().ToString("MMM d");
    }
}

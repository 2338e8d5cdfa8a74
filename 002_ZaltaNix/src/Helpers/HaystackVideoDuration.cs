namespace ZaltaNix.Helpers;

public static class HaystackVideoDuration
{
    /// <summary>
    /// Whole seconds only, with fractions dropped: 3725.9 gives "1:02:05" and 59 gives "0:59".
    /// Null, zero or negative input gives null.
    /// </summary>
    public static string? Formatted(double? seconds)
    {
        if (seconds is null or <= 0)
            return null;

        var total = (int)Math.Floor(seconds.Value);
        var hours = total / 3600;
        var minutes = total % 3600 / 60;
        var secs = total % 60;

        return hours > 0
            ? $"{hours}:{minutes:00}:{secs:00}"
            : $"{minutes}:{secs:00}";
    }
}

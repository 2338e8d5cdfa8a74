namespace ZaltaNix.Models;

/// <summary>
/// Represents a sync frequency option with raw config value, display name, and visibility in Debug mode.
/// </summary>
public sealed class SyncFrequencyOption
{
    /// <summary>
    /// One row of reference data tying the enum to its stored string, label and interval.
    /// </summary>
    public SyncFrequency Frequency { get; init; }
    public string RawValue { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public bool IsDebugOnly { get; init; }
    /// <summary>
    /// Null marks manual sync, meaning no timer interval.
    /// </summary>
    public double? IntervalSeconds { get; init; } // null for Manual
}

/// <summary>
/// Static reference data for all sync frequency options.
/// </summary>
public static class SyncFrequencyExtensions
{
    /// <summary>
    /// Static reference data: all available sync frequency options in display order.
    /// </summary>
    public static IReadOnlyList<SyncFrequencyOption> AllOptions { get; } =
    [
        new SyncFrequencyOption { Frequency = SyncFrequency.FifteenSeconds, RawValue = "15s", DisplayName = "15 Seconds · Debug", IsDebugOnly = true, IntervalSeconds = 15 },
        new SyncFrequencyOption { Frequency = SyncFrequency.ThirtySeconds, RawValue = "30s", DisplayName = "30 Seconds · Debug", IsDebugOnly = true, IntervalSeconds = 30 },
        new SyncFrequencyOption { Frequency = SyncFrequency.OneMinute, RawValue = "1m", DisplayName = "1 Minute · Debug", IsDebugOnly = true, IntervalSeconds = 60 },
        new SyncFrequencyOption { Frequency = SyncFrequency.FiveMinutes, RawValue = "5m", DisplayName = "5 Minutes · Debug", IsDebugOnly = true, IntervalSeconds = 300 },
        new SyncFrequencyOption { Frequency = SyncFrequency.FifteenMinutes, RawValue = "15m", DisplayName = "Every 15 Minutes", IsDebugOnly = false, IntervalSeconds = 900 },
        new SyncFrequencyOption { Frequency = SyncFrequency.ThirtyMinutes, RawValue = "30m", DisplayName = "Every 30 Minutes", IsDebugOnly = false, IntervalSeconds = 1800 },
        new SyncFrequencyOption { Frequency = SyncFrequency.OneHour, RawValue = "1h", DisplayName = "Every Hour", IsDebugOnly = false, IntervalSeconds = 3600 },
        new SyncFrequencyOption { Frequency = SyncFrequency.TwoHours, RawValue = "2h", DisplayName = "Every 2 Hours", IsDebugOnly = false, IntervalSeconds = 7200 },
        new SyncFrequencyOption { Frequency = SyncFrequency.Manual, RawValue = "manual", DisplayName = "Manual Only", IsDebugOnly = false, IntervalSeconds = null },
    ];

    /// <summary>
    /// Converts a raw config string to the corresponding SyncFrequency enum.
    /// </summary>
    public static SyncFrequency FromRawValue(string raw)
    {
        // Empty or unknown raw values fall back to FifteenMinutes, the shortest option shown
        // outside Debug.
        if (string.IsNullOrEmpty(raw))
            return SyncFrequency.FifteenMinutes;

        // Comparison is exact and case-sensitive, so "15M" also falls back to FifteenMinutes.
        return AllOptions.FirstOrDefault(o => o.RawValue == raw)?.Frequency ?? SyncFrequency.FifteenMinutes;
    }

    /// <summary>
    /// Gets the raw configuration string for a SyncFrequency.
    /// </summary>
    public static string ToRawValue(this SyncFrequency frequency) =>
        AllOptions.First(o => o.Frequency == frequency).RawValue;

    /// <summary>
    /// Gets the display name for a SyncFrequency.
    /// </summary>
    public static string GetDisplayName(this SyncFrequency frequency) =>
        AllOptions.First(o => o.Frequency == frequency).DisplayName;

    /// <summary>
    /// Gets the interval in seconds for a SyncFrequency, or null for Manual.
    /// </summary>
    public static double? GetIntervalSeconds(this SyncFrequency frequency) =>
        AllOptions.First(o => o.Frequency == frequency).IntervalSeconds;

    /// <summary>
    /// Gets all frequency options visible for the current mode (Debug or Release).
    /// </summary>
    public static IEnumerable<SyncFrequencyOption> GetVisibleOptions(bool isDebugMode) =>
        AllOptions.Where(o => !o.IsDebugOnly || isDebugMode);
}

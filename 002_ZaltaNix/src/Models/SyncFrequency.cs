namespace ZaltaNix.Models;

/// <summary>User-picked interval between sync runs. <see cref="Manual"/> disables the background sync. Enum values double as combo-box index.</summary>
public enum SyncFrequency
{
    /// <summary>
    /// The ordinal is used as the combo-box index, so reordering or inserting members changes which
    /// option is selected.
    /// </summary>
    FifteenSeconds,
    ThirtySeconds,
    OneMinute,
    FiveMinutes,
    FifteenMinutes,
    ThirtyMinutes,
    OneHour,
    TwoHours,
    Manual,
}

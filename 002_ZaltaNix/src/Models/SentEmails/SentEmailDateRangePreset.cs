namespace ZaltaNix.Models.SentEmails;

/// <summary>Date range presets for sent-email pickers.</summary>
public enum SentEmailDateRangePreset
{
    /// <summary>
    /// Custom means the picker uses dates chosen by the user.
    /// </summary>
    Past7Days,
    Past30Days,
    Past60Days,
    ThisMonth,
    ThisYear,
    AllTime,
    Custom,
}

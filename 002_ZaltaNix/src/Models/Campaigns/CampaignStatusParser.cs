/*
 * Maps campaign status strings to CampaignStatus values and derives UI facts from a status:
 * display text, which actions are allowed, and a string key for the status chip. Parsing compares
 * against enum member names case-insensitively and returns null instead of throwing, so callers
 * must handle an unrecognised status. Send-now and cancel share the same Draft-or-Scheduled rule,
 * while delete needs Canceled.
 */
namespace ZaltaNix.Models.Campaigns;

/// <summary>
/// Parses BIZ campaign status strings by enum name.
/// </summary>
public static class CampaignStatusParser
{
    /// <summary>
    /// "sent" and "SENT" both give Sent. Null, blank or unmatched text gives null. Numeric strings
    /// such as "4" never match, because only member names are compared.
    /// </summary>
    public static CampaignStatus? TryParse(string? apiValue)
    {
        if (string.IsNullOrWhiteSpace(apiValue))
            return null;

        foreach (var status in Enum.GetValues<CampaignStatus>())
        {
            if (string.Equals(status.ToString(), apiValue, StringComparison.OrdinalIgnoreCase))
                return status;
        }

        return null;
    }

    /// <summary>
    /// Any member without an arm here falls back to its enum name.
    /// </summary>
    public static string DisplayName(CampaignStatus status) => status switch
    {
        CampaignStatus.Draft => "Draft",
        CampaignStatus.Scheduled => "Scheduled",
        CampaignStatus.Queued => "Queued",
        CampaignStatus.Sending => "Sending",
        CampaignStatus.Sent => "Sent",
        CampaignStatus.Canceled => "Canceled",
        CampaignStatus.Void => "Void",
        _ => status.ToString()
    };

    /// <summary>Draft or Scheduled — approve / send now actions.</summary>
    public static bool CanSendImmediately(CampaignStatus status) =>
        status is CampaignStatus.Draft or CampaignStatus.Scheduled;

    /// <summary>Draft or Scheduled — cancel mailing action.</summary>
    public static bool CanCancel(CampaignStatus status) =>
        status is CampaignStatus.Draft or CampaignStatus.Scheduled;

    /// <summary>Canceled only.</summary>
    public static bool CanDelete(CampaignStatus status) =>
        status == CampaignStatus.Canceled;

    /// <summary>
    /// Accepts a nullable status. Null and any unlisted value get the same key as Draft.
    /// </summary>
    public static string ChipBrushKey(CampaignStatus? status) => status switch
    {
        CampaignStatus.Sent => "MlCampaignStatusSentBrush",
        CampaignStatus.Canceled or CampaignStatus.Void => "MlCampaignStatusCanceledBrush",
        CampaignStatus.Draft => "MlCampaignStatusDraftBrush",
        CampaignStatus.Scheduled or CampaignStatus.Queued or CampaignStatus.Sending
            => "MlCampaignStatusPendingBrush",
        _ => "MlCampaignStatusDraftBrush"
    };
}

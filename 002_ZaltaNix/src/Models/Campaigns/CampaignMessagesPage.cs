using ZaltaNix.Models.SentEmails;

namespace ZaltaNix.Models.Campaigns;

/// <summary>One cursor page of campaign message log rows.</summary>
public sealed class CampaignMessagesPage
{
    /// <summary>
    /// Never null by default; an empty list means the page held no rows.
    /// </summary>
    public List<SentEmailMessageResponse> Items { get; init; } = [];

    /// <summary>
    /// Null or empty when there are no further pages.
    /// </summary>
    public string NextCursor { get; init; }

    public int? Total { get; init; }
}

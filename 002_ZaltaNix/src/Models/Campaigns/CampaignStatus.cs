namespace ZaltaNix.Models.Campaigns;

/// <summary>Lifecycle of a campaign send (server <c>status</c> string).</summary>
public enum CampaignStatus
{
    /// <summary>
    /// Mapped from the server's status string for a campaign send.
    /// </summary>
    Draft,
    Scheduled,
    Queued,
    Sending,
    Sent,
    Canceled,
    Void,
}

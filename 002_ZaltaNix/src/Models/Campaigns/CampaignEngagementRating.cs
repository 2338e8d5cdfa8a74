namespace ZaltaNix.Models.Campaigns;

/// <summary>Server-assigned engagement band for a campaign.</summary>
public enum CampaignEngagementRating
{
    /// <summary>
    /// Band is assigned by the server and only displayed here.
    /// </summary>
    Excellent,
    Good,
    Fair,
    BelowAverage,
    Poor,
}

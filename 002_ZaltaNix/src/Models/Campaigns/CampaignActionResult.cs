/*
 * Carries the JSON reply to a campaign send or cancel call: the campaign id plus optional success
 * and status flags.
 */
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Campaigns;

/// <summary>Send or cancel action on campaign routes.</summary>
public sealed class CampaignActionResult
{
    [JsonPropertyName("campaign_id")]
    public int CampaignId { get; set; }

    /// <summary>
    /// Success and the status flags are nullable, so a key missing from the reply stays null
    /// instead of reading as false.
    /// </summary>
    [JsonPropertyName("success")]
    public bool? Success { get; set; }

    [JsonPropertyName("is_canceled")]
    public bool? IsCanceled { get; set; }

    [JsonPropertyName("is_sent")]
    public bool? IsSent { get; set; }

    [JsonPropertyName("is_sending")]
    public bool? IsSending { get; set; }

    [JsonPropertyName("is_queued")]
    public bool? IsQueued { get; set; }

    [JsonPropertyName("is_scheduled")]
    public bool? IsScheduled { get; set; }
}

using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Campaigns;

/// <summary>Wraps a campaign resource in <c>{ "data": { ... } }</c>.</summary>
public sealed class CampaignEnvelope {
    [JsonPropertyName("data")]
    public CampaignResponse Data { get; set; }

    /// <summary>
    /// Returns the inner resource; null when the "data" member is absent.
    /// </summary>
    public CampaignResponse Resolve() => Data;
}

/*
 * Two JSON replies for a contact CRM sync. The start reply reports whether enrichment began, and
 * the status reply carries the state, reason, message, and start and finish times as raw strings.
 */
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Responses;

public sealed class UserContactCrmSyncStartResponse
{
    [JsonPropertyName("enriching")]
    public bool Enriching { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }
}

public sealed class UserContactCrmSyncStatusResponse
{
    [JsonPropertyName("state")]
    public string? State { get; set; }

    [JsonPropertyName("reason")]
    public string? Reason { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }

    [JsonPropertyName("started_at")]
    public string? StartedAt { get; set; }

    [JsonPropertyName("finished_at")]
    public string? FinishedAt { get; set; }
}

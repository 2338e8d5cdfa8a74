/*
 * Holds the session.status reply; Status is empty when the key is absent, and Version may stay
 * null.
 */
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Responses;

/// <summary>
/// Response from session.status endpoint.
/// </summary>
public class StatusResponse
{
    [JsonPropertyName("status")]
    public string Status { get; set; } = string.Empty;

    [JsonPropertyName("version")]
    public string? Version { get; set; }
}

using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Responses;

/// <summary>
/// One line of the JSONL log body sent to <c>/api/app/logs/bulk-upload</c>: a local log row in the
/// backend's per-entry shape. Null fields are left out of the line.
/// </summary>
public sealed class LogJsonlLine
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("uuid")]
    public string Uuid { get; set; } = string.Empty;

    [JsonPropertyName("level")]
    public string Level { get; set; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;

    /// <summary>Unix milliseconds, UTC.</summary>
    [JsonPropertyName("timestamp_ms")]
    public long TimestampMs { get; set; }

    [JsonPropertyName("category")]
    public string Category { get; set; } = string.Empty;

    [JsonPropertyName("user_id")]
    public int? UserId { get; set; }

    [JsonPropertyName("team_id")]
    public int? TeamId { get; set; }

    [JsonPropertyName("app_version")]
    public string? AppVersion { get; set; }

    [JsonPropertyName("os_version")]
    public string? OsVersion { get; set; }

    [JsonPropertyName("platform")]
    public string Platform { get; set; } = string.Empty;

    [JsonPropertyName("memory_usage_bytes")]
    public long? MemoryUsageBytes { get; set; }

    [JsonPropertyName("memory_available_bytes")]
    public long? MemoryAvailableBytes { get; set; }

    /// <summary>The stored JSON object, sent as a string.</summary>
    [JsonPropertyName("metadata")]
    public string? Metadata { get; set; }

    [JsonPropertyName("is_synced")]
    public bool IsSynced { get; set; }
}

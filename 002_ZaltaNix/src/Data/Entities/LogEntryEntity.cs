/*
 * Holds one locally stored log record together with its upload state. At construction the defaults
 * fill in a new GUID, level "info", platform "windows" and a UTC millisecond timestamp.
 */
namespace ZaltaNix.Data.Entities;

public class LogEntryEntity
{
    public int Id { get; set; }                    // local PK (autoincrement)
    /// <summary>
    /// The Uuid is assigned at construction and is separate from the autoincrement Id, so it exists
    /// before the row is saved.
    /// </summary>
    public string Uuid { get; set; } = Guid.NewGuid().ToString();
    public string Level { get; set; } = "info";    // debug/info/warning/error/critical
    public string Message { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    /// <summary>
    /// These are Unix epoch milliseconds, taken once when the object is created rather than when it
    /// is saved or synced.
    /// </summary>
    public long TimestampMs { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    public string? AppVersion { get; set; }
    public string? OsVersion { get; set; }
    public string Platform { get; set; } = "windows";
    public int? UserId { get; set; }
    public int? TeamId { get; set; }
    public int? PresentationId { get; set; }
    public string? Function { get; set; }           // CallerMemberName
    public int? DurationMs { get; set; }
    public int? RetryCount { get; set; }
    public string? Metadata { get; set; }           // JSON object
    public long? MemoryUsageBytes { get; set; }
    public long? MemoryAvailableBytes { get; set; }
    
    // Sync state
    public bool IsSynced { get; set; } = false;
    public string? SyncError { get; set; }
    public long? LastSyncAttemptMs { get; set; }
}

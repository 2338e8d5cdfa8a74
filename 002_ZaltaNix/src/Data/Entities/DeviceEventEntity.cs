/*
 * Holds one event recorded inside a device session and linked to it by SessionId; each new row
 * gets a fresh GUID Id and an EventAt of the current UTC time.
 */
namespace ZaltaNix.Data.Entities;

public class DeviceEventEntity
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string SessionId { get; set; }
    public string Category { get; set; }
    public string Action { get; set; }
    public string Method { get; set; } = string.Empty;
    public string? Uri { get; set; }
    public string? Data { get; set; }
    public string? Status { get; set; }
    public DateTime? CreatedAt { get; set; }
    /// <summary>
    /// EventAt is stamped at construction, but EventAtMs, DurationMs and SessionDurationMs all stay
    /// 0 unless they are set.
    /// </summary>
    public DateTime EventAt { get; set; } = DateTime.UtcNow;
    public int StatusCode { get; set; }
    public string? FilePath { get; set; }
    public long EventAtMs { get; set; }
    public long DurationMs { get; set; }
    public long SessionDurationMs { get; set; }
}

namespace ZaltaNix.Data.Entities;

/// <summary>
/// A presentation's localStorage item, per user and presentation. Timestamps are Unix
/// milliseconds; CreatedAt gives the key order.
/// </summary>
public class LocalStorageEntryEntity
{
    public string Uuid { get; set; } = Guid.NewGuid().ToString();
    public int UserId { get; set; }
    public int TeamId { get; set; }
    public int PresentationId { get; set; }
    public string Key { get; set; } = string.Empty;
    public string? Value { get; set; }
    public long CreatedAt { get; set; }
    public long UpdatedAt { get; set; }
}

/*
 * Stores one named per-user entry, optionally tied to a presentation, whose Data holds raw JSON
 * text; Uuid gets a fresh GUID while ServerId starts at 0.
 */
namespace ZaltaNix.Data.Entities;

public class UserStorageEntryEntity
{
    public int ServerId { get; set; }
    public string Uuid { get; set; } = Guid.NewGuid().ToString();
    public int UserId { get; set; }
    public int TeamId { get; set; }
    public int? PresentationId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Data { get; set; }  // JSON raw value
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

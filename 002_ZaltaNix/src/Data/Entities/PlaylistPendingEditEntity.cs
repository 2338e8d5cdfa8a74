namespace ZaltaNix.Data.Entities;

/// <summary>
/// A playlist change made offline and queued for the server; Payload holds the
/// <see cref="ZaltaNix.Models.PlaylistPendingEditPayload"/> as JSON.
/// </summary>
public sealed class PlaylistPendingEditEntity
{
    public int Id { get; set; }

    /// <summary>Local playlist id the edit belongs to.</summary>
    public int PlaylistId { get; set; }

    /// <summary>create, rename, copy, delete, add, remove or move.</summary>
    public string Kind { get; set; } = string.Empty;

    public string Payload { get; set; } = "{}";

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}

namespace ZaltaNix.Data.Entities;

/// <summary>
/// One playlist mirrored from the server, or created locally by the user.
/// </summary>
public sealed class PlaylistEntity
{
    public int Id { get; set; }

    /// <summary>
    /// Null for a playlist created locally and not yet known to the server.
    /// </summary>
    public int? ServerId { get; set; }

    public int  TeamId  { get; set; }

    /// <summary>
    /// Nullable so server playlists without an owning user can be stored; CreatePersonal always
    /// sets it.
    /// </summary>
    public int?   UserId   { get; set; }

    /// <summary>Sync identity; lower-cased string form of the uuid.</summary>
    public string Uuid { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to ActiveStatus, so any new row counts as active until the server says otherwise.
    /// </summary>
    public string Status { get; set; } = ActiveStatus;

    /// <summary>True for the signed-in user's own playlist — show as "My Playlist".</summary>
    public bool IsPersonal { get; set; }

    /// <summary>
    /// Null when there is no release time.
    /// </summary>
    public DateTime? ReleaseAt { get; set; }

    public DateTime? ExpiresAt { get; set; }
    /// <summary>
    /// Build a local stub for a user-created playlist; a new uuid is generated when none is given.
    /// </summary>
    public static PlaylistEntity CreatePersonal(
        int    teamId,
        int    userId,
        string name,
        string? uuid = null)
    {
        // A supplied uuid is trimmed and lower-cased so "ABC " and "abc" are the same sync
        // identity; a generated one is already lower-case in "D" form.
        string genUuid = string.IsNullOrWhiteSpace(uuid) ? Guid.NewGuid().ToString("D") : uuid.Trim().ToLowerInvariant();
        // Server-only fields such as Id and ServerId stay at their defaults until the row is saved
        // or synced.
        return new PlaylistEntity
        {
            TeamId     = teamId,
            UserId     = userId,
            Name       = name,
            Uuid       = genUuid,
            IsPersonal = true,
            Status     = ActiveStatus,
        };
    }
    /// <summary>Status value of an active playlist.</summary>
    public const string ActiveStatus = "Active";
}

namespace ZaltaNix.Data.Entities;

/// <summary>
/// One presentation inside a playlist. <see cref="OrderColumn"/> gives its position.
/// <see cref="PlaylistId"/> / <see cref="PresentationId"/> are local catalog ids.
/// </summary>
public sealed class PlaylistPresentationEntity
{
    /// <summary>
    /// Row key of the link; the same presentation may appear in several playlists.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Local playlist id, not the server id.
    /// </summary>
    public int PlaylistId { get; set; }

    /// <summary>
    /// Local presentation id.
    /// </summary>
    public int PresentationId { get; set; }

    /// <summary>Position of the presentation within the playlist.</summary>
    public int OrderColumn { get; set; }
}

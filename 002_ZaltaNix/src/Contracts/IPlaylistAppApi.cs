/*
 * Asynchronous playlist operations: list, create, rename, delete and copy playlists, and add,
 * remove or reorder the presentations inside one; every call except listing and creation addresses
 * a playlist by its UUID string, and each accepts a cancellation token.
 */
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Contracts;

/// <summary>
/// Server-backed playlists.
/// </summary>
public interface IPlaylistAppApi
{
    /// <summary>All playlists for the active team workspace.</summary>
    Task<List<PlaylistResponse>> GetPlaylistsAsync(CancellationToken cancellationToken = default);

    /// <summary>Create empty playlist for the active team.</summary>
    Task<PlaylistResponse> CreatePlaylistAsync(
        PlaylistWriteRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>Rename.</summary>
    Task RenamePlaylistAsync(
        string playlistUuid,
        PlaylistRenameRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes by UUID alone and returns no result beyond task completion.
    /// </summary>
    Task DeletePlaylistAsync(string playlistUuid, CancellationToken cancellationToken = default);

    /// <summary>
    /// Copy a playlist into a target team.
    /// </summary>
    Task<PlaylistResponse> CopyPlaylistAsync(
        string playlistUuid,
        PlaylistWriteRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The presentation to add travels in the request body, whereas removal and reordering below
    /// address it by integer presentation id.
    /// </summary>
    Task AddPlaylistPresentationAsync(
        string playlistUuid,
        PlaylistAddPresentationRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Removal needs only the playlist UUID and the presentation id, with no request body.
    /// </summary>
    Task RemovePlaylistPresentationAsync(
        string playlistUuid,
        int presentationId,
        CancellationToken cancellationToken = default);

    /// <summary>Reorder.</summary>
    Task MovePlaylistPresentationAsync(
        string playlistUuid,
        int presentationId,
        PlaylistMoveRequest request,
        CancellationToken cancellationToken = default);
}

/*
 * Exposes playlist operations through IPlaylistAppApi by forwarding each call to IZaltaNixApi.
 * Every method passes its arguments and cancellation token through unchanged. It returns the API's
 * task without awaiting it, so results and exceptions come straight from the API call.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Services;

/// <summary>Playlist CRUD via the zaltanix API (client spec §7–§8).</summary>
public sealed class PlaylistAppApi : IPlaylistAppApi
{
    /// <summary>
    /// The only dependency. No state is held here, so concurrent calls share nothing but this
    /// client.
    /// </summary>
    private readonly IZaltaNixApi _api;

    /// <summary>
    /// The constructor does no null check; a null api surfaces only on the first call.
    /// </summary>
    public PlaylistAppApi(IZaltaNixApi api) => _api = api;

    /// <summary>
    /// Nothing is cached here, so each call reaches the API.
    /// </summary>
    public Task<List<PlaylistResponse>> GetPlaylistsAsync(CancellationToken cancellationToken = default) =>
        _api.GetPlaylistsAsync(cancellationToken);

    /// <summary>
    /// Create and copy share PlaylistWriteRequest; copy additionally names the source playlist by
    /// UUID.
    /// </summary>
    public Task<PlaylistResponse> CreatePlaylistAsync(
        PlaylistWriteRequest request,
        CancellationToken cancellationToken = default) =>
        _api.CreatePlaylistAsync(request, cancellationToken);

    public Task RenamePlaylistAsync(
        string playlistUuid,
        PlaylistRenameRequest request,
        CancellationToken cancellationToken = default) =>
        _api.RenamePlaylistAsync(playlistUuid, request, cancellationToken);

    public Task DeletePlaylistAsync(string playlistUuid, CancellationToken cancellationToken = default) =>
        _api.DeletePlaylistAsync(playlistUuid, cancellationToken);

    public Task<PlaylistResponse> CopyPlaylistAsync(
        string playlistUuid,
        PlaylistWriteRequest request,
        CancellationToken cancellationToken = default) =>
        _api.CopyPlaylistAsync(playlistUuid, request, cancellationToken);

    public Task AddPlaylistPresentationAsync(
        string playlistUuid,
        PlaylistAddPresentationRequest request,
        CancellationToken cancellationToken = default) =>
        _api.AddPlaylistPresentationAsync(playlistUuid, request, cancellationToken);

    /// <summary>
    /// A presentation inside a playlist is addressed by the playlist UUID plus the integer
    /// presentation id.
    /// </summary>
    public Task RemovePlaylistPresentationAsync(
        string playlistUuid,
        int presentationId,
        CancellationToken cancellationToken = default) =>
        _api.RemovePlaylistPresentationAsync(playlistUuid, presentationId, cancellationToken);

    /// <summary>
    /// The target position travels in PlaylistMoveRequest, not in the route arguments.
    /// </summary>
    public Task MovePlaylistPresentationAsync(
        string playlistUuid,
        int presentationId,
        PlaylistMoveRequest request,
        CancellationToken cancellationToken = default) =>
        _api.MovePlaylistPresentationAsync(playlistUuid, presentationId, request, cancellationToken);
}

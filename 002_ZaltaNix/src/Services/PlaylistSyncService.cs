/*
 * Keeps the local playlist tables and the server's playlists in step, one pass at a time. A pass
 * first replays the queued local edits (PlaylistPendingEdits) to the server in the order they were
 * made. It then downloads the server's list and writes it into the local tables. For each playlist
 * whose edits all went up, it pushes the phone's presentation order back to the server. SyncAsync
 * guards passes with _running and _queued under _gateLock, and SyncIfPendingAsync runs a pass when
 * connectivity returns and edits are waiting. Each database step opens its own short-lived context
 * from the factory and works on no-tracking snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;
using Refit;

namespace ZaltaNix.Services;

public sealed class PlaylistSyncService
{
    /// <summary>
    /// Titles and bodies for playlist notifications; NameAlreadyUsed is also the last fallback of
    /// ValidationMessage.
    /// </summary>
    public const string NameNotSavedTitle = "Playlist not saved";
    public const string NameAlreadyUsed = "That playlist name is already used.";
    public const string DownloadFailedTitle = "Download Failed";
    public const string DownloadFailedBody = "Failed to download playlists.";

    private readonly IPlaylistAppApi _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ILogger<PlaylistSyncService> _logger;
    private readonly ISettingsService? _settings;
    /// <summary>
    /// The three delegates are fixed in the constructor, so the rest of the class never looks at
    /// the capability, connectivity or settings services for these checks.
    /// </summary>
    private readonly Func<CancellationToken, Task<bool>> _playlistsEnabled;
    private readonly Func<bool> _isConnected;
    private readonly Func<bool> _hasUser;
    private readonly AppNotificationService? _notifications;

    // One sync at a time over the shared playlist queue; a sync asked for while
    // one is running makes that one run again instead of doing the same work twice.
    private bool _running;
    /// <summary>
    /// Both flags are read and written only under _gateLock.
    /// </summary>
    private bool _queued;
    private readonly object _gateLock = new();

    public PlaylistSyncService(
        IPlaylistAppApi api,
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        ILogger<PlaylistSyncService> logger,
        ISettingsService? settings = null,
        ITeamCapabilitiesService? capabilities = null,
        IConnectivityService? connectivity = null,
        AppNotificationService? notifications = null,
        Func<CancellationToken, Task<bool>>? playlistsEnabled = null,
        Func<bool>? isConnected = null,
        Func<bool>? hasUser = null)
    {
        _api = api;
        _dbFactory = dbFactory;
        _logger = logger;
        _settings = settings;
        _notifications = notifications;
        // An explicit delegate wins; otherwise the team capabilities decide; with neither,
        // playlists count as enabled.
        _playlistsEnabled = playlistsEnabled ?? (capabilities != null
            ? ct => EnabledAsync(capabilities, ct)
            : _ => Task.FromResult(true));
        // With no delegate and no connectivity service the service always counts as offline, so a
        // pass ends right after the enabled check.
        _isConnected = isConnected ?? (() => connectivity?.IsConnected ?? false);
        // With no settings and no delegate there is never a user, so SyncAsync and
        // SyncIfPendingAsync return at once.
        _hasUser = hasUser ?? (() => settings?.UserId is not null);
        if (connectivity != null)
        {
            // Coming back online starts a pass only if edits are queued; see
            // OnConnectivityChanged.
            connectivity.ConnectivityChanged += OnConnectivityChanged;
        }
    }

    /// <summary>
    /// Raised after the local library was rewritten or cleared; because the awaits use
    /// ConfigureAwait(false), handlers may run off the caller's thread.
    /// </summary>
    public event EventHandler? LibraryChanged;

    /// <summary>
    /// A call that finds a pass running only sets _queued and returns at once, so its task
    /// completes before that work is done, and no failure of that work reaches it.
    /// </summary>
    public async Task SyncAsync(bool showBanner, bool reportNameValidation = true, CancellationToken cancellationToken = default)
    {
        if (!_hasUser())
        {
            return;
        }
        lock (_gateLock)
        {
            if (_running)
            {
                _queued = true;
                return;
            }
            _running = true;
        }
        try
        {
            // Runs pass after pass while requests keep arriving; cancellation between passes
            // leaves the loop, and _running is cleared below.
            while (!cancellationToken.IsCancellationRequested)
            {
                lock (_gateLock)
                {
                    // Cleared before the pass rather than after, so a request arriving during the
                    // pass survives and causes one more.
                    _queued = false;
                }
                try
                {
                    await SyncCoreAsync(showBanner, reportNameValidation, cancellationToken).ConfigureAwait(false);
                }
                // A failure while another pass is already asked for is left to
                // that pass, which the loop carries out next.
                catch (Exception) when (IsQueued())
                {
                }
                catch
                {
                    // The filter above found nothing queued, but a request may have arrived since;
                    // then the failure is again dropped in favour of the new pass.
                    lock (_gateLock)
                    {
                        if (_queued && !cancellationToken.IsCancellationRequested)
                        {
                            _queued = false;
                            continue;
                        }
                        _running = false;
                    }
                    throw;
                }
                // A rerun uses this caller's showBanner and reportNameValidation; the arguments of
                // the call that queued it are not kept.
                lock (_gateLock)
                {
                    if (_queued)
                    {
                        continue;
                    }
                    _running = false;
                }
                return;
            }
            lock (_gateLock)
            {
                _running = false;
            }
        }
        catch
        {
            // Without this, a failed pass would leave _running true, and every later SyncAsync
            // would only set _queued and return.
            lock (_gateLock)
            {
                _running = false;
            }
            throw;
        }
    }

    /// <summary>
    /// Used in an exception filter, so it takes the lock itself.
    /// </summary>
    private bool IsQueued()
    {
        lock (_gateLock)
        {
            return _queued;
        }
    }

    /// <summary>
    /// A background flush: no banner, and a rejected name is thrown to the caller as
    /// PlaylistNameRejectedException instead of being posted.
    /// </summary>
    public Task FlushAsync(CancellationToken cancellationToken = default)
        => SyncAsync(false, reportNameValidation: false, cancellationToken: cancellationToken);

    public async Task SyncIfPendingAsync(CancellationToken cancellationToken = default)
    {
        if (!_isConnected() || !_hasUser())
        {
            return;
        }
        // Only with edits waiting: a trigger with an empty queue costs nothing.
        if (!await HasPendingAsync(cancellationToken).ConfigureAwait(false))
        {
            return;
        }
        await SyncAsync(false, reportNameValidation: true, cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Going offline does nothing; going online starts a pass without awaiting it, so that pass's
    /// failure is not seen here.
    /// </summary>
    private void OnConnectivityChanged(object? sender, bool online)
    {
        if (!online)
        {
            return;
        }
        _ = SyncIfPendingAsync();
    }

    private async Task SyncCoreAsync(bool showBanner, bool reportNameValidation, CancellationToken ct)
    {
        // This check comes before the connectivity one, so a disabled team loses all local
        // playlists and unsent edits even while offline.
        if (!await _playlistsEnabled(ct).ConfigureAwait(false))
        {
            await ClearAllAsync(ct).ConfigureAwait(false);
            await ClearLibrarySyncedAsync().ConfigureAwait(false);
            LibraryChanged?.Invoke(this, EventArgs.Empty);
            return;
        }
        // Offline: nothing is sent or fetched and the queue stays as it is.
        if (!_isConnected())
        {
            return;
        }

        // Taken before sending, so playlists whose edits go up in this pass are still treated as
        // the phone's in ApplyDownloadAsync and ReconcilePhoneWinsAsync.
        var editedIds = await PendingPlaylistIdsAsync(ct).ConfigureAwait(false);

        // Send first and download after, so a pass cannot erase an edit the user
        // has made but the server has not seen yet.
        if (await SendQueueAsync(showBanner, reportNameValidation, ct).ConfigureAwait(false))
        {
            return;
        }

        List<PlaylistResponse> remote;
        try
        {
            // A null body counts as an empty list, which makes ApplyDownloadAsync delete every
            // local playlist that has no edits.
            remote = await _api.GetPlaylistsAsync(ct).ConfigureAwait(false) ?? new List<PlaylistResponse>();
        }
        catch (Exception ex) when (IsNotFound(ex))
        {
            // A server without the playlist routes has no playlists for this
            // team, so the local library is cleared.
            await ClearAllAsync(ct).ConfigureAwait(false);
            await ClearLibrarySyncedAsync().ConfigureAwait(false);
            LibraryChanged?.Invoke(this, EventArgs.Empty);
            return;
        }
        catch (Exception ex)
        {
            // Reported only when a banner was asked for; the rethrow lets the SyncAsync loop
            // decide what happens next.
            if (showBanner)
            {
                Post(DownloadFailedTitle, DownloadFailedBody);
            }
            _logger.LogWarning(ex, "Playlist list download failed");
            throw;
        }

        // Loaded after sending, since sending can set server ids and delete local playlists.
        var local = await LoadLocalAsync(ct).ConfigureAwait(false);
        await ApplyDownloadAsync(remote, editedIds, local, ct).ConfigureAwait(false);
        await ReconcilePhoneWinsAsync(remote, editedIds, local, ct).ConfigureAwait(false);
        // The synced flag is written only once a download has been applied.
        await MarkLibrarySyncedAsync(ct).ConfigureAwait(false);
        LibraryChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Returns true only when a transient error stopped the queue; otherwise false, even if some
    /// playlists were blocked and their edits left queued.
    /// </summary>
    private async Task<bool> SendQueueAsync(bool showBanner, bool reportNameValidation, CancellationToken ct)
    {
        var edits = await LoadEditsAsync(ct).ConfigureAwait(false);
        // Local playlist ids whose later edits this pass skips.
        var blocked = new HashSet<int>();

        foreach (var edit in edits)
        {
            ct.ThrowIfCancellationRequested();
            // An edit after one that will not go through waits for the next pass,
            // so the playlist reaches the server whole rather than half-done.
            if (blocked.Contains(edit.PlaylistId))
            {
                continue;
            }

            var followUp = FollowUp.None;
            try
            {
                // False means the payload lacks a required field or the kind is unknown; the edit
                // stays queued and the playlist is blocked.
                if (!await SendAsync(edit, ct).ConfigureAwait(false))
                {
                    blocked.Add(edit.PlaylistId);
                    continue;
                }
                // The edit row goes only after the server has accepted it.
                await DeleteEditAsync(edit.Id, ct).ConfigureAwait(false);
                // Nothing after a deleted playlist can reach the server.
                if (edit.Kind == "delete")
                {
                    blocked.Add(edit.PlaylistId);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            // The caller reports this message itself.
            catch (PlaylistNameRejectedException)
            {
                throw;
            }
            // A rejected add would loop forever as 403; dropping it is what
            // stops the retry.
            catch (Exception ex) when (IsRejectedAdd(ex) && edit.Kind == "add")
            {
                followUp = FollowUp.DeleteEdit;
            }
            catch (Exception ex) when (IsValidation(ex))
            {
                // Only these three kinds carry a playlist name.
                var nameEdit = edit.Kind is "create" or "rename" or "copy";
                // Only the name picker asks for an answer; anything else keeps the
                // edit queued for the next pass.
                var message = ValidationMessage(ex);
                if (!reportNameValidation && nameEdit)
                {
                    // Thrown out of the whole pass; the edit stays queued.
                    throw new PlaylistNameRejectedException(message);
                }
                // Telling the user a name was not saved from a background pass
                // nobody is looking at would be noise.
                if (showBanner || nameEdit)
                {
                    Post(NameNotSavedTitle, message);
                }
                blocked.Add(edit.PlaylistId);
            }
            catch (Exception ex) when (IsNotFound(ex) && edit.Kind == "delete")
            {
                followUp = FollowUp.DeleteEditAndPlaylist;
            }
            catch (Exception ex) when (IsTransient(ex))
            {
                _logger.LogWarning(ex, "Playlist edit {EditId} hit a transient error; leaving the queue", edit.Id);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Playlist edit {EditId} was not sent", edit.Id);
                blocked.Add(edit.PlaylistId);
            }

            // The database work chosen in the catches runs here, outside the catch blocks.
            switch (followUp)
            {
                case FollowUp.DeleteEdit:
                    // With an unreadable payload, only the edit row is removed.
                    if (ReadPayload(edit)?.PresentationId is { } rejectedId)
                    {
                        await RemovePresentationAsync(edit.PlaylistId, rejectedId, ct).ConfigureAwait(false);
                    }
                    await DeleteEditAsync(edit.Id, ct).ConfigureAwait(false);
                    break;

                case FollowUp.DeleteEditAndPlaylist:
                    await DeleteEditAsync(edit.Id, ct).ConfigureAwait(false);
                    await DeletePlaylistAsync(edit.PlaylistId, ct).ConfigureAwait(false);
                    // Blocked because the in-memory list still holds this playlist's later edits,
                    // though DeletePlaylistAsync already removed their rows.
                    blocked.Add(edit.PlaylistId);
                    break;
            }
        }

        return false;
    }

    private async Task<bool> SendAsync(PlaylistPendingEditEntity edit, CancellationToken ct)
    {
        // An empty payload fails every kind's required-field check below, so the method returns
        // false.
        var payload = ReadPayload(edit) ?? new PlaylistPendingEditPayload();
        switch (edit.Kind)
        {
            case "create":
            {
                if (string.IsNullOrWhiteSpace(payload.Name) || string.IsNullOrWhiteSpace(payload.Uuid))
                {
                    return false;
                }
                var created = await _api.CreatePlaylistAsync(
                    new PlaylistWriteRequest { Name = payload.Name, Uuid = payload.Uuid }, ct).ConfigureAwait(false);
                // Storing the server id locally lets later downloads match this playlist by uuid
                // and leave its id alone.
                await AssignServerIdAsync(edit.PlaylistId, created.Id, ct).ConfigureAwait(false);
                return true;
            }
            case "copy":
            {
                // PlaylistUuid takes precedence over SourcePlaylistUuid as the copy's source.
                var sourceUuid = payload.PlaylistUuid ?? payload.SourcePlaylistUuid;
                if (string.IsNullOrWhiteSpace(payload.Name) || string.IsNullOrWhiteSpace(payload.Uuid)
                    || string.IsNullOrWhiteSpace(sourceUuid))
                {
                    return false;
                }
                var copied = await _api.CopyPlaylistAsync(sourceUuid,
                    new PlaylistWriteRequest { Name = payload.Name, Uuid = payload.Uuid }, ct).ConfigureAwait(false);
                await AssignServerIdAsync(edit.PlaylistId, copied.Id, ct).ConfigureAwait(false);
                return true;
            }
            case "rename":
                if (string.IsNullOrWhiteSpace(payload.Name) || string.IsNullOrWhiteSpace(payload.PlaylistUuid))
                {
                    return false;
                }
                await _api.RenamePlaylistAsync(payload.PlaylistUuid,
                    new PlaylistRenameRequest { Name = payload.Name }, ct).ConfigureAwait(false);
                return true;
            case "delete":
                if (string.IsNullOrWhiteSpace(payload.PlaylistUuid))
                {
                    return false;
                }
                await _api.DeletePlaylistAsync(payload.PlaylistUuid, ct).ConfigureAwait(false);
                // After the server delete, the local playlist, its presentations and all its
                // pending edits are removed.
                await DeletePlaylistAsync(edit.PlaylistId, ct).ConfigureAwait(false);
                return true;
            case "add":
                if (string.IsNullOrWhiteSpace(payload.PlaylistUuid) || payload.PresentationId is not { } presentationAdd)
                {
                    return false;
                }
                await _api.AddPlaylistPresentationAsync(payload.PlaylistUuid,
                    new PlaylistAddPresentationRequest { PresentationId = presentationAdd }, ct).ConfigureAwait(false);
                return true;
            case "remove":
                if (string.IsNullOrWhiteSpace(payload.PlaylistUuid) || payload.PresentationId is not { } presentationRemove)
                {
                    return false;
                }
                await _api.RemovePlaylistPresentationAsync(payload.PlaylistUuid, presentationRemove, ct).ConfigureAwait(false);
                return true;
            case "move":
                if (string.IsNullOrWhiteSpace(payload.PlaylistUuid) || payload.PresentationId is not { } presentationMove
                    || payload.NewIndex is not { } newIndex)
                {
                    return false;
                }
                await _api.MovePlaylistPresentationAsync(payload.PlaylistUuid, presentationMove,
                    new PlaylistMoveRequest { NewIndex = newIndex }, ct).ConfigureAwait(false);
                return true;
            // An unknown kind is never sent, so it blocks its playlist on every pass.
            default:
                return false;
        }
    }

    private async Task ApplyDownloadAsync(
        IReadOnlyList<PlaylistResponse> remote,
        HashSet<int> editedIds,
        LocalCatalog local,
        CancellationToken ct)
    {
        // A playlist the server no longer lists goes, with its presentations;
        // a playlist with an unsent edit is kept as the phone left it.
        var remoteUuids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var playlist in remote)
        {
            // A remote entry without a uuid is skipped and never added to remoteUuids.
            if (string.IsNullOrWhiteSpace(playlist.Uuid))
            {
                continue;
            }
            remoteUuids.Add(playlist.Uuid);
            var existing = local.Find(playlist.Uuid);
            // Edited means the playlist had edits at pass start (editedIds) or still has some now
            // (PendingIds); either way its header and items are left alone.
            if (existing != null && (editedIds.Contains(existing.Id) || local.PendingIds.Contains(existing.Id)))
            {
                // An edited playlist only picks up its server id if it has none yet.
                if (existing.ServerId is not null)
                {
                    continue;
                }
                await AssignServerIdAsync(existing.Id, playlist.Id, ct).ConfigureAwait(false);
                continue;
            }

            // A new remote playlist is inserted; a known one has its header refreshed; in both
            // cases its presentations are replaced by the server's list.
            var localId = existing?.Id ?? await InsertDownloadedAsync(playlist, ct).ConfigureAwait(false);
            if (existing != null)
            {
                await UpdateHeaderAsync(existing.Id, playlist, ct).ConfigureAwait(false);
            }
            await ReplacePresentationsAsync(localId, playlist.Presentations, ct).ConfigureAwait(false);
        }

        // Walks the snapshot taken before this method, so rows inserted above are not in it and
        // are not deleted. A local playlist whose create edit is still queued is kept through
        // PendingIds.
        foreach (var playlist in local.Playlists)
        {
            if (remoteUuids.Contains(playlist.Uuid) || editedIds.Contains(playlist.Id) || local.PendingIds.Contains(playlist.Id))
            {
                continue;
            }
            await DeletePlaylistAsync(playlist.Id, ct).ConfigureAwait(false);
        }
    }

    // A playlist whose edits all went up in this pass keeps the phone's order
    // where the server's differs.
    private async Task ReconcilePhoneWinsAsync(
        IReadOnlyList<PlaylistResponse> remote,
        HashSet<int> editedIds,
        LocalCatalog local,
        CancellationToken ct)
    {
        // Keyed case-insensitively; with a repeated uuid, the later entry replaces the earlier
        // one.
        var remoteByUuid = new Dictionary<string, PlaylistResponse>(StringComparer.OrdinalIgnoreCase);
        foreach (var playlist in remote)
        {
            if (!string.IsNullOrWhiteSpace(playlist.Uuid))
            {
                remoteByUuid[playlist.Uuid] = playlist;
            }
        }

        foreach (var playlist in local.Playlists)
        {
            // Only playlists that had edits at pass start and have none left, meaning all of them
            // were sent in this pass.
            if (!editedIds.Contains(playlist.Id) || local.PendingIds.Contains(playlist.Id))
            {
                continue;
            }
            // A playlist with no presentation rows compares as an empty list; one missing from the
            // server gets an empty server list, so every local presentation is added.
            var localIds = local.Items.TryGetValue(playlist.Id, out var ids) ? ids : new List<int>();
            var serverIds = remoteByUuid.TryGetValue(playlist.Uuid, out var remotePlaylist)
                ? remotePlaylist.Presentations.Select(p => p.Id).ToList()
                : new List<int>();
            // The comparison is order-sensitive: [1,2] against [2,1] differs and is pushed.
            if (!localIds.SequenceEqual(serverIds))
            {
                await PushLocalOrderAsync(playlist.Uuid, playlist.Id, localIds, serverIds, ct).ConfigureAwait(false);
            }
        }
    }

    // The wire has no reorder call, so the phone's list goes up as the removes,
    // adds and moves that turn the server list into the phone list.
    private async Task PushLocalOrderAsync(
        string uuid,
        int localId,
        List<int> localIds,
        List<int> serverIds,
        CancellationToken ct)
    {
        var serverSet = serverIds.ToHashSet();
        var localSet = localIds.ToHashSet();
        var kept = new List<int>(localIds);
        // Removes come first; a failed call is logged and the loop goes on.
        foreach (var presentationId in serverIds.Where(id => !localSet.Contains(id)))
        {
            try
            {
                await _api.RemovePlaylistPresentationAsync(uuid, presentationId, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Playlist phone-wins remove {PresentationId} failed", presentationId);
            }
        }
        foreach (var presentationId in localIds)
        {
            if (serverSet.Contains(presentationId))
            {
                continue;
            }
            try
            {
                await _api.AddPlaylistPresentationAsync(uuid,
                    new PlaylistAddPresentationRequest { PresentationId = presentationId }, ct).ConfigureAwait(false);
            }
            // A presentation the server will not accept is dropped from the
            // phone's list as well.
            catch (Exception ex) when (IsRejectedAdd(ex))
            {
                // A rejected add leaves kept and the local rows, so the moves below never place
                // it.
                kept.RemoveAll(id => id == presentationId);
                await RemovePresentationAsync(localId, presentationId, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Playlist phone-wins add {PresentationId} failed", presentationId);
            }
        }
        var current = kept.ToHashSet();
        // target models the server list after the removes and adds, with added ids at the end.
        // Example: server [1,2,3], local [3,4,1]: 2 is removed, 4 is added, target is [1,3,4]. At
        // index 0, 3 moves to 0, giving [3,1,4]. At index 1, 4 moves to 1, giving [3,4,1]. At
        // index 2, 1 is in place, so there is no call.
        var target = serverIds.Where(current.Contains).ToList();
        target.AddRange(kept.Where(id => !serverSet.Contains(id)));
        // Each move is also applied to target, so the next index is worked out against the order
        // the server should now have.
        for (var index = 0; index < kept.Count; index++)
        {
            var presentationId = kept[index];
            var from = target.IndexOf(presentationId);
            if (from < 0 || from == index)
            {
                continue;
            }
            target.RemoveAt(from);
            // Clamped so the insert index never passes the end of the shortened list.
            var to = Math.Min(index, target.Count);
            target.Insert(to, presentationId);
            try
            {
                await _api.MovePlaylistPresentationAsync(uuid, presentationId,
                    new PlaylistMoveRequest { NewIndex = to }, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Playlist phone-wins move {PresentationId} failed", presentationId);
            }
        }
    }

    // --- Database ---

    private async Task<List<PlaylistPendingEditEntity>> LoadEditsAsync(CancellationToken ct)
    {
        // Edits are replayed oldest first; Id breaks ties between equal timestamps so the order is
        // stable.
        await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
        return await db.PlaylistPendingEdits.AsNoTracking()
            .OrderBy(e => e.CreatedAt)
            .ThenBy(e => e.Id)
            .ToListAsync(ct).ConfigureAwait(false);
    }

    private async Task<HashSet<int>> PendingPlaylistIdsAsync(CancellationToken ct)
    {
        // Loads the whole catalog but keeps only the ids of playlists with queued edits.
        var local = await LoadLocalAsync(ct).ConfigureAwait(false);
        return local.PendingIds;
    }

    private async Task<LocalCatalog> LoadLocalAsync(CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
        var playlists = await db.Playlists.AsNoTracking().ToListAsync(ct).ConfigureAwait(false);
        var pendingIds = await db.PlaylistPendingEdits.AsNoTracking()
            .Select(e => e.PlaylistId).ToListAsync(ct).ConfigureAwait(false);
        var presentations = await db.PlaylistPresentations.AsNoTracking()
            .OrderBy(p => p.PlaylistId).ThenBy(p => p.OrderColumn).ThenBy(p => p.Id)
            .ToListAsync(ct).ConfigureAwait(false);

        // Each list follows the query order, so it holds presentation ids by OrderColumn;
        // playlists with no rows get no entry.
        var items = new Dictionary<int, List<int>>();
        foreach (var presentation in presentations)
        {
            if (!items.TryGetValue(presentation.PlaylistId, out var ids))
            {
                ids = new List<int>();
                items[presentation.PlaylistId] = ids;
            }
            ids.Add(presentation.PresentationId);
        }

        return new LocalCatalog(playlists, pendingIds.ToHashSet(), items);
    }

    private async Task<bool> HasPendingAsync(CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // True if any edit is queued, for any playlist.
        return await db.PlaylistPendingEdits.AnyAsync(ct).ConfigureAwait(false);
    }

    private async Task<int> InsertDownloadedAsync(PlaylistResponse remote, CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
        var entity = new PlaylistEntity
        {
            ServerId = remote.Id,
            Uuid = remote.Uuid,
            TeamId = remote.TeamId,
            UserId = remote.UserId,
            Name = remote.Name,
            IsPersonal = remote.IsPersonal,
            Status = string.IsNullOrEmpty(remote.Status) ? "Active" : remote.Status,
            ReleaseAt = remote.ReleaseAt,
            ExpiresAt = remote.ExpiresAt,
        };
        db.Playlists.Add(entity);
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
        // The generated local Id is available once SaveChangesAsync has run.
        return entity.Id;
    }

    private async Task UpdateHeaderAsync(int localId, PlaylistResponse remote, CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
        var entity = await db.Playlists.FirstOrDefaultAsync(p => p.Id == localId, ct).ConfigureAwait(false);
        // A row deleted in the meantime is skipped without error.
        if (entity is null)
        {
            return;
        }
        entity.ServerId = remote.Id;
        entity.Name = remote.Name;
        // An empty server status is stored as "Active", as on insert.
        entity.Status = string.IsNullOrEmpty(remote.Status) ? "Active" : remote.Status;
        entity.TeamId = remote.TeamId;
        entity.UserId = remote.UserId;
        entity.IsPersonal = remote.IsPersonal;
        entity.ReleaseAt = remote.ReleaseAt;
        entity.ExpiresAt = remote.ExpiresAt;
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
    }

    private async Task AssignServerIdAsync(int localId, int serverId, CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
        var entity = await db.Playlists.FirstOrDefaultAsync(p => p.Id == localId, ct).ConfigureAwait(false);
        if (entity is null)
        {
            return;
        }
        entity.ServerId = serverId;
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
    }

    /// <summary>Replaces a playlist's presentations with the server's list, in its order.</summary>
    private async Task ReplacePresentationsAsync(int playlistId, IReadOnlyList<PlaylistPresentationRef> ordered, CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // ExecuteDeleteAsync runs at once in the database, before SaveChangesAsync writes the
        // tracked inserts.
        await db.PlaylistPresentations.Where(p => p.PlaylistId == playlistId).ExecuteDeleteAsync(ct).ConfigureAwait(false);
        for (var index = 0; index < ordered.Count; index++)
        {
            db.PlaylistPresentations.Add(new PlaylistPresentationEntity
            {
                PlaylistId = playlistId,
                PresentationId = ordered[index].Id,
                OrderColumn = index,
            });
        }
        await db.SaveChangesAsync(ct).ConfigureAwait(false);
    }

    private async Task RemovePresentationAsync(int playlistId, int presentationId, CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Removes every row of that presentation in that playlist.
        await db.PlaylistPresentations
            .Where(p => p.PlaylistId == playlistId && p.PresentationId == presentationId)
            .ExecuteDeleteAsync(ct).ConfigureAwait(false);
    }

    private async Task DeleteEditAsync(int editId, CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
        await db.PlaylistPendingEdits.Where(e => e.Id == editId).ExecuteDeleteAsync(ct).ConfigureAwait(false);
    }

    private async Task DeletePlaylistAsync(int playlistId, CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Pending edits and presentations of the playlist are removed before the playlist row
        // itself.
        await db.PlaylistPendingEdits.Where(e => e.PlaylistId == playlistId).ExecuteDeleteAsync(ct).ConfigureAwait(false);
        await db.PlaylistPresentations.Where(p => p.PlaylistId == playlistId).ExecuteDeleteAsync(ct).ConfigureAwait(false);
        await db.Playlists.Where(p => p.Id == playlistId).ExecuteDeleteAsync(ct).ConfigureAwait(false);
    }

    // Records the team whose playlist library has been downloaded.
    private async Task MarkLibrarySyncedAsync(CancellationToken ct)
    {
        if (_settings is null)
        {
            return;
        }
        var teamId = await CurrentTeamIdAsync(ct).ConfigureAwait(false);
        // With no team known, the flag is left unwritten.
        if (teamId <= 0)
        {
            return;
        }
        try
        {
            await _settings.SetValueAsync("playlist_library_synced_team_id", teamId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Logged rather than thrown, so a finished download is not turned into a failed pass.
            _logger.LogWarning(ex, "Playlist library synced flag was not saved");
        }
    }

    private async Task ClearLibrarySyncedAsync()
    {
        if (_settings is null)
        {
            return;
        }
        try
        {
            await _settings.RemoveAsync("playlist_library_synced_team_id").ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Playlist library synced flag was not cleared");
        }
    }

    private async Task<int> CurrentTeamIdAsync(CancellationToken ct)
    {
        // The user's team from the Users table wins when it is positive; otherwise the settings'
        // TeamId is used, and 0 if there is none.
        if (_settings?.UserId is { } userId)
        {
            await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
            var teamId = await db.Users.AsNoTracking()
                .Where(u => u.Id == userId)
                .Select(u => u.TeamId)
                .FirstOrDefaultAsync(ct).ConfigureAwait(false);
            if (teamId is { } id && id > 0)
            {
                return id;
            }
        }
        return _settings?.TeamId ?? 0;
    }

    private async Task ClearAllAsync(CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
        // Deletes every row of the three tables, with no filter by team or user.
        await db.PlaylistPendingEdits.ExecuteDeleteAsync(ct).ConfigureAwait(false);
        await db.PlaylistPresentations.ExecuteDeleteAsync(ct).ConfigureAwait(false);
        await db.Playlists.ExecuteDeleteAsync(ct).ConfigureAwait(false);
    }

    // --- Notifications ---

    private void Post(string title, string body)
    {
        // With no notification service, the message is dropped.
        _notifications?.Add(new AppNotificationData
        {
            Title = title,
            Body = body,
            Category = "playlist",
        });
    }

    /// <summary>
    /// Property names match case-insensitively; the null-ignore setting affects only writing, while
    /// these options are used here only for reading.
    /// </summary>
    private static readonly JsonSerializerOptions PayloadJson = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };

    private static PlaylistPendingEditPayload? ReadPayload(PlaylistPendingEditEntity edit)
    {
        // A blank or malformed payload gives null, which SendAsync treats as an empty payload.
        if (string.IsNullOrWhiteSpace(edit.Payload))
        {
            return null;
        }
        try
        {
            return JsonSerializer.Deserialize<PlaylistPendingEditPayload>(edit.Payload, PayloadJson);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string ValidationMessage(Exception exception)
    {
        // A non-API exception has no content to read.
        var content = exception is ApiException api ? api.Content : null;
        var read = ApiValidationMessages.ReadField(content, "name");
        if (!string.IsNullOrWhiteSpace(read.Field))
        {
            return read.Field;
        }
        // Failing that, the first message that names another field.
        if (read.Others.Count > 0 && !string.IsNullOrWhiteSpace(read.Others[0]))
        {
            return read.Others[0];
        }
        // With nothing readable in the response, the message falls back to the name-taken text.
        return NameAlreadyUsed;
    }

    private static bool IsNotFound(Exception? exception)
        => exception is ApiException api && api.StatusCode == HttpStatusCode.NotFound;

    private static bool IsValidation(Exception exception)
        => exception is ApiException api && api.StatusCode == HttpStatusCode.UnprocessableEntity;

    /// <summary>
    /// True for 403, 404 or 422.
    /// </summary>
    private static bool IsRejectedAdd(Exception exception)
        => exception is ApiException api && api.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.NotFound
            || IsValidation(exception);

    /// <summary>
    /// Transport failures, client timeouts, status 0, 5xx and 408 count as transient and end the
    /// send loop for this pass.
    /// </summary>
    private static bool IsTransient(Exception exception)
        => exception is HttpRequestException or TaskCanceledException
            || exception is ApiException api
                && ((int)api.StatusCode == 0 || (int)api.StatusCode >= 500
                    || api.StatusCode == HttpStatusCode.RequestTimeout);

    /// <summary>
    /// Reads the team's PlaylistsEnabled capability for the default enabled check.
    /// </summary>
    private static async Task<bool> EnabledAsync(ITeamCapabilitiesService capabilities, CancellationToken ct)
        => (await capabilities.GetAsync(ct).ConfigureAwait(false)).PlaylistsEnabled;

    /// <summary>
    /// The follow-up work chosen in a SendQueueAsync catch and carried out after it.
    /// </summary>
    private enum FollowUp
    {
        None,
        DeleteEdit,
        DeleteEditAndPlaylist,
    }

    /// <summary>
    /// A no-tracking snapshot of the local tables: Playlists, the local ids with queued edits
    /// (PendingIds), and each playlist's presentation ids in order (Items).
    /// </summary>
    private sealed class LocalCatalog
    {
        public LocalCatalog(
            List<PlaylistEntity> playlists,
            HashSet<int> pendingIds,
            Dictionary<int, List<int>> items)
        {
            Playlists = playlists;
            PendingIds = pendingIds;
            Items = items;
        }

        public List<PlaylistEntity> Playlists { get; }

        public HashSet<int> PendingIds { get; }

        public Dictionary<int, List<int>> Items { get; }

        /// <summary>
        /// Returns the first playlist whose uuid matches, ignoring case.
        /// </summary>
        public PlaylistEntity? Find(string uuid)
            => Playlists.FirstOrDefault(p => string.Equals(p.Uuid, uuid, StringComparison.OrdinalIgnoreCase));
    }
}

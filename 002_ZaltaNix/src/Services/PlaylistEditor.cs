/*
 * Edits personal playlists in the local database and queues each change as a pending-edit row
 * whose JSON payload describes it. Every mutating method opens its own context and transaction.
 * Apart from create, each first loads the playlist through RequirePersonalAsync, then applies the
 * local change, appends a pending edit, saves and commits, so a local change and its queued edit
 * are stored together or not at all. Failures are thrown as PlaylistEditException, pairing a
 * PlaylistEditCode with one of the message constants. Two read-only methods build picker rows: one
 * shows which of the current user's playlists hold a presentation, the other lists presentations
 * that can still be added.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;

namespace ZaltaNix.Services;

public sealed class PlaylistEditor
{
    public const string TeamNotEditable = "Team playlists cannot be edited.";
    public const string AlreadyInPlaylist = "That presentation is already in this playlist.";
    public const string NotInPlaylist = "That presentation is not in this playlist.";
    public const string PlaylistGone = "That playlist is no longer on this device.";
    public const string EmptyName = "Enter a name.";

    /// <summary>
    /// Shared by Read and Write so payloads round-trip. Reading ignores property-name case, and
    /// writing drops null properties, so a stored payload holds only the fields its edit set.
    /// </summary>
    private static readonly JsonSerializerOptions PayloadJson = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };

    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ISettingsService _settings;

    public PlaylistEditor(IDbContextFactory<ZaltaNixDbContext> dbFactory, ISettingsService settings)
    {
        _dbFactory = dbFactory;
        _settings = settings;
    }

    /// <summary>
    /// The current user is resolved before this method's own context is opened; the one-argument
    /// CurrentUserAsync opens and disposes a separate context for that lookup.
    /// </summary>
    public async Task<PlaylistEntity> CreateAsync(string name, CancellationToken ct = default)
    {
        var trimmed = RequireName(name);
        var (teamId, userId) = await CurrentUserAsync(ct);
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);

        var playlist = PlaylistEntity.CreatePersonal(teamId, userId, trimmed);
        db.Playlists.Add(playlist);
        // The first save assigns playlist.Id, which the pending edit needs as its PlaylistId. Both
        // saves share one transaction, so if the second fails the new playlist is rolled back too.
        await db.SaveChangesAsync(ct);
        db.PlaylistPendingEdits.Add(Edit(playlist.Id, "create", new PlaylistPendingEditPayload { Name = trimmed, Uuid = playlist.Uuid }));
        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
        return playlist;
    }

    public async Task RenameAsync(int localId, string name, CancellationToken ct = default)
    {
        var trimmed = RequireName(name);
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);

        var playlist = await RequirePersonalAsync(db, localId, ct);
        playlist.Name = trimmed;

        // Rename is folded into any queued create, rename or copy edit for this playlist by
        // rewriting its payload Name. For example, a queued create with Name "A" followed by a
        // rename to "B" leaves one create row saying "B" and no rename row. Every matching row is
        // rewritten, and rows whose payload cannot be parsed are skipped.
        var queued = await db.PlaylistPendingEdits
            .Where(e => e.PlaylistId == localId)
            .ToListAsync(ct);
        var folded = false;
        foreach (var edit in queued)
        {
            if (edit.Kind is not ("create" or "rename" or "copy"))
            {
                continue;
            }
            var payload = Read(edit);
            if (payload is null)
            {
                continue;
            }
            payload.Name = trimmed;
            edit.Payload = Write(payload);
            folded = true;
        }
        // A new rename row is queued only when no existing row took the new name.
        if (!folded)
        {
            db.PlaylistPendingEdits.Add(Edit(localId, "rename", new PlaylistPendingEditPayload { Name = trimmed, PlaylistUuid = playlist.Uuid }));
        }

        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    public async Task<PlaylistEntity> CopyAsync(int sourceLocalId, string name, CancellationToken ct = default)
    {
        var trimmed = RequireName(name);
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);

        var source = await RequirePersonalAsync(db, sourceLocalId, ct);
        // The copy belongs to the source playlist's own team and user, not to the settings user. A
        // source with no positive UserId is reported as gone.
        if (source.UserId is not { } userId || userId <= 0)
        {
            throw Fail(PlaylistEditCode.PlaylistGone, PlaylistGone);
        }

        var copy = PlaylistEntity.CreatePersonal(source.TeamId, userId, trimmed);
        db.Playlists.Add(copy);
        // This save gives the copy an Id before its entries reference it.
        await db.SaveChangesAsync(ct);

        // Entries are read without tracking and re-added with their OrderColumn values unchanged,
        // so gaps or ties in the source order carry over into the copy.
        var entries = await db.PlaylistPresentations.AsNoTracking()
            .Where(p => p.PlaylistId == sourceLocalId)
            .OrderBy(p => p.OrderColumn).ThenBy(p => p.Id)
            .ToListAsync(ct);
        foreach (var entry in entries)
        {
            db.PlaylistPresentations.Add(new PlaylistPresentationEntity
            {
                PlaylistId = copy.Id,
                PresentationId = entry.PresentationId,
                OrderColumn = entry.OrderColumn,
            });
        }

        // The source UUID is written to both SourcePlaylistUuid and PlaylistUuid, while Uuid
        // carries the new copy's UUID.
        db.PlaylistPendingEdits.Add(Edit(copy.Id, "copy",
            new PlaylistPendingEditPayload { Name = trimmed, Uuid = copy.Uuid, SourcePlaylistUuid = source.Uuid, PlaylistUuid = source.Uuid }));
        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
        return copy;
    }

    public async Task DeleteAsync(int localId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);

        var playlist = await RequirePersonalAsync(db, localId, ct);
        // ExecuteDeleteAsync runs at once in the database, outside the change tracker, but inside
        // the open transaction, so it is undone if the later save or commit fails.
        await db.PlaylistPresentations
            .Where(p => p.PlaylistId == localId)
            .ExecuteDeleteAsync(ct);
        db.Playlists.Remove(playlist);
        // The edit keeps the local id even though the playlist row is being removed; the payload's
        // UUID is what identifies the playlist.
        db.PlaylistPendingEdits.Add(Edit(localId, "delete", new PlaylistPendingEditPayload { PlaylistUuid = playlist.Uuid }));
        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    public async Task AddAsync(int localId, int presentationId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);

        var playlist = await RequirePersonalAsync(db, localId, ct);
        if (await db.PlaylistPresentations.AnyAsync(p => p.PlaylistId == localId && p.PresentationId == presentationId, ct))
        {
            throw Fail(PlaylistEditCode.AlreadyInPlaylist, AlreadyInPlaylist);
        }

        // The new entry goes last, with OrderColumn equal to the current entry count. For example,
        // entries ordered 0, 1, 2 give the new one 3.
        var count = await db.PlaylistPresentations.CountAsync(p => p.PlaylistId == localId, ct);
        db.PlaylistPresentations.Add(new PlaylistPresentationEntity { PlaylistId = localId, PresentationId = presentationId, OrderColumn = count });
        db.PlaylistPendingEdits.Add(Edit(localId, "add",
            new PlaylistPendingEditPayload { PlaylistUuid = playlist.Uuid, PresentationId = presentationId }));
        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    public async Task RemoveAsync(int localId, int presentationId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);

        var playlist = await RequirePersonalAsync(db, localId, ct);
        // The delete is immediate and counts the affected rows. When the count is zero the method
        // throws before commit, and disposing the transaction discards it. Remaining entries keep
        // their OrderColumn values, gap included.
        var removed = await db.PlaylistPresentations
            .Where(p => p.PlaylistId == localId && p.PresentationId == presentationId)
            .ExecuteDeleteAsync(ct);
        if (removed == 0)
        {
            throw Fail(PlaylistEditCode.NotInPlaylist, NotInPlaylist);
        }

        db.PlaylistPendingEdits.Add(Edit(localId, "remove",
            new PlaylistPendingEditPayload { PlaylistUuid = playlist.Uuid, PresentationId = presentationId }));
        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    public async Task MoveAsync(int localId, int presentationId, int newIndex, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);

        var playlist = await RequirePersonalAsync(db, localId, ct);
        var entries = await db.PlaylistPresentations
            .Where(p => p.PlaylistId == localId)
            .OrderBy(p => p.OrderColumn).ThenBy(p => p.Id)
            .ToListAsync(ct);

        // Finds the presentation's position in the ordering by OrderColumn then Id, taking the
        // first match.
        var from = -1;
        for (var i = 0; i < entries.Count; i++)
        {
            if (entries[i].PresentationId != presentationId)
            {
                continue;
            }
            from = i;
            break;
        }
        if (from < 0)
        {
            throw Fail(PlaylistEditCode.NotInPlaylist, NotInPlaylist);
        }

        // A move happens only for an in-range index that differs from the current one. For
        // example, [A, B, C] with C moved to 0 becomes [C, A, B], numbered 0, 1, 2. Any other
        // index leaves the order as it is.
        if (newIndex >= 0 && newIndex < entries.Count && newIndex != from)
        {
            var moved = entries[from];
            entries.RemoveAt(from);
            entries.Insert(newIndex, moved);
            for (var i = 0; i < entries.Count; i++)
            {
                entries[i].OrderColumn = i;
            }
        }
        else
        {
            // Even without a move, the entries are renumbered 0 to n-1, which closes gaps and
            // breaks ties by Id.
            for (var i = 0; i < entries.Count; i++)
            {
                entries[i].OrderColumn = i;
            }
        }

        // The requested newIndex is queued as given, even when it was out of range and nothing
        // moved.
        db.PlaylistPendingEdits.Add(Edit(localId, "move",
            new PlaylistPendingEditPayload { PlaylistUuid = playlist.Uuid, PresentationId = presentationId, NewIndex = newIndex }));
        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    /// <summary>
    /// Every personal playlist of the current user, flagged by whether this presentation is in it.
    /// </summary>
    public async Task<List<PlaylistMembershipRow>> MembershipAsync(int presentationId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // The user lookup and the queries share this one context.
        var (teamId, userId) = await CurrentUserAsync(db, ct);
        var playlists = await db.Playlists.AsNoTracking()
            .Where(p => p.IsPersonal && p.TeamId == teamId && p.UserId == userId)
            .Select(p => new { p.Id, p.Name })
            .ToListAsync(ct);
        var ids = playlists.Select(p => p.Id).ToList();
        // The membership query is skipped when the user has no personal playlists. A HashSet gives
        // constant-time lookups while the rows are built.
        var memberOf = (ids.Count == 0
            ? new List<int>()
            : await db.PlaylistPresentations.AsNoTracking()
                .Where(p => ids.Contains(p.PlaylistId) && p.PresentationId == presentationId)
                .Select(p => p.PlaylistId)
                .ToListAsync(ct))
            .ToHashSet();
        var rows = playlists.Select(p => new PlaylistMembershipRow(p.Id, PlaylistFolderIdentity.DisplayName(p.Name), memberOf.Contains(p.Id))).ToList();
        // Rows are sorted by display name with the localized comparer, and equal names are ordered
        // by LocalId so the order stays stable.
        rows.Sort((a, b) =>
        {
            var byName = LocalizedStandardComparer.Instance.Compare(a.Name, b.Name);
            return byName != 0 ? byName : a.LocalId.CompareTo(b.LocalId);
        });
        return rows;
    }

    /// <summary>
    /// Presentations not already in this personal playlist and not expired, for the "Add presentation" picker.
    /// </summary>
    public async Task<List<PlaylistAddRow>> AddablePresentationsAsync(int localId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // The result is discarded; the call only throws when the playlist is missing or belongs to
        // a team.
        await RequirePersonalAsync(db, localId, ct);
        var inPlaylist = (await db.PlaylistPresentations.AsNoTracking()
            .Where(p => p.PlaylistId == localId)
            .Select(p => p.PresentationId)
            .ToListAsync(ct))
            .ToHashSet();
        var now = DateTime.UtcNow;
        // A null ExpiresAt means the presentation never expires. One expiring exactly at now
        // counts as expired.
        var cached = await db.Presentations.AsNoTracking()
            .Where(p => p.ExpiresAt == null || p.ExpiresAt > now)
            .Select(p => new { p.Id, p.Name, p.Installed })
            .ToListAsync(ct);

        var rows = new List<PlaylistAddRow>(cached.Count);
        foreach (var p in cached)
        {
            if (inPlaylist.Contains(p.Id))
            {
                continue;
            }
            // A blank presentation name is shown as "Playlist".
            rows.Add(new PlaylistAddRow(p.Id, string.IsNullOrWhiteSpace(p.Name) ? "Playlist" : p.Name, p.Installed));
        }
        rows.Sort((a, b) =>
        {
            var byName = LocalizedStandardComparer.Instance.Compare(a.Name, b.Name);
            return byName != 0 ? byName : a.Id.CompareTo(b.Id);
        });
        return rows;
    }

    /// <summary>The caller's team and user from the settings or the local cache. Throws when not signed in.</summary>
    private async Task<(int TeamId, int UserId)> CurrentUserAsync(CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        return await CurrentUserAsync(db, ct);
    }

    /// <summary>
    /// The settings must hold a positive UserId. A positive settings TeamId is used directly;
    /// otherwise the team comes from the cached Users row. A missing user, or a non-positive value
    /// from either source, throws with the PlaylistGone code.
    /// </summary>
    private async Task<(int TeamId, int UserId)> CurrentUserAsync(ZaltaNixDbContext db, CancellationToken ct)
    {
        if (_settings.UserId is not { } userId || userId <= 0)
        {
            throw Fail(PlaylistEditCode.PlaylistGone, PlaylistGone);
        }
        if (_settings.TeamId is { } teamId && teamId > 0)
        {
            return (teamId, userId);
        }
        var cachedTeam = await db.Users.AsNoTracking().Where(u => u.Id == userId).Select(u => (int?)u.TeamId).FirstOrDefaultAsync(ct);
        if (cachedTeam is not { } cached || cached <= 0)
        {
            throw Fail(PlaylistEditCode.PlaylistGone, PlaylistGone);
        }
        return (cached, userId);
    }

    /// <summary>
    /// The playlist is loaded with tracking so callers can change or remove it and save through the
    /// same context.
    /// </summary>
    private static async Task<PlaylistEntity> RequirePersonalAsync(ZaltaNixDbContext db, int localId, CancellationToken ct)
    {
        var playlist = await db.Playlists.FirstOrDefaultAsync(p => p.Id == localId, ct);
        if (playlist is null)
        {
            throw Fail(PlaylistEditCode.PlaylistGone, PlaylistGone);
        }
        if (!playlist.IsPersonal)
        {
            throw Fail(PlaylistEditCode.TeamNotEditable, TeamNotEditable);
        }
        return playlist;
    }

    private static string RequireName(string name)
    {
        // Surrounding whitespace is removed before storing, so an all-whitespace name is rejected
        // as empty.
        var trimmed = name.Trim();
        if (trimmed.Length == 0)
        {
            throw Fail(PlaylistEditCode.EmptyName, EmptyName);
        }
        return trimmed;
    }

    private static PlaylistEditException Fail(PlaylistEditCode code, string message) => new(code, message);

    /// <summary>
    /// CreatedAt is stamped in UTC when the edit is built, not when it is saved.
    /// </summary>
    private static PlaylistPendingEditEntity Edit(int playlistId, string kind, PlaylistPendingEditPayload payload) => new()
    {
        PlaylistId = playlistId,
        Kind = kind,
        Payload = Write(payload),
        CreatedAt = DateTime.UtcNow,
    };

    /// <summary>
    /// Malformed JSON gives null instead of throwing, which lets rename folding skip that row. A
    /// payload holding the JSON literal null also gives null.
    /// </summary>
    private static PlaylistPendingEditPayload? Read(PlaylistPendingEditEntity edit)
    {
        try
        {
            return JsonSerializer.Deserialize<PlaylistPendingEditPayload>(edit.Payload, PayloadJson);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string Write(PlaylistPendingEditPayload payload) => JsonSerializer.Serialize(payload, PayloadJson);
}

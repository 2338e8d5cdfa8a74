/*
 * Keeps a local Entity Framework copy of the presentation catalogue, folders, labels, products,
 * playlists and the signed-in user in step with the remote API, and answers the app's read queries
 * from that copy. Each read opens its own short-lived context from the factory, queries without
 * tracking, usually drops presentations whose ExpiresAt has passed, and runs the rows through
 * EnsureValidFields before returning them. Folder and bookmark edits call the API first and then
 * mirror the change locally. SyncAllDataAsync runs one full sync at a time: the user first, then
 * labels, folders and products in parallel, then presentations, bookmarks and playlists, and
 * finally background search and event work. The events and the two sync properties let other code
 * react to each stage and to the outcome.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Helpers.OpenTelemetry;
using ZaltaNix.Models.Responses;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using DateTime = System.DateTime;
using Exception = System.Exception;
using ZaltaNix.Models.Requests;
using System.Collections.Generic;
using ZaltaNix.Helpers;
using Database = ZaltaNix.Data.ZaltaNixDbContext;
using EntityFolder = ZaltaNix.Data.Entities.FolderEntity;
using EntityLabel = ZaltaNix.Data.Entities.LabelEntity;
using EntityPresentation = ZaltaNix.Data.Entities.PresentationEntity;
using EntityPresentationFile = ZaltaNix.Data.Entities.PresentationFileEntity;

namespace ZaltaNix.Services;

/// <summary>
/// Every method creates and disposes its own DbContext from the factory, so no context is shared
/// between calls; this is what lets the label, folder and product syncs run in parallel, since a
/// single DbContext may not be used concurrently.
/// </summary>
public sealed class PresentationDataService : IPresentationCatalogQueries
{
    private readonly Contracts.Api.IZaltaNixApi _api;
    private readonly Contracts.ISettingsService _settings;
    /// <summary>
    /// The source of every DbContext in this class; contexts are awaited-disposed at the end of
    /// each method, so any entities that are returned are detached.
    /// </summary>
    private readonly IDbContextFactory<Database> _dbFactory;
    private readonly ILogger<PresentationDataService> _logger;
    private readonly SearchService _searchService;
    private readonly LogEnvironmentContext _logEnv;
    private readonly EventDataService _eventDataService;
    private readonly TeamLocalDataWipeService _teamWipe;
    private readonly MailcoachDomainSyncService _mailcoach;
    /// <summary>
    /// These three services are optional constructor arguments that default to null; every place
    /// that uses one checks for null first and skips that step when it is absent.
    /// </summary>
    private readonly UserContactSearchFilterService? _savedFilters;
    private readonly ContactSalutationService? _salutations;
    private readonly PlaylistSyncService? _playlists;
    /// <summary>
    /// Single-flight gate around SyncAllDataCoreAsync; IsSyncInProgress reads its in-flight state.
    /// </summary>
    private readonly SingleFlightTask<bool> _syncFlight = new();

    public PresentationDataService(
        Contracts.Api.IZaltaNixApi api,
        Contracts.ISettingsService settings,
        IDbContextFactory<Database> dbFactory,
        ILogger<PresentationDataService> logger,
        SearchService searchService,
        LogEnvironmentContext logEnv,
        EventDataService eventDataService,
        TeamLocalDataWipeService teamWipe,
        MailcoachDomainSyncService mailcoach,
        UserContactSearchFilterService? savedFilters = null,
        ContactSalutationService? salutations = null,
        PlaylistSyncService? playlists = null)
    {
        _api = api;
        _settings = settings;
        _dbFactory = dbFactory;
        _logger = logger;
        _searchService = searchService;
        _logEnv = logEnv;
        _eventDataService = eventDataService;
        _teamWipe = teamWipe;
        _mailcoach = mailcoach;
        _savedFilters = savedFilters;
        _salutations = salutations;
        _playlists = playlists;
    }

    /// <summary>
    /// Set to true only at the end of a full sync that reached the success path; ResetSyncFlag and
    /// a detected team change set it back to false.
    /// </summary>
    public bool HasSyncedThisSession { get; private set; }
    /// <summary>
    /// Cleared at the start of every core sync run and set only when an exception escapes the sync;
    /// a run that returns false because the presentations phase failed leaves it null.
    /// </summary>
    public Exception? LastSyncFailure { get; private set; }

    public bool IsSyncInProgress => _syncFlight.IsInFlight;

    /// <summary>
    /// Makes callers that check HasSyncedThisSession treat the session as not synced yet;
    /// SyncUserAsync calls it when the user's team has changed.
    /// </summary>
    public void ResetSyncFlag()
    {
        HasSyncedThisSession = false;
    }

    public void ClearChangeTracker()
    {
    }

    /// <summary>
    /// SyncStarted and DataSynced are invoked directly on whichever thread runs the sync, not
    /// marshalled through NotifyUi, so UI handlers must dispatch themselves.
    /// </summary>
    public event EventHandler? SyncStarted;
    public event EventHandler? DataSynced;
    public event EventHandler<TeamChangedEventArgs>? TeamChanged;

    /// <summary>
    /// Runs the action inline when there is no WPF application dispatcher or when the caller is
    /// already on the dispatcher thread; otherwise it queues the action with BeginInvoke and
    /// returns without waiting, so the sync thread never blocks on the UI.
    /// </summary>
    private static void NotifyUi(Action action)
    {
        Dispatcher? d = System.Windows.Application.Current?.Dispatcher;
        if (d is null || d.CheckAccess())
        {
            action();
        }
        else
        {
            _ = d.BeginInvoke(action);
        }
    }

    /// <summary>
    /// Flips the flag on the caller's object before the API call so anything bound to it sees the
    /// new state at once, then writes the new value to the local row. Any exception from the API or
    /// the database puts the caller's flag back to its original value and returns false.
    /// </summary>
    public async Task<bool> ToggleBookmarkAsync(EntityPresentation presentation)
    {
        bool originalValue = presentation.IsBookmarked;
        try
        {
            presentation.IsBookmarked = !originalValue;
            await _api.ToggleBookmarkAsync(presentation.Id);
            // When the presentation has no local row, only the API and the caller's object change,
            // and the method still returns true.
            await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
            EntityPresentation? entity = await db.Presentations.FindAsync(presentation.Id);
            if (entity != null)
            {
                entity.IsBookmarked = presentation.IsBookmarked;
                _ = await db.SaveChangesAsync();
            }
            _logger.LogInformation("Bookmark toggled for presentation {Id}: {Value}", presentation.Id, presentation.IsBookmarked);
            return true;
        }
        catch (Exception ex)
        {
            presentation.IsBookmarked = originalValue;
            _logger.LogError(ex, "Error toggling bookmark for presentation {Id}", presentation.Id);
            return false;
        }
    }

    /// <summary>
    /// Persists the install state of one presentation; an unknown id is a silent no-op. Status is
    /// written as the text "Installed" or "Available" to match the flag.
    /// </summary>
    public async Task SetPresentationInstalledAsync(int presentationId, bool installed)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        EntityPresentation? entity = await db.Presentations.FindAsync(presentationId);
        if (entity != null)
        {
            entity.Installed = installed;
            entity.Status = installed ? "Installed" : "Available";
            // Uninstalling clears FilesHash, so the hash comparison in SyncPresentationsAsync
            // starts from nothing, and it clears RecentlyUpdated so a stale update marker does not
            // survive; the file rows lose their local hash and path.
            if (!installed)
            {
                entity.FilesHash = null;
                entity.RecentlyUpdated = false;
                // Reset every per-file record too.
                List<EntityPresentationFile> files = await db.PresentationFiles.Where(f => f.PresentationId == presentationId).ToListAsync();
                foreach (EntityPresentationFile file in files)
                {
                    file.Installed = false;
                    file.Status = "Available";
                    file.LocalHash = null;
                    file.Path = null;
                }
            }
            // One save commits the presentation row and all of its file rows together.
            _ = await db.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Carries the id of the presentation whose RecentlyUpdated flag was cleared.
    /// </summary>
    public event EventHandler<int>? RecentlyUpdatedCleared;

    /// <summary>
    /// Saves and raises RecentlyUpdatedCleared only when the flag was actually set, so repeated
    /// calls for the same presentation raise the event at most once until a later sync sets the
    /// flag again.
    /// </summary>
    public async Task ResetRecentlyUpdatedAsync(int presentationId)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        EntityPresentation? entity = await db.Presentations.FindAsync(presentationId);
        if (entity != null && entity.RecentlyUpdated)
        {
            entity.RecentlyUpdated = false;
            _ = await db.SaveChangesAsync();
            RecentlyUpdatedCleared?.Invoke(this, presentationId);
        }
    }

    /// <summary>
    /// The local row is built from the server's response rather than from the arguments, so it
    /// carries whatever the server returned for the new folder. Returns null on any failure,
    /// including a local save that fails after the API call succeeded.
    /// </summary>
    public async Task<EntityFolder?> CreateFolderAsync(string name, int? parentId, int userId)
    {
        try
        {
            FolderResponse response = await _api.CreateFolderAsync(new FolderRequest
            {
                Name = name,
                ParentId = parentId,
                UserId = userId
            });

            await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
            EntityFolder folderEntity = response.ToEntity();
            _ = db.Folders.Add(folderEntity);
            _ = await db.SaveChangesAsync();
            return folderEntity;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating folder");
            return null;
        }
    }

    /// <summary>
    /// The API response is discarded; locally only Name and UpdatedAt change, with UpdatedAt taken
    /// from the local UTC clock. A null result can mean either an exception or a folder that has no
    /// local row.
    /// </summary>
    public async Task<EntityFolder?> RenameFolderAsync(int id, string name, int userId)
    {
        try
        {
            _ = await _api.UpdateFolderAsync(id, new FolderRequest { Name = name, UserId = userId });

            await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
            EntityFolder? entity = await db.Folders.FindAsync(id);
            if (entity != null)
            {
                entity.Name = name;
                entity.UpdatedAt = DateTime.UtcNow;
                _ = await db.SaveChangesAsync();
            }
            return entity;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error renaming folder {Id}", id);
            return null;
        }
    }

    /// <summary>
    /// Returns true once the API call succeeds, even if no local row existed to remove; false only
    /// when an exception occurs.
    /// </summary>
    public async Task<bool> DeleteFolderAsync(int id)
    {
        try
        {
            await _api.DeleteFolderAsync(id);

            await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
            EntityFolder? entity = await db.Folders.FindAsync(id);
            if (entity != null)
            {
                _ = db.Folders.Remove(entity);
                _ = await db.SaveChangesAsync();
            }
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting folder {Id}", id);
            return false;
        }
    }

    public Task<List<EntityPresentation>> GetMainListPresentationsAsync()
    {
        // Curated list (ShowInMainList), same visibility rule as the other special folders.
        return GetVisiblePresentationsAsync(requireMainList: true, libraryNameSort: true);
    }

    public Task<List<EntityPresentation>> GetAllPresentationsAsync()
    {
        // Same expiry rule as the main list, but with every presentation and a plain alphabetical
        // sort by Name instead of the content-library ordering.
        return GetVisiblePresentationsAsync(requireMainList: false, libraryNameSort: false);
    }

    /// <summary>Full catalogue (no ShowInMainList); used for special folder @-6.</summary>
    private Task<List<EntityPresentation>> GetLibraryAllPresentationsAsync()
    {
        return GetVisiblePresentationsAsync(requireMainList: false, libraryNameSort: true);
    }

    /// <summary>
    /// A presentation qualifies when it has not expired, may be shared by email, and passes the
    /// template rule. It passes when no template is required, when it has no template (null or 0),
    /// or when its template equals the selected one. For example, IsTemplateRequired true with
    /// ShareTemplateId 7 is included only when selectedTemplateId is 7, and never when it is null.
    /// The result is not sorted.
    /// </summary>
    public async Task<List<EntityPresentation>> GetEmailShareEligibleAsync(int? selectedTemplateId)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        DateTime now = DateTime.UtcNow;
        IQueryable<EntityPresentation> query = db.Presentations.AsNoTracking()
            .Where(p => (!p.ExpiresAt.HasValue || p.ExpiresAt > now)
                && p.CanBeSharedViaEmail
                && (!p.IsTemplateRequired
                    || p.ShareTemplateId == null
                    || p.ShareTemplateId == 0
                    || (selectedTemplateId != null && p.ShareTemplateId == selectedTemplateId)));

        List<EntityPresentation> list = await query.ToListAsync();
        EnsureValidFields(list);
        return list;
    }

    private async Task<List<EntityPresentation>> GetVisiblePresentationsAsync(bool requireMainList, bool libraryNameSort)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        DateTime now = DateTime.UtcNow;
        // A single captured now is used for the whole query, so every row is judged against the
        // same instant. With requireMainList false the second clause is always true and only the
        // expiry filter applies.
        IQueryable<EntityPresentation> query = db.Presentations.AsNoTracking()
            .Where(p => (!p.ExpiresAt.HasValue || p.ExpiresAt > now) && (!requireMainList || p.ShowInMainList));

        // Same ordering as presentations in a folder.
        IOrderedQueryable<EntityPresentation> ordered = libraryNameSort
            ? ContentLibraryOrdering.OrderByName(query, now)
            : query.OrderBy(p => p.Name);
        // The query runs here; the context is disposed when the method returns, so the list holds
        // detached, untracked objects.
        List<EntityPresentation> list = await ordered.ToListAsync();

        // EnsureValidFields edits only these in-memory objects; nothing is saved, because the rows
        // are untracked and no SaveChanges follows.
        EnsureValidFields(list);
        return list;
    }

    /// <summary>
    /// Returns the presentations and title of a synthetic sidebar folder.
    /// </summary>
    public async Task<(List<EntityPresentation> Presentations, List<EntityFolder> SubFolders, string Title)> LoadSpecialFolderAsync(
        int specialFolderId, int currentUserId)
    {
        // The title is resolved for every id, including ones the switch does not know, which still
        // get a title with empty lists.
        string title = ContentSpecialFolders.DisplayName(specialFolderId);
        // Every branch returns an empty subfolder list; Playlists and unknown ids also return no
        // presentations.
        return specialFolderId switch
        {
            ContentSpecialFolders.Home =>
                (await GetMainListPresentationsAsync(), new List<EntityFolder>(), title),
            ContentSpecialFolders.Favorites =>
                (await GetBookmarkedPresentationsAsync(), new List<EntityFolder>(), title),
            ContentSpecialFolders.MyContent =>
                (await GetPresentationsByOwnerAsync(currentUserId), new List<EntityFolder>(), title),
            ContentSpecialFolders.New =>
                (await GetNewPresentationsAsync(), new List<EntityFolder>(), title),
            ContentSpecialFolders.All =>
                (await GetLibraryAllPresentationsAsync(), new List<EntityFolder>(), title),
            ContentSpecialFolders.Playlists =>
                (new List<EntityPresentation>(), new List<EntityFolder>(), title),
            _ => (new List<EntityPresentation>(), new List<EntityFolder>(), title)
        };
    }

    /// <summary>
    /// Returns PlaylistLibrary.Empty when the user id is not positive, when the user row is
    /// missing, when the inner join finds no Teams row for the user's TeamId, when that team id is
    /// not positive, or when playlists are disabled for the team.
    /// </summary>
    public async Task<PlaylistLibrary> GetPlaylistLibraryAsync(int userId)
    {
        if (userId <= 0)
        {
            return PlaylistLibrary.Empty;
        }

        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        TeamRow? team = await db.Users.AsNoTracking()
            .Where(user => user.Id == userId)
            .Join(db.Teams.AsNoTracking(), user => user.TeamId, row => row.Id, (user, row) => new TeamRow
            {
                TeamId = user.TeamId,
                PlaylistsEnabled = row.PlaylistsEnabled
            })
            .FirstOrDefaultAsync();
        if (team == null || team.TeamId <= 0 || !team.PlaylistsEnabled)
        {
            return PlaylistLibrary.Empty;
        }

        // Reports whether the playlist library was last synced for this same team. For example, a
        // stored value of 12 with current team 12 gives true, while the default 0 or another
        // team's id gives false.
        int syncedTeamId = _settings == null ? 0 : _settings.GetValue("playlist_library_synced_team_id", 0);
        // All playlists of the team are loaded without an ORDER BY, so the leaf order follows the
        // order in which the database returns them.
        List<PlaylistRow> playlists = await db.Playlists.AsNoTracking()
            .Where(p => p.TeamId == team.TeamId)
            .Select(p => new PlaylistRow
            {
                Id = p.Id,
                ServerId = p.ServerId,
                Uuid = p.Uuid,
                Name = p.Name,
                IsPersonal = p.IsPersonal
            })
            .ToListAsync();
        // Sized to the playlist count as a capacity hint; playlists without items never get an
        // entry.
        Dictionary<int, List<int>> idsByPlaylist = new(playlists.Count);
        if (playlists.Count > 0)
        {
            // Items are joined to Playlists only to restrict them to this team. They are ordered
            // by playlist, then OrderColumn, then item id, so each playlist's presentation ids
            // come out in their stored order, with item id breaking ties.
            var items = await db.PlaylistPresentations.AsNoTracking()
                .Join(
                    db.Playlists.AsNoTracking(),
                    item => item.PlaylistId,
                    playlist => playlist.Id,
                    (item, playlist) => new { item, playlist })
                .Where(row => row.playlist.TeamId == team.TeamId)
                .OrderBy(row => row.item.PlaylistId)
                .ThenBy(row => row.item.OrderColumn)
                .ThenBy(row => row.item.Id)
                .Select(row => new PlaylistItemRow
                {
                    PlaylistId = row.item.PlaylistId,
                    PresentationId = row.item.PresentationId
                })
                .ToListAsync();
            // Appending in query order keeps each list in playlist order; a presentation that
            // appears twice in one playlist stays twice.
            foreach (PlaylistItemRow item in items)
            {
                if (!idsByPlaylist.TryGetValue(item.PlaylistId, out List<int>? ids))
                {
                    ids = [];
                    idsByPlaylist[item.PlaylistId] = ids;
                }

                ids.Add(item.PresentationId);
            }
        }

        // True when at least one playlist of the team is personal.
        bool hasPersonal = false;
        List<PlaylistFolderLeaf> leaves = new(playlists.Count);
        foreach (PlaylistRow playlist in playlists)
        {
            if (playlist.IsPersonal)
            {
                hasPersonal = true;
            }

            // A playlist with no items gets the shared PlaylistFolderIdentity.NoPresentationIds
            // value instead of a new empty list.
            _ = idsByPlaylist.TryGetValue(playlist.Id, out List<int>? presentationIds);
            leaves.Add(new PlaylistFolderLeaf(
                playlist.Id,
                playlist.ServerId,
                playlist.Uuid,
                playlist.Name,
                playlist.IsPersonal,
                presentationIds ?? PlaylistFolderIdentity.NoPresentationIds));
        }

        // The first argument is true on every path that reaches here, since the disabled cases
        // returned Empty above.
        return new PlaylistLibrary(
            true,
            syncedTeamId == team.TeamId,
            hasPersonal,
            leaves);
    }

    /// <summary>
    /// Projection for the user-to-team join; only the team id and its playlist switch are read.
    /// </summary>
    private sealed class TeamRow
    {
        public int TeamId { get; set; }
        public bool PlaylistsEnabled { get; set; }
    }

    /// <summary>
    /// Projection of the playlist columns the library needs; Uuid and Name default to empty
    /// strings.
    /// </summary>
    private sealed class PlaylistRow
    {
        public int Id { get; set; }
        public int? ServerId { get; set; }
        public string Uuid { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public bool IsPersonal { get; set; }
    }

    /// <summary>
    /// Projection of one playlist item: which playlist it belongs to and which presentation it
    /// points at.
    /// </summary>
    private sealed class PlaylistItemRow
    {
        public int PlaylistId { get; set; }
        public int PresentationId { get; set; }
    }

    /// <summary>
    /// An empty input returns at once without opening a context. The caller's list is reused when
    /// it already is a List&lt;int&gt;; otherwise it is copied. Contains becomes an IN filter. The
    /// result follows database order rather than input order, unknown ids are simply absent, and
    /// expired presentations are not filtered out here.
    /// </summary>
    public async Task<List<EntityPresentation>> GetPresentationsByIdsAsync(IReadOnlyList<int> ids)
    {
        if (ids.Count == 0)
        {
            return [];
        }

        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        List<int> idList = ids as List<int> ?? ids.ToList();
        List<EntityPresentation> list = await db.Presentations.AsNoTracking()
            .Where(p => idList.Contains(p.Id))
            .ToListAsync();
        EnsureValidFields(list);
        return list;
    }

    /// <summary>The playlist uuid, null when unknown.</summary>
    public async Task<string?> GetPlaylistUuidAsync(int localId)
    {
        // Ids that are zero or negative return null without touching the database.
        if (localId <= 0)
        {
            return null;
        }

        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        // FirstOrDefaultAsync yields null when no playlist has this local id.
        return await db.Playlists.AsNoTracking()
            .Where(p => p.Id == localId)
            .Select(p => p.Uuid)
            .FirstOrDefaultAsync();
    }

    /// <summary>Returns the playlist's non-expired presentations in the stored order.</summary>
    public async Task<List<EntityPresentation>> GetPlaylistPresentationsAsync(
        IReadOnlyList<int> orderedIds)
    {
        // An empty id list returns an empty result without opening a context.
        if (orderedIds.Count == 0)
        {
            return [];
        }

        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        DateTime now = DateTime.UtcNow;
        // Reuses the caller's list when it is a List<int>; otherwise the collection expression
        // copies the ids.
        List<int> idList = orderedIds as List<int> ?? [.. orderedIds];
        List<EntityPresentation> fetched = await db.Presentations.AsNoTracking()
            .Where(p => idList.Contains(p.Id) && (!p.ExpiresAt.HasValue || p.ExpiresAt > now))
            .ToListAsync();
        // Expired or unknown ids are missing from fetched, so the ordered result can be shorter
        // than orderedIds.
        EnsureValidFields(fetched);

        // Preserve the playlist order.
        return PlaylistFolderIdentity.Ordered(fetched, orderedIds, p => p.Id);
    }

    /// <summary>
    /// Fills only null or empty text fields with fixed defaults and leaves every other value
    /// unchanged. Name is defaulted before LowercaseName is derived from it, so a row with neither
    /// ends with Name "Unknown" and LowercaseName "unknown".
    /// </summary>
    private void EnsureValidFields(List<EntityPresentation> presentations)
    {
        foreach (EntityPresentation presentation in presentations)
        {
            if (string.IsNullOrEmpty(presentation.Name))
            {
                presentation.Name = "Unknown";
            }
            if (string.IsNullOrEmpty(presentation.Slug))
            {
                presentation.Slug = "unknown";
            }
            if (string.IsNullOrEmpty(presentation.Code))
            {
                presentation.Code = "UNKNOWN";
            }
            if (string.IsNullOrEmpty(presentation.Type))
            {
                presentation.Type = "Unknown";
            }
            if (string.IsNullOrEmpty(presentation.Locale))
            {
                presentation.Locale = "en";
            }
            if (string.IsNullOrEmpty(presentation.FirstCharacter))
            {
                presentation.FirstCharacter = "#";
            }
            if (string.IsNullOrEmpty(presentation.LowercaseName))
            {
                // Runs after the Name default above, so the lowercase name is never taken from an
                // empty string.
                presentation.LowercaseName = presentation.Name.ToLowerInvariant();
            }
            if (string.IsNullOrEmpty(presentation.Status))
            {
                presentation.Status = "Available";
            }
            if (string.IsNullOrEmpty(presentation.Settings))
            {
                presentation.Settings = "{}";
            }
        }
    }

    public async Task<List<EntityPresentation>> GetPresentationsByFolderAsync(int folderId)
    {
        // Only presentations linked directly to this folder are returned; subfolders are not
        // searched, unlike GetPresentationsInFolderTreeAsync.
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        DateTime now = DateTime.UtcNow;
        List<EntityPresentation> list = await ContentLibraryOrdering.OrderByName(
                QueryPresentationsInFolder(db, folderId),
                now)
            .ToListAsync();
        EnsureValidFields(list);
        return list;
    }

    /// <summary>Distinct presentations attached directly or to any subfolder.</summary>
    public async Task<List<EntityPresentation>> GetPresentationsInFolderTreeAsync(int folderId)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        // The root row is needed for its Lft and Rgt keys, which decide which folders count as
        // descendants.
        EntityFolder? root = await db.Folders.AsNoTracking()
            .FirstOrDefaultAsync(f => f.Id == folderId);
        // An unknown folder id yields an empty list rather than an error.
        if (root == null)
        {
            return [];
        }

        DateTime now = DateTime.UtcNow;
        // Distinct is needed because a presentation linked to several folders in the subtree would
        // otherwise appear once for each link.
        IQueryable<int> ids = QueryPresentationIdsInFolderTree(db, root).Distinct();

        // The id query is composed as a subquery, so fetching, filtering and ordering run as a
        // single SQL statement.
        List<EntityPresentation> list = await ContentLibraryOrdering.OrderByName(
                db.Presentations.AsNoTracking().Where(p => ids.Contains(p.Id)),
                now)
            .ToListAsync();
        EnsureValidFields(list);
        return list;
    }

    /// <summary>Ids in the folder subtree (used by the section filter).</summary>
    public async Task<HashSet<int>> GetPresentationIdsInFolderTreeAsync(int folderId)
    {
        // Same root lookup as above; an unknown folder yields an empty set.
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        EntityFolder? root = await db.Folders.AsNoTracking()
            .FirstOrDefaultAsync(f => f.Id == folderId);
        if (root == null)
        {
            return [];
        }

        // The HashSet removes duplicate ids itself, so no Distinct is applied to this query.
        return await QueryPresentationIdsInFolderTree(db, root).ToHashSetAsync();
    }

    /// <summary>
    /// Same join as <see cref="GetPresentationsByFolderAsync"/>, minus the order/materialise step
    /// so callers can compose further filters and pagination in the WHERE / OFFSET / LIMIT.
    /// </summary>
    private static IQueryable<EntityPresentation> QueryPresentationsInFolder(Database db, int folderId)
    {
        // The junction rows are filtered to the folder before the join, so each result row is a
        // presentation linked to that folder.
        return db.Presentations.AsNoTracking()
            .Join(db.FolderPresentations.AsNoTracking().Where(fp => fp.FolderId == folderId),
                p => p.Id,
                fp => fp.PresentationId,
                (p, _) => p);
    }

    /// <summary>
    /// Ids of presentations in <paramref name="folder"/> and every descendant folder. Uses the
    /// modified-preorder keys when they are set (descendants are contiguous there);
    /// otherwise only the folder's own presentations.
    /// </summary>
    private static IQueryable<int> QueryPresentationIdsInFolderTree(Database db, EntityFolder folder)
    {
        // Rgt not greater than Lft means the nested-set keys are not filled in, so the method
        // falls back to direct membership only.
        if (folder.Rgt <= folder.Lft)
        {
            return db.FolderPresentations.AsNoTracking()
                .Where(fp => fp.FolderId == folder.Id)
                .Select(fp => fp.PresentationId);
        }

        // A descendant lies between the root's keys. For example, a root with Lft 2 and Rgt 9
        // matches itself (2,9) and children such as (3,4) and (5,8), but not a sibling at (10,11).
        return db.Folders.AsNoTracking()
            .Where(desc => desc.Lft >= folder.Lft && desc.Rgt <= folder.Rgt)
            .Join(
                db.FolderPresentations.AsNoTracking(),
                desc => desc.Id,
                fp => fp.FolderId,
                (_, fp) => fp.PresentationId);
    }

    /// <summary>
    /// The three flags use the same filters as GetNewPresentationsAsync,
    /// GetBookmarkedPresentationsAsync and GetPresentationsByOwnerAsync, so a special folder is
    /// shown exactly when it would list something.
    /// </summary>
    public async Task<(bool showNew, bool showFavorites, bool showMine)> GetSpecialFolderVisibilityAsync(int userId)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        DateTime now = DateTime.UtcNow;
        bool showNew = await db.Presentations.AsNoTracking()
            .AnyAsync(p => p.ShowInMainList && p.MarkedAsNewUntil.HasValue && p.MarkedAsNewUntil > now
                && (!p.ExpiresAt.HasValue || p.ExpiresAt > now));
        bool showFavorites = await db.Presentations.AsNoTracking()
            .AnyAsync(p => p.IsBookmarked && (!p.ExpiresAt.HasValue || p.ExpiresAt > now));
        // The short-circuiting && skips the owner query entirely when userId is zero or negative,
        // giving false.
        bool showMine = userId > 0
            && await db.Presentations.AsNoTracking()
                .AnyAsync(p => p.OwnerId == userId && p.ShowInMainList && (!p.ExpiresAt.HasValue || p.ExpiresAt > now));
        return (showNew, showFavorites, showMine);
    }

    public async Task<bool> HasNewPresentationsAsync()
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        DateTime now = DateTime.UtcNow;
        // Same condition as showNew in GetSpecialFolderVisibilityAsync.
        return await db.Presentations.AsNoTracking()
            .AnyAsync(p => p.ShowInMainList && p.MarkedAsNewUntil.HasValue && p.MarkedAsNewUntil > now
                && (!p.ExpiresAt.HasValue || p.ExpiresAt > now));
    }

    public async Task<bool> HasOwnedPresentationsAsync(int userId)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        DateTime now = DateTime.UtcNow;
        // Unlike GetSpecialFolderVisibilityAsync, there is no guard against a non-positive userId
        // here; the query simply runs with that value.
        return await db.Presentations.AsNoTracking()
            .AnyAsync(p => p.OwnerId == userId && p.ShowInMainList && (!p.ExpiresAt.HasValue || p.ExpiresAt > now));
    }

    public async Task<List<EntityPresentation>> GetBookmarkedPresentationsAsync()
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        DateTime now = DateTime.UtcNow;
        // IsBookmarked is a local column, kept up to date by ToggleBookmarkAsync and overwritten
        // by SyncBookmarksAsync on every full sync.
        List<EntityPresentation> list = await ContentLibraryOrdering.OrderByName(
                db.Presentations.AsNoTracking()
                    .Where(p => p.IsBookmarked && (!p.ExpiresAt.HasValue || p.ExpiresAt > now)),
                now)
            .ToListAsync();
        EnsureValidFields(list);
        return list;
    }

    public async Task<List<EntityFolder>> GetAllFoldersAsync()
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        // All folders are returned in display order; GetAllFoldersOrderedAsync returns this same
        // result.
        return await OrderFoldersForDisplay(db.Folders.AsNoTracking()).ToListAsync();
    }

    public Task<List<EntityFolder>> GetAllFoldersOrderedAsync()
    {
        // Same result as GetAllFoldersAsync, which already applies the display ordering.
        return GetAllFoldersAsync();
    }

    public async Task<EntityFolder?> GetFolderByIdAsync(int id)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        // Returns a detached folder, or null when the id is unknown.
        return await db.Folders.AsNoTracking()
            .FirstOrDefaultAsync(f => f.Id == id);
    }

    public async Task<List<EntityPresentation>> GetNewPresentationsAsync()
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        DateTime now = DateTime.UtcNow;
        // A presentation is new while MarkedAsNewUntil is still in the future; only main-list,
        // unexpired rows count.
        List<EntityPresentation> list = await ContentLibraryOrdering.OrderByName(
                db.Presentations.AsNoTracking()
                    .Where(p => p.ShowInMainList && p.MarkedAsNewUntil.HasValue && p.MarkedAsNewUntil > now
                        && (!p.ExpiresAt.HasValue || p.ExpiresAt > now)),
                now)
            .ToListAsync();
        EnsureValidFields(list);
        return list;
    }

    public async Task<List<EntityPresentation>> GetPresentationsByOwnerAsync(int userId)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        DateTime now = DateTime.UtcNow;
        // Restricted to main-list, unexpired presentations owned by the user, matching the
        // showMine check.
        List<EntityPresentation> list = await ContentLibraryOrdering.OrderByName(
                db.Presentations.AsNoTracking()
                    .Where(p => p.OwnerId == userId && p.ShowInMainList && (!p.ExpiresAt.HasValue || p.ExpiresAt > now)),
                now)
            .ToListAsync();
        EnsureValidFields(list);
        return list;
    }

    public async Task<List<EntityFolder>> GetRootFoldersAsync()
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        // Root folders are those with no ParentId.
        return await OrderFoldersForDisplay(
                db.Folders.AsNoTracking()
                    .Where(f => !f.ParentId.HasValue))
            .ToListAsync();
    }

    public async Task<List<EntityFolder>> GetSubfoldersAsync(int parentFolderId)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        // Only direct children of the parent are returned, not deeper descendants.
        return await OrderFoldersForDisplay(
                db.Folders.AsNoTracking()
                    .Where(f => f.ParentId == parentFolderId))
            .ToListAsync();
    }

    private static IQueryable<EntityFolder> OrderFoldersForDisplay(IQueryable<EntityFolder> folders)
    {
        // Higher UserId values sort first; within the same UserId, sorting by Lft and then Rgt
        // gives tree preorder when the nested-set keys are filled in.
        return folders
            .OrderByDescending(f => f.UserId)
            .ThenBy(f => f.Lft)
            .ThenBy(f => f.Rgt);
    }

    public async Task<bool> HasPresentationsAsync()
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        // True when any presentation row exists at all, expired ones included.
        return await db.Presentations.AsNoTracking().AnyAsync();
    }

    public async Task<bool> HasBookmarkedPresentationsAsync()
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        DateTime now = DateTime.UtcNow;
        // Same condition as showFavorites in GetSpecialFolderVisibilityAsync.
        return await db.Presentations.AsNoTracking()
            .AnyAsync(p => p.IsBookmarked && (!p.ExpiresAt.HasValue || p.ExpiresAt > now));
    }

    public async Task<EntityPresentation?> GetPresentationByIdAsync(int id)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        // Loads the file rows with the presentation. No expiry filter and no EnsureValidFields are
        // applied here, so empty fields stay empty.
        return await db.Presentations.AsNoTracking()
            .Include(p => p.Files)
            .FirstOrDefaultAsync(p => p.Id == id);
    }

    public async Task<List<EntityPresentationFile>> GetPresentationFilesAsync(int presentationId)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        // All file rows of one presentation, untracked and in database order.
        return await db.PresentationFiles.AsNoTracking()
            .Where(f => f.PresentationId == presentationId)
            .ToListAsync();
    }

    public async Task<List<EntityLabel>> GetAllLabelsAsync()
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        // Every label, sorted by name, with no filtering on empty names.
        return await db.Labels.AsNoTracking()
            .OrderBy(l => l.Name)
            .ToListAsync();
    }

    /// <summary>
    /// Bulk lookup used by the content-library label filter to annotate every row with the
    /// labels it carries in one query instead of N round-trips.
    /// </summary>
    public async Task<Dictionary<int, HashSet<int>>> GetPresentationLabelMapAsync(IEnumerable<int> presentationIds)
    {
        // Materialised once so the caller's sequence is enumerated a single time and the list can
        // be translated into an IN filter.
        List<int> ids = presentationIds.ToList();
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        List<PresentationLabelCrossRef> pairs = await db.PresentationLabels.AsNoTracking()
            .Where(pl => ids.Contains(pl.PresentationId))
            .ToListAsync();
        // Presentations with no labels have no key in the dictionary; a missing key means no
        // labels.
        return pairs.GroupBy(pl => pl.PresentationId)
            .ToDictionary(g => g.Key, g => g.Select(pl => pl.LabelId).ToHashSet());
    }

    /// <summary>
    /// Presentations sharing the given label, alphabetically.
    /// </summary>
    public async Task<List<EntityPresentation>> GetPresentationsByLabelAsync(int labelId)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        DateTime now = DateTime.UtcNow;
        // Sorted by plain Name rather than the content-library ordering used by the folder
        // queries.
        List<EntityPresentation> list = await db.PresentationLabels.AsNoTracking()
            .Where(pl => pl.LabelId == labelId)
            .Join(db.Presentations.AsNoTracking(),
                pl => pl.PresentationId,
                p => p.Id,
                (_, p) => p)
            .Where(p => !p.ExpiresAt.HasValue || p.ExpiresAt > now)
            .OrderBy(p => p.Name)
            .ToListAsync();
        EnsureValidFields(list);
        return list;
    }

    /// <summary>
    /// Just the presentation ids attached to a label — cheaper than loading full entities
    /// when the caller only needs membership.
    /// </summary>
    public async Task<HashSet<int>> GetPresentationIdsForLabelAsync(int labelId)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        // No expiry filter here, so the set can include ids of expired presentations or ids with
        // no local presentation row.
        List<int> ids = await db.PresentationLabels.AsNoTracking()
            .Where(pl => pl.LabelId == labelId)
            .Select(pl => pl.PresentationId)
            .ToListAsync();
        return ids.ToHashSet();
    }

    public async Task<List<string>> GetLabelNamesForPresentationAsync(int presentationId)
    {
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
        // Null and empty label names are dropped; two labels with the same name both appear in the
        // list.
        return await db.PresentationLabels.AsNoTracking()
            .Where(pl => pl.PresentationId == presentationId)
            .Join(db.Labels.AsNoTracking(), pl => pl.LabelId, l => l.Id, (_, l) => l.Name)
            .Where(n => n != null && n != "")
            .OrderBy(n => n)
            .ToListAsync();
    }

    /// <summary>
    /// Full remote sync; concurrent callers share the running sync.
    /// </summary>
    public Task<bool> SyncAllDataAsync(bool raiseSyncStarted = true)
    {
        // Without an API token it returns false without entering the gate, so IsSyncInProgress
        // stays false and no events are raised.
        if (!_settings.HasApiToken)
        {
            _logger.LogDebug("Skip full data sync — no API token");
            return Task.FromResult(false);
        }

        return _syncFlight.RunAsync(() => SyncAllDataCoreAsync(raiseSyncStarted));
    }

    private async Task<bool> SyncAllDataCoreAsync(bool raiseSyncStarted)
    {
        // Measures the whole run for the success and error metrics and for the final log line.
        System.Diagnostics.Stopwatch total = System.Diagnostics.Stopwatch.StartNew();
        // Starts as an already-completed task so the await in finally does nothing unless the team
        // changed in this run.
        Task mailcoachTask = Task.CompletedTask;
        // Clearing the failure up front means it only describes the run that is now starting.
        LastSyncFailure = null;
        try
        {
            if (raiseSyncStarted)
            {
                // Raised synchronously before any API call, on the thread that started the sync.
                SyncStarted?.Invoke(this, EventArgs.Empty);
            }

            _logger.LogInformation("Starting full data sync (raiseSyncStarted={RaiseSyncStarted})", raiseSyncStarted);

            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            // The user phase comes first because a team change wipes team-scoped data inside
            // SyncUserAsync; running it after the other phases could wipe rows they had just
            // written.
            var userResult = await SyncUserAsync();
            _logger.LogInformation(
                "Sync phase user: {ElapsedMs}ms success={Success} teamChanged={TeamChanged}",
                sw.ElapsedMilliseconds,
                userResult.Success,
                userResult.TeamChanged);

            // A failed user sync does not stop the run; the saved-filter and salutation downloads
            // start only when it succeeded.
            if (!userResult.Success)
            {
                _logger.LogWarning("Failed to sync user, continuing with sync");
            }
            else
            {
                StartSavedFilterDownload();
                StartSalutationDownload();
            }

            if (userResult.TeamChanged)
            {
                // The Mailcoach sync runs alongside the remaining phases and is awaited in
                // finally, so the method completes only after it has finished, on every path.
                mailcoachTask = _mailcoach.SyncIfEnabledAsync();
            }

            _logger.LogInformation("Syncing labels, folders, and products in parallel");
            sw.Restart();

            // Each of these methods opens its own context, so running them at the same time does
            // not share a DbContext.
            Task<bool> labelTask = SyncLabelsAsync();
            Task<bool> folderTask = SyncFoldersAsync();
            Task<bool> productTask = SyncProductsAsync();

            // Each of the three methods catches its own exceptions and returns false, so WhenAll
            // completes normally and the awaits below only read the results.
            await Task.WhenAll(labelTask, folderTask, productTask);
            bool labelResult = await labelTask;
            bool folderResult = await folderTask;
            bool productResult = await productTask;

            _logger.LogInformation(
                "Sync phase labels+folders+products: {ElapsedMs}ms labelsOk={LabelsOk} foldersOk={FoldersOk} productsOk={ProductsOk}",
                sw.ElapsedMilliseconds,
                labelResult,
                folderResult,
                productResult);

            // Label, folder and product failures are only logged; the run goes on to
            // presentations.
            if (!labelResult)
            {
                _logger.LogWarning("Failed to sync labels");
            }
            if (!folderResult)
            {
                _logger.LogWarning("Failed to sync folders");
            }
            if (!productResult)
            {
                _logger.LogWarning("Failed to sync products");
            }

            _logger.LogInformation("Syncing presentations");
            sw.Restart();
            bool presentationResult = await SyncPresentationsAsync();
            _logger.LogInformation(
                "Sync phase presentations: {ElapsedMs}ms success={Success}",
                sw.ElapsedMilliseconds,
                presentationResult);

            // A failed presentations phase is the only phase result that ends the run early: it
            // records a sync error of type "unknown" and returns false without setting
            // HasSyncedThisSession or LastSyncFailure.
            if (!presentationResult)
            {
                _logger.LogError("Failed to sync presentations");
                OpenTelemetryService.RecordSyncError("full", "unknown", total.Elapsed.TotalSeconds);
                return false;
            }

            sw.Restart();
            // Bookmarks run after presentations because they set IsBookmarked on local rows, and
            // presentations inserted in the phase above must exist by then to receive their flag.
            await SyncBookmarksAsync();
            _logger.LogInformation("Sync phase bookmarks: {ElapsedMs}ms", sw.ElapsedMilliseconds);

            // Playlist sync is optional; an exception from it is logged and does not fail the run.
            if (_playlists != null)
            {
                try
                {
                    await _playlists.SyncAsync(false, true).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Playlist sync failed");
                }
            }

            total.Stop();
            _logger.LogInformation(
                "Full data sync completed successfully in {ElapsedMs}ms",
                total.ElapsedMilliseconds);
            OpenTelemetryService.RecordSyncSuccess("full", total.Elapsed.TotalSeconds);
            // Set here only, after every phase that can end the run has finished.
            HasSyncedThisSession = true;
            // Stored as Unix seconds; the write is not awaited.
            _ = _settings.SetValueAsync("last_sync_date", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            // DataSynced is raised before the search rebuild and the event prefetch start, so
            // listeners can run before the search index reflects this sync.
            DataSynced?.Invoke(this, EventArgs.Empty);

            // Runs on the thread pool and is not awaited; a failed rebuild is only logged and does
            // not change the result of the sync.
            _ = Task.Run(async () =>
            {
                System.Diagnostics.Stopwatch fts = System.Diagnostics.Stopwatch.StartNew();
                try
                {
                    await _searchService.RebuildPresentationFtsAsync();
                    _logger.LogInformation("FTS rebuild after sync: {ElapsedMs}ms", fts.ElapsedMilliseconds);
                }
                catch (Exception ftsEx)
                {
                    _logger.LogWarning(ftsEx, "FTS rebuild after sync failed ({ElapsedMs}ms)", fts.ElapsedMilliseconds);
                }
            });

            // CanAttendEvents was refreshed by SyncUserAsync earlier in this run when the current
            // team was found in the user response.
            if (_settings.CanAttendEvents)
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await _eventDataService.SyncEventsWithCurrentAttendeesAsync().ConfigureAwait(false);
                        _logger.LogInformation("Congress prefetch (events + current attendees) finished");
                    }
                    catch (Exception congressEx)
                    {
                        _logger.LogWarning(congressEx, "Congress prefetch after full sync failed");
                    }
                });
            }

            return true;
        }
        catch (Exception ex)
        {
            // Only exceptions that escape the phases land here; the phases that catch their own
            // errors report through their return values instead.
            LastSyncFailure = ex;
            _logger.LogError(
                ex,
                "Error during full data sync after {ElapsedMs}ms",
                total.ElapsedMilliseconds);
            OpenTelemetryService.RecordSyncError("full", OpenTelemetryMetrics.ErrorType(ex), total.Elapsed.TotalSeconds);
            return false;
        }
        finally
        {
            // Waits for the Mailcoach task started on a team change, whether the run succeeded,
            // failed or returned early.
            await mailcoachTask;
        }
    }

    /// <summary>Background download of the contact salutations.</summary>
    private void StartSalutationDownload()
    {
        // Nothing happens when the salutation service was not supplied to the constructor.
        if (_salutations is null)
        {
            return;
        }

        // Fire-and-forget on the thread pool; failures are logged as warnings and never reach the
        // sync.
        _ = Task.Run(async () =>
        {
            try
            {
                await _salutations.DownloadAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Contact salutation download failed");
            }
        });
    }

    private void StartSavedFilterDownload()
    {
        // Nothing happens when the saved-filter service was not supplied to the constructor.
        if (_savedFilters is null)
        {
            return;
        }

        // Fire-and-forget like the salutation download; failures are logged and never reach the
        // sync.
        _ = Task.Run(async () =>
        {
            try
            {
                await _savedFilters.DownloadAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Saved contact filter download failed");
            }
        });
    }

    /// <summary>
    /// Success tells the caller whether the user was stored; TeamChanged triggers the Mailcoach
    /// sync in SyncAllDataCoreAsync.
    /// </summary>
    private readonly record struct UserSyncResult(bool Success, bool TeamChanged);

    private async Task<UserSyncResult> SyncUserAsync()
    {
        bool teamChanged = false;
        try
        {
            _logger.LogInformation("Syncing user from API");
            await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
            // The user stored before this sync supplies the previous team id; on a first run there
            // is no row, so the previous team is null.
            UserEntity? existingUser = await db.Users.FindAsync(_settings.UserId);
            int? previousTeamId = existingUser?.TeamId;
            _logger.LogDebug("Current stored team ID: {TeamId}", previousTeamId);

            UserResponse? userResponse = await _api.GetUserAsync(true);
            if (userResponse != null)
            {
                int newTeamId = userResponse.CurrentTeamId;
                _logger.LogDebug("API returned team ID: {TeamId}", newTeamId);

                // A change is detected only when a previous team was stored. For example, stored 5
                // and API 8 gives true, while no stored user gives false whatever the API returns.
                teamChanged = previousTeamId.HasValue
                    && previousTeamId.Value != newTeamId;

                if (teamChanged)
                {
                    // The lookup uses newTeamId, so this holds the new team's name, which is what
                    // NewTeamName receives below.
                    string? previousTeamName = userResponse.Teams?
                        .FirstOrDefault(t => t.Id == newTeamId)?.Name;
                    _logger.LogWarning(
                        "Team ID changed from {OldTeamId} to {NewTeamId} (server or remote switch) - clearing team-scoped database data",
                        previousTeamId!.Value,
                        newTeamId);
                    // The order is: reset the session flag, tell listeners, wipe team-scoped rows,
                    // clear the customer selection, store the new team id (only when positive),
                    // then empty the change tracker.
                    ResetSyncFlag();
                    TeamChanged?.Invoke(this, new TeamChangedEventArgs
                    {
                        PreviousTeamId = previousTeamId.Value,
                        NewTeamId = newTeamId,
                        NewTeamName = previousTeamName ?? string.Empty
                    });
                    await _teamWipe.WipeTeamScopedDataAsync();
                    CustomerSelectionState.Clear();
                    if (newTeamId > 0)
                    {
                        _settings.TeamId = newTeamId;
                    }
                    // Drops the user entity tracked by the FindAsync above, so the upsert that
                    // follows starts from an empty tracker after the wipe.
                    db.ChangeTracker.Clear();
                }

                // The user row is written on every successful response, whether the team changed
                // or not.
                await UserEntityUpsert.SaveAsync(db, ToUserEntity(userResponse));

                // Falls back to 1 when the response has no team list.
                await _settings.SetValueAsync("user_team_count", userResponse.Teams?.Count ?? 1);

                // When the current team is not in the response's team list, the Teams row and all
                // team-derived settings below keep their previous values.
                TeamResponse? currentTeam = userResponse.Teams?.FirstOrDefault(t => t.Id == userResponse.CurrentTeamId);
                // Refresh the log/BugSnag identity.
                _logEnv.SetFromUser(userResponse);
                if (teamChanged)
                {
                    _logger.LogInformation(
                        "Log/BugSnag identity updated after remote team change: userId={UserId} teamId={TeamId} team={TeamName}",
                        userResponse.Id,
                        userResponse.CurrentTeamId,
                        currentTeam?.Name ?? "(unknown)");
                }
                if (currentTeam != null)
                {
                    // Update or insert TeamEntity
                    var teamEntity = currentTeam.ToEntity();

                    // Check if team already exists
                    var existingTeam = await db.Teams.FindAsync(currentTeam.Id);
                    if (existingTeam != null)
                    {
                        // Update existing team
                        var entry = db.Entry(existingTeam);
                        // Copies the freshly mapped team's values onto the tracked row, so the
                        // existing row is updated instead of a second row being inserted.
                        entry.CurrentValues.SetValues(teamEntity);
                    }
                    else
                    {
                        // Add new team
                        db.Teams.Add(teamEntity);
                    }

                    _ = await db.SaveChangesAsync();

                    // Most capabilities need both the team switch and the user's own flag, and a
                    // missing user flag counts as false. For example, HaystackEnabled true with
                    // CanUseHaystack null gives false.
                    _settings.CanUseHaystack = currentTeam.HaystackEnabled && (userResponse.CanUseHaystack ?? false);
                    _settings.CanVerifyEmails = currentTeam.EmailVerificationEnabled && (userResponse.CanVerifyEmails ?? false);
                    _settings.CanUseMetabase = currentTeam.MetabaseEnabled && (userResponse.CanUseMetabase ?? false);
                    _settings.CanAttendEvents = currentTeam.EventsEnabled;
                    _settings.CanSendSms = currentTeam.MessagesEnabled;
                    _settings.CanSendEmails = currentTeam.SendingEmailsEnabled && currentTeam.MembersCanSendEmails;
                    _settings.SendEmailButtonEnabled = currentTeam.SendEmailButtonEnabled;
                    // Uses CanSendEmails as assigned just above, so the two lines must keep this
                    // order.
                    _settings.CanUseCampaigns = CampaignsAccess.IsAvailable(
                        currentTeam.CampaignsEnabled,
                        _settings.CanSendEmails);
                    _settings.EmailFragmentsEnabled = currentTeam.EmailFragmentsEnabled;
                    _settings.CrmEnabled = currentTeam.CrmEnabled;
                    _settings.ShowCustomerButton = CustomerSearchButtonAccess.IsVisible(
                        currentTeam.ShowCustomerButtonInApp,
                        currentTeam.CrmEnabled,
                        currentTeam.CrmProvider);
                    _settings.PromptForCustomerBeforeSession = currentTeam.PromptForCustomerBeforeSession;
                    _settings.PromptForCustomerTimeoutMinutes = currentTeam.PromptForCustomerTimeoutMinutes;
                    // The contact scanner needs three switches at once: the team scanner, the user
                    // scanner and the team's scanned-contacts option.
                    _settings.CanUseContactScanner = currentTeam.ScannerEnabled
                        && (userResponse.ScannerEnabled ?? false)
                        && currentTeam.ScannedContactsEnabled;
                    _settings.CanScanBadges = currentTeam.EventsEnabled && currentTeam.ScannerEnabled;

                    _logger.LogInformation("Team {Name} synced, haystackEnabled={H}",
                        currentTeam.Name, currentTeam.HaystackEnabled);
                }

                _logger.LogInformation("User synced successfully: {Name} (team: {TeamId})",
                    $"{userResponse.FirstName} {userResponse.LastName}", newTeamId);
                // Success is reported even when the current team was missing from the list and no
                // team settings were updated.
                return new UserSyncResult(true, teamChanged);
            }

            _logger.LogError("Failed to sync user: null response");
            // A null response counts as a failure; teamChanged is still false, because it is only
            // set once a response exists.
            return new UserSyncResult(false, teamChanged);
        }
        catch (Exception ex)
        {
            // Network-type failures are logged as warnings and the previously stored user row is
            // left as it was.
            if (NonFatalNetworkException.Is(ex))
            {
                _logger.LogWarning(ex, "Error syncing user — keeping cached SQLite user");
            }
            else
            {
                _logger.LogError(ex, "Error syncing user");
            }

            return new UserSyncResult(false, teamChanged);
        }
    }

    private static UserEntity ToUserEntity(UserResponse userResponse)
    {
        // The user entity is always mapped against the response's current team id.
        return UserEntityMapper.FromResponse(userResponse, userResponse.CurrentTeamId);
    }

    public async Task<bool> SyncLabelsAsync()
    {
        try
        {
            _logger.LogInformation("Syncing labels from API");
            List<LabelResponse> labels = await _api.GetLabelsAsync().ConfigureAwait(false);

            // A null or empty label list returns success without touching local labels or junction
            // rows.
            if (labels == null || labels.Count == 0)
            {
                _logger.LogInformation("No labels to sync");
                return true;
            }

            await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync().ConfigureAwait(false);
            HashSet<int> remoteLabelIds = labels.Select(l => l.Id).ToHashSet();
            // ExecuteDeleteAsync runs straight in the database and outside the transaction below,
            // so removing labels the server no longer has is committed at once.
            _ = await db.Labels
                .Where(l => !remoteLabelIds.Contains(l.Id))
                .ExecuteDeleteAsync().ConfigureAwait(false);
            // Loads the remaining labels once into a dictionary keyed by id for the
            // update-or-insert loop.
            Dictionary<int, EntityLabel> existingLabels = (await db.Labels.ToListAsync().ConfigureAwait(false))
                .ToDictionary(l => l.Id);

            foreach (LabelResponse label in labels)
            {
                EntityLabel? entity;
                if (existingLabels.TryGetValue(label.Id, out entity))
                {
                    entity.Name = label.Name;
                    entity.Color = label.Color;
                    entity.Slug = label.Slug;
                }
                else
                {
                    entity = new EntityLabel
                    {
                        Id = label.Id,
                        Name = label.Name,
                        Color = label.Color,
                        Slug = label.Slug,
                        CreatedAt = DateTime.UtcNow
                    };
                    db.Labels.Add(entity);
                    // Recording the new entity means a label id repeated in the response updates
                    // the entity added earlier instead of adding it twice.
                    existingLabels[entity.Id] = entity;
                }
            }

            // One label fetch covers the whole catalogue, including the junction rows.
            var catalog = PresentationLabelJunctions.FromCatalog(labels);
            // When the catalogue carries junction ids, the whole PresentationLabels table is
            // replaced; otherwise the junction rows are left alone and only the label changes are
            // saved.
            if (catalog.IncludesIds)
            {
                // The delete-all, the inserts and the label upserts commit together; if anything
                // throws before CommitAsync, disposing the transaction rolls it back, so the
                // previous junction rows survive.
                var tx = await db.Database.BeginTransactionAsync().ConfigureAwait(false);
                try
                {
                    _ = await db.PresentationLabels.ExecuteDeleteAsync().ConfigureAwait(false);
                    var rows = new List<PresentationLabelCrossRef>(catalog.Rows.Count);
                    // Each catalogue row is a (presentation id, label id) pair.
                    foreach ((int presentationId, int labelId) in catalog.Rows)
                    {
                        rows.Add(new PresentationLabelCrossRef
                        {
                            PresentationId = presentationId,
                            LabelId = labelId
                        });
                    }
                    db.PresentationLabels.AddRange(rows);
                    _ = await db.SaveChangesAsync().ConfigureAwait(false);
                    await tx.CommitAsync().ConfigureAwait(false);
                }
                finally
                {
                    await tx.DisposeAsync();
                }
            }
            else
            {
                _ = await db.SaveChangesAsync().ConfigureAwait(false);
            }

            // junctions is 0 and catalogIds false when the response carried no junction data.
            _logger.LogInformation(
                "Synced {Count} labels junctions={Junctions} catalogIds={CatalogIds}",
                labels.Count,
                catalog.Rows.Count,
                catalog.IncludesIds);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing labels");
            return false;
        }
    }

    /// <summary>
    /// Single label fetch when the local catalogue has no junction rows yet (before
    /// <see cref="SyncLabelsAsync"/> stored them). Never walks every label.
    /// </summary>
    public async Task EnsurePresentationLabelsForLabelAsync(int labelId)
    {
        // The context is opened and the check runs outside the try, so failures there reach the
        // caller; only the API fetch and the save are caught.
        await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync().ConfigureAwait(false);
        // Any junction row for any label counts as already populated, so the label is fetched only
        // while the table is completely empty.
        if (await db.PresentationLabels.AnyAsync().ConfigureAwait(false))
        {
            return;
        }

        try
        {
            var response = await _api.GetLabelAsync(labelId).ConfigureAwait(false);
            LabelResponse label = response.Label;
            // An id of 0 in the response is replaced with the requested id, so the junction rows
            // are attributed to the label that was asked for.
            if (label.Id == 0)
            {
                label.Id = labelId;
            }

            // The same catalogue helper as the full label sync, given a one-label catalogue.
            var rows = PresentationLabelJunctions.FromCatalog([label]).Rows;
            var entities = new List<PresentationLabelCrossRef>(rows.Count);
            foreach ((int presentationId, int lid) in rows)
            {
                entities.Add(new PresentationLabelCrossRef
                {
                    PresentationId = presentationId,
                    LabelId = lid
                });
            }
            db.PresentationLabels.AddRange(entities);
            // No delete is needed before inserting, because the table was empty when this method
            // checked it.
            _ = await db.SaveChangesAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not refresh junctions for label {LabelId}; using local rows", labelId);
        }
    }

    public async Task<bool> SyncProductsAsync()
    {
        try
        {
            _logger.LogInformation("Syncing products from API");
            List<ProductResponse> products = await _api.GetProductsAsync("presentation_ids");

            await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
            // Unlike the label, folder and presentation syncs, a null or empty product list
            // removes every local product.
            if (products == null || products.Count == 0)
            {
                // Empty server set is authoritative: clear the local rows.
                _ = await db.Products.ExecuteDeleteAsync();
                _logger.LogInformation("No products to sync (cleared local catalog)");
                return true;
            }

            // Local products whose ids the server no longer returns are deleted directly in the
            // database before the update loop.
            HashSet<int> remoteIds = products.Select(p => p.Id).ToHashSet();
            _ = await db.Products
                .Where(p => !remoteIds.Contains(p.Id))
                .ExecuteDeleteAsync();

            foreach (ProductResponse product in products)
            {
                // One lookup per product; FindAsync checks the change tracker before querying.
                ProductEntity? existing = await db.Products.FindAsync(product.Id);
                // The presentation ids are stored as JSON array text; a null list becomes "[]".
                string presentationIdsJson = System.Text.Json.JsonSerializer.Serialize(
                    product.PresentationIds ?? new List<int>());

                if (existing != null)
                {
                    existing.TeamId = product.TeamId;
                    existing.Name = product.Name;
                    // Null strings from the API are stored as empty strings in these columns.
                    existing.Slug = product.Slug ?? "";
                    existing.ExternalId = product.ExternalId ?? "";
                    existing.Status = product.Status ?? "";
                    existing.IsActive = product.IsActive;
                    existing.IsExternal = product.IsExternal;
                    existing.IsEditable = product.IsEditable;
                    existing.CreatedAt = product.CreatedAt;
                    existing.UpdatedAt = product.UpdatedAt;
                    existing.PresentationIdsJson = presentationIdsJson;
                }
                else
                {
                    _ = db.Products.Add(new ProductEntity
                    {
                        Id = product.Id,
                        TeamId = product.TeamId,
                        Name = product.Name,
                        Slug = product.Slug ?? "",
                        ExternalId = product.ExternalId ?? "",
                        Status = product.Status ?? "",
                        IsActive = product.IsActive,
                        IsExternal = product.IsExternal,
                        IsEditable = product.IsEditable,
                        CreatedAt = product.CreatedAt,
                        UpdatedAt = product.UpdatedAt,
                        PresentationIdsJson = presentationIdsJson
                    });
                }
            }

            // One save commits all inserts and updates; the deletions above were already executed.
            _ = await db.SaveChangesAsync();
            _logger.LogInformation("Synced {Count} products", products.Count);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing products");
            return false;
        }
    }

    public async Task<bool> SyncFoldersAsync()
    {
        List<int>? remoteFolderIds = null;
        try
        {
            _logger.LogInformation("Syncing folders from API");
            List<FolderResponse> folders = await _api.GetFoldersAsync();

            // A null or empty folder list leaves local folders and junction rows untouched and
            // still reports success.
            if (folders != null && folders.Count > 0)
            {
                await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
                // The id list is captured by the delete queries below and translated into IN
                // filters.
                remoteFolderIds = folders.Select(f => f.Id).ToList();
                _ = await db.Folders
                    .Where(f => !remoteFolderIds.Contains(f.Id))
                    .ExecuteDeleteAsync();
                // The junction rows of every folder in the response are deleted here and rebuilt
                // from its PresentationIds below, so each folder's membership matches the server
                // exactly.
                _ = await db.FolderPresentations
                    .Where(fp => remoteFolderIds.Contains(fp.FolderId))
                    .ExecuteDeleteAsync();

                // Loads the remaining folders, tracked, keyed by id for the update-or-insert loop.
                Dictionary<int, EntityFolder> existingFolderById = await db.Folders.ToDictionaryAsync(f => f.Id);
                // Automatic change detection is turned off during the many Add calls and restored
                // in finally; the saved value is put back rather than assumed to be true.
                bool autoDetect = db.ChangeTracker.AutoDetectChangesEnabled;
                db.ChangeTracker.AutoDetectChangesEnabled = false;
                try
                {
                    foreach (FolderResponse folderResponse in folders)
                    {
                        if (existingFolderById.TryGetValue(folderResponse.Id, out EntityFolder? existing))
                        {
                            // Only the fields assigned below are copied from the response; any
                            // other column keeps its local value.
                            EntityFolder fromApi = folderResponse.ToEntity();
                            existing.Name = fromApi.Name;
                            existing.Slug = fromApi.Slug;
                            existing.Description = fromApi.Description;
                            existing.ImageUri = fromApi.ImageUri;
                            existing.ParentId = fromApi.ParentId;
                            existing.Position = fromApi.Position;
                            existing.TeamId = fromApi.TeamId;
                            existing.UserId = fromApi.UserId;
                            existing.Lft = fromApi.Lft;
                            existing.Rgt = fromApi.Rgt;
                            existing.UpdatedAt = fromApi.UpdatedAt;
                        }
                        else
                        {
                            _ = db.Folders.Add(folderResponse.ToEntity());
                        }

                        // A null PresentationIds list adds no junction rows for that folder.
                        foreach (int presentationId in folderResponse.PresentationIds ?? new List<int>())
                        {
                            _ = db.FolderPresentations.Add(new FolderPresentationCrossRef
                            {
                                FolderId = folderResponse.Id,
                                PresentationId = presentationId
                            });
                        }
                    }

                    // With automatic detection off, SaveChanges would not notice the in-place
                    // edits to existing folders, so changes are detected explicitly first.
                    db.ChangeTracker.DetectChanges();
                    _ = await db.SaveChangesAsync();
                }
                finally
                {
                    db.ChangeTracker.AutoDetectChangesEnabled = autoDetect;
                    // Releases all tracked folders and junction rows after the save, or after a
                    // failure.
                    db.ChangeTracker.Clear();
                }
                _logger.LogInformation("Synced {Count} folders", folders.Count);
                return true;
            }

            _logger.LogInformation("No folders to sync");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing folders");
            return false;
        }
    }

    public async Task<bool> SyncPresentationsAsync()
    {
        try
        {
            _logger.LogInformation("Syncing presentations from API");

            ClearChangeTracker();

            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            // The API call is timed separately so the log line can split network time from
            // database time.
            List<PresentationResponse>? presentations = await _api.GetPresentationsAsync(0).ConfigureAwait(false);
            long apiMs = sw.ElapsedMilliseconds;

            // A null or empty response reports success and leaves every local presentation in
            // place.
            if (presentations == null || presentations.Count == 0)
            {
                _logger.LogInformation("No presentations to sync (API {ApiMs}ms)", apiMs);
                return true;
            }

            await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync().ConfigureAwait(false);

            // Counted for the log line only.
            int mainListCount = presentations.Count(p => p.ShowInMainList);
            _logger.LogInformation(
                "Presentations API: {ApiMs}ms count={Count} showInMainList={MainList}",
                apiMs,
                presentations.Count,
                mainListCount);

            sw.Restart();
            HashSet<int> remoteIds = presentations.Select(p => p.Id).ToHashSet();

            // Track updates in memory and batch save at end instead of saving per row.
            List<EntityPresentation> existing = await db.Presentations.AsTracking().ToListAsync().ConfigureAwait(false);
            // Every local presentation is loaded once and tracked, so changes are batched into a
            // single save.
            var existingById = existing.ToDictionary(p => p.Id);
            long loadExistingMs = sw.ElapsedMilliseconds;

            // Detect removed presentations and notify (must run on UI thread for notifications).
            var toRemove = existing.Where(p => !remoteIds.Contains(p.Id)).ToList();
            // The removals are only marked here and committed by the single save below; the names
            // are copied first so the UI callback does not read entity objects.
            if (toRemove.Count > 0)
            {
                var removedNames = toRemove.Select(p => p.Name).ToList();
                db.Presentations.RemoveRange(toRemove);
                foreach (var removed in toRemove)
                    existingById.Remove(removed.Id);
                // The removal notifications are queued before the save runs.
                NotifyUi(() =>
                {
                    foreach (var name in removedNames)
                        AppNotificationService.Shared.AddPresentationRemoved(name);
                });
            }

            // Detect updates of installed presentations and notify
            var updateNotifications = new List<(int Id, string Name)>();
            int inserted = 0;
            int updated = 0;
            sw.Restart();
            foreach (PresentationResponse p in presentations)
            {
                // An id already seen is updated in place; any other id becomes a new row.
                if (existingById.TryGetValue(p.Id, out EntityPresentation? entity))
                {
                    // Update in place — preserve local-only fields first
                    EntityPresentation fromApi = p.ToEntity();
                    bool wasInstalled = entity.Installed;
                    bool wasBookmarked = entity.IsBookmarked;
                    string oldStatus = entity.Status;
                    string? oldFilesHash = entity.FilesHash;
                    string? oldRemoteFilesHash = entity.RemoteFilesHash;
                    DateTime oldContentUpdatedAt = entity.ContentUpdatedAt;

                    entity.BrandId = fromApi.BrandId;
                    entity.CanBeExported = fromApi.CanBeExported;
                    entity.CanBePrintedByUser = fromApi.CanBePrintedByUser;
                    entity.CanBeSharedViaEmail = fromApi.CanBeSharedViaEmail;
                    entity.CanBeSharedViaLink = fromApi.CanBeSharedViaLink;
                    entity.CanBeSharedViaSpace = fromApi.CanBeSharedViaSpace;
                    entity.CanBeSharedViaText = fromApi.CanBeSharedViaText;
                    entity.Code = fromApi.Code;
                    entity.ContentUpdatedAt = fromApi.ContentUpdatedAt;
                    entity.Description = fromApi.Description;
                    entity.ExpiresAt = fromApi.ExpiresAt;
                    entity.ExternalId = fromApi.ExternalId;
                    entity.ExternalUrl = fromApi.ExternalUrl;
                    entity.FirstCharacter = fromApi.FirstCharacter;
                    entity.IsFeatured = fromApi.IsFeatured;
                    entity.IsInternalUseOnly = fromApi.IsInternalUseOnly;
                    entity.OpenInstructions = fromApi.OpenInstructions;
                    entity.OpenInstructionsFrequency = fromApi.OpenInstructionsFrequency;
                    entity.IsPdfForm = fromApi.IsPdfForm;
                    entity.IsPrivate = fromApi.IsPrivate;
                    entity.IsRateable = fromApi.IsRateable;
                    entity.IsSlideDeck = fromApi.IsSlideDeck;
                    entity.Locale = fromApi.Locale;
                    entity.LowercaseName = fromApi.LowercaseName;
                    entity.MainPath = fromApi.MainPath;
                    entity.Name = fromApi.Name;
                    entity.MarkedAsNewUntil = fromApi.MarkedAsNewUntil;
                    entity.NumPages = fromApi.NumPages;
                    entity.OwnerId = fromApi.OwnerId;
                    entity.RemoteFilesHash = fromApi.RemoteFilesHash;
                    entity.SendActivityToCrm = fromApi.SendActivityToCrm;
                    entity.Settings = fromApi.Settings;
                    entity.ShareTemplateId = fromApi.ShareTemplateId;
                    entity.IsTemplateRequired = fromApi.IsTemplateRequired;
                    entity.ShowInMainList = fromApi.ShowInMainList;
                    entity.Size = fromApi.Size;
                    entity.Slug = fromApi.Slug;
                    entity.TeamId = fromApi.TeamId;
                    entity.ThumbnailHash = fromApi.ThumbnailHash;
                    entity.ThumbnailUrl = fromApi.ThumbnailUrl;
                    entity.Type = fromApi.Type;
                    entity.UpdatedAt = fromApi.UpdatedAt;

                    // Installed, bookmark and status state is always the local value, whatever the
                    // response contains.
                    entity.Installed = wasInstalled;
                    entity.IsBookmarked = wasBookmarked;
                    entity.Status = oldStatus;

                    // Installed files are marked as updated when the server hash is set and
                    // differs from the local files hash. For example, local "a" and remote "b"
                    // sets RecentlyUpdated; an empty remote hash never does. The flag is cleared
                    // only by ResetRecentlyUpdatedAsync or an uninstall.
                    bool filesHashChanged = !string.IsNullOrEmpty(entity.RemoteFilesHash)
                        && entity.RemoteFilesHash != oldFilesHash;
                    if (wasInstalled && filesHashChanged)
                    {
                        entity.RecentlyUpdated = true;
                    }

                    if (wasInstalled)
                    {
                        // A hash-driven notice needs a new remote hash that differs from both the
                        // previous remote hash and the installed hash, so one change is announced
                        // once. For example, remote going from "a" to "b" over local "a" notifies,
                        // but a second sync still reporting "b" does not.
                        bool remoteHashChanged = !string.IsNullOrEmpty(entity.RemoteFilesHash)
                            && entity.RemoteFilesHash != oldRemoteFilesHash
                            && entity.RemoteFilesHash != oldFilesHash;
                        // A strictly later content timestamp also triggers the notice, even when
                        // the hashes are unchanged.
                        bool contentUpdatedAtChanged = entity.ContentUpdatedAt > oldContentUpdatedAt;
                        if (remoteHashChanged || contentUpdatedAtChanged)
                        {
                            updateNotifications.Add((entity.Id, entity.Name));
                        }
                    }

                    updated++;
                }
                else
                {
                    // New rows take every value, including install and bookmark state, straight
                    // from the mapping.
                    EntityPresentation newEntity = p.ToEntity();
                    db.Presentations.Add(newEntity);
                    // A duplicate id later in the same response then takes the update branch
                    // instead of a second insert.
                    existingById[newEntity.Id] = newEntity;
                    inserted++;
                }
            }
            long mapMs = sw.ElapsedMilliseconds;

            sw.Restart();
            // Removals, updates and inserts all commit in this single save.
            _ = await db.SaveChangesAsync().ConfigureAwait(false);
            long saveMs = sw.ElapsedMilliseconds;

            _logger.LogInformation(
                "Synced {Count} presentations (inserted={Inserted} updated={Updated} removed={Removed} mainList={MainList}) timings: loadExisting={LoadMs}ms map={MapMs}ms save={SaveMs}ms api={ApiMs}ms",
                presentations.Count,
                inserted,
                updated,
                toRemove.Count,
                mainListCount,
                loadExistingMs,
                mapMs,
                saveMs,
                apiMs);

            // Update notices are queued only after the save succeeded, and only when at least one
            // installed presentation qualified.
            if (updateNotifications.Count > 0)
            {
                NotifyUi(() =>
                {
                    foreach ((int id, string presentationName) in updateNotifications)
                    {
                        AppNotificationService.Shared.AddPresentationUpdated(presentationName, id);
                    }
                });
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing presentations");
            return false;
        }
    }

    private async Task SyncBookmarksAsync()
    {
        try
        {
            // A null response becomes an empty list, which clears the bookmark flag on every local
            // presentation.
            List<PresentationBookmarkResponse> bookmarks = await _api.GetBookmarksAsync() ?? new List<PresentationBookmarkResponse>();
            HashSet<int> bookmarkedIds = bookmarks.Select(b => b.PresentationId).ToHashSet();
            _logger.LogDebug("Bookmarks API returned {Count} ids; applying to local presentations", bookmarkedIds.Count);
            await using ZaltaNix.Data.ZaltaNixDbContext db = await _dbFactory.CreateDbContextAsync();
            // All local presentations are loaded, and each one's flag is set from the server's set
            // of bookmarked ids.
            List<EntityPresentation> presentations = await db.Presentations.ToListAsync();
            foreach (EntityPresentation presentation in presentations)
            {
                presentation.IsBookmarked = bookmarkedIds.Contains(presentation.Id);
            }
            _ = await db.SaveChangesAsync();
            _logger.LogInformation("Synced {Count} bookmarks", bookmarkedIds.Count);
        }
        catch (Exception ex)
        {
            // A bookmark failure is only logged; the full sync still continues and can report
            // success.
            _logger.LogWarning(ex, "Failed to sync bookmarks");
        }
    }
}

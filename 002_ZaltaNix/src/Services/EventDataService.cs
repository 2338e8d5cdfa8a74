/*
 * Mirrors events and their attendees from the remote API into a local database and serves
 * filtered, sorted reads from that copy. Sync methods page through the API with a cursor, then
 * reconcile against stored rows by ID: matches are updated in place, new IDs are added and stored
 * IDs the API no longer returns are deleted, with one SaveChanges per call. Attendee writes go to
 * the API first and are mirrored locally only after it succeeds. Attendee changes that reach the
 * local store request an attendee full-text rebuild, which a shared lock coalesces into at most
 * one running background loop.
 */
using System.Diagnostics.CodeAnalysis;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

public sealed class EventDataService
{
    /// <summary>
    /// Items requested per API page. A list of 1,200 takes three requests of 500, 500 and 200 when
    /// the server returns a cursor after each of the first two pages.
    /// </summary>
    private const int PageSize = 500;
    /// <summary>Max concurrent attendee fetches per sync batch.</summary>
    private const int AttendeeSyncMaxDegreeOfParallelism = 3;
    private readonly IZaltaNixApi _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ILogger<EventDataService> _logger;
    private readonly SearchService _searchService;
    /// <summary>
    /// _ftsQueued records that a rebuild was requested since the current pass began, and
    /// _ftsRunning marks that a background rebuild loop exists. Both are read and written only
    /// under _ftsLock.
    /// </summary>
    private bool _ftsQueued;
    private bool _ftsRunning;

    /// <summary>
    /// Set only after a full event sync saves successfully. ResetSyncFlag clears it again.
    /// </summary>
    public bool HasSyncedThisSession { get; private set; }

    public void ResetSyncFlag() => HasSyncedThisSession = false;
    private readonly object _ftsLock = new();

    public EventDataService(IZaltaNixApi api, IDbContextFactory<ZaltaNixDbContext> dbFactory, ILogger<EventDataService> logger, SearchService searchService)
    {
        _api = api;
        _dbFactory = dbFactory;
        _logger = logger;
        _searchService = searchService;
    }

    /// <summary>
    /// Returns false instead of throwing on any failure, whether in API paging or in the save. In
    /// that case HasSyncedThisSession is left unchanged, and changes tracked before the failure are
    /// discarded with the context.
    /// </summary>
    public async Task<bool> SyncEventsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var events = await FetchAllEventsAsync(cancellationToken).ConfigureAwait(false);

            await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            // Loading every stored event into a dictionary keyed by Id lets each API event be
            // matched in memory. Whatever is left unmatched afterwards is treated as stale.
            var existing = await db.Events.ToDictionaryAsync(e => e.Id, cancellationToken).ConfigureAwait(false);
            foreach (var evt in events)
            {
                if (existing.TryGetValue(evt.Id, out var entity))
                {
                    evt.ApplyTo(entity);
                    // Only overwrite count when the response actually carries attendees.
                    if (evt.Attendees is { Count: > 0 })
                        entity.AttendeeCount = evt.Attendees.Count;
                }
                else
                    db.Events.Add(evt.ToEntity());
            }

            // Any stored event whose Id the API no longer returns is deleted. If the API returns
            // an empty list, every stored event is removed.
            var apiIds = events.Select(e => e.Id).ToHashSet();
            foreach (var stale in existing.Values.Where(e => !apiIds.Contains(e.Id)))
                db.Events.Remove(stale);

            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Synced {Count} events", events.Count);
            HasSyncedThisSession = true;
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing events");
            return false;
        }
    }

    /// <summary>
    /// Sync only active or future events, then fetch attendees for just those IDs.
    /// Uses bounded parallelism and schedules one FTS rebuild at the end.
    /// </summary>
    public async Task SyncEventsWithCurrentAttendeesAsync(CancellationToken cancellationToken = default)
    {
        // SyncEventsAsync reconciles every event first, and the date filter below only narrows
        // which events get an attendee pass. A failed event sync skips that pass entirely.
        if (!await SyncEventsAsync(cancellationToken).ConfigureAwait(false))
            return;

        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var now = DateTime.UtcNow;
        // An event is kept unless both its EndAt and its StartAt are known and in the past. An
        // event that started two days ago and ended yesterday is skipped, while one with no EndAt
        // is kept however old its StartAt is.
        var currentOrFutureIds = await db.Events
            .AsNoTracking()
            .Where(e => e.EndAt == null || e.EndAt >= now || e.StartAt == null || e.StartAt >= now)
            .Select(e => e.Id)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        if (currentOrFutureIds.Count == 0)
            return;

        var parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = AttendeeSyncMaxDegreeOfParallelism,
            CancellationToken = cancellationToken
        };

        // At most three events sync at once, and each call opens its own DbContext, so the
        // parallel bodies share no context. Per-event failures are caught and logged inside
        // SyncAttendeesAsync, so one failing event does not stop the others.
        await Parallel.ForEachAsync(currentOrFutureIds, parallelOptions, async (eventId, ct) =>
        {
            await SyncAttendeesAsync(eventId, ct, deferFtsRebuild: true).ConfigureAwait(false);
        }).ConfigureAwait(false);

        // Runs once after every attendee pass has finished, because each pass was told to defer
        // its own rebuild.
        ScheduleAttendeeFtsRebuild();
    }

    public Task<bool> SyncAttendeesAsync(int eventId, CancellationToken cancellationToken = default)
    {
        return SyncAttendeesAsync(eventId, cancellationToken, deferFtsRebuild: false);
    }

    /// <summary>
    /// Reconciles one event's attendees the same way events are reconciled, then sets the event's
    /// AttendeeCount to the fetched total. When deferFtsRebuild is true, the caller must schedule
    /// the rebuild itself after its batch.
    /// </summary>
    private async Task<bool> SyncAttendeesAsync(int eventId, CancellationToken cancellationToken, bool deferFtsRebuild)
    {
        try
        {
            var attendees = await FetchAllAttendeesAsync(eventId, cancellationToken).ConfigureAwait(false);

            await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            var existing = await db.Attendees
                .Where(a => a.EventId == eventId)
                .ToDictionaryAsync(a => a.Id, cancellationToken)
                .ConfigureAwait(false);

            foreach (var att in attendees)
            {
                if (existing.TryGetValue(att.Id, out var entity))
                    att.ApplyTo(entity);
                else
                    db.Attendees.Add(att.ToEntity());
            }

            // Ordinal comparison matches the string keys exactly, so IDs that differ only in case
            // count as different attendees.
            var apiIds = attendees.Select(a => a.Id).ToHashSet(StringComparer.Ordinal);
            foreach (var stale in existing.Values.Where(a => !apiIds.Contains(a.Id)))
                db.Attendees.Remove(stale);

            // Unlike the event sync, this count is overwritten even with zero. An event whose API
            // attendee list is empty ends with AttendeeCount 0.
            var evt = await db.Events.FindAsync([eventId], cancellationToken).ConfigureAwait(false);
            if (evt is not null)
                evt.AttendeeCount = attendees.Count;

            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Synced {Count} attendees for event {EventId}", attendees.Count, eventId);
            if (!deferFtsRebuild)
                ScheduleAttendeeFtsRebuild();
            return true;
        }
        catch (Refit.ApiException ex) when (ex.StatusCode is System.Net.HttpStatusCode.Unauthorized
                                            or System.Net.HttpStatusCode.Forbidden
                                            or System.Net.HttpStatusCode.NotFound)
        {
            // 401, 403 and 404 responses are treated as expected skips: they are logged as a
            // warning without the exception and return false. Any other failure falls through to
            // the error log below.
            _logger.LogWarning("Skipping attendee sync for event {EventId}: {StatusCode} ({Reason})",
                eventId, (int)ex.StatusCode, ex.ReasonPhrase ?? ex.StatusCode.ToString());
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing attendees for event {EventId}", eventId);
            return false;
        }
    }

    /// <summary>
    /// Coalesces rebuild requests. A call made while a rebuild loop is running only sets
    /// _ftsQueued, and the running loop then does another pass. Three calls during one rebuild
    /// therefore cause one extra rebuild, not three.
    /// </summary>
    private void ScheduleAttendeeFtsRebuild()
    {
        lock (_ftsLock)
        {
            _ftsQueued = true;
            if (_ftsRunning)
                return;
            _ftsRunning = true;
        }

        // Fire-and-forget background loop. The rebuild is passed the default token, so it is not
        // cancelled along with the caller's operation.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                lock (_ftsLock)
                {
                    // Clearing the flag before rebuilding means any request that arrives during
                    // the rebuild sets it again and forces one more pass, so that change is not
                    // missed.
                    _ftsQueued = false;
                }

                try
                {
                    await _searchService.RebuildAttendeeFtsAsync(default).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Failures are logged and not rethrown, so the loop still reaches the check
                    // below and clears _ftsRunning. Without this, _ftsRunning would stay true and
                    // later requests would never start a new loop.
                    _logger.LogWarning(ex, "Attendee FTS rebuild failed");
                }

                lock (_ftsLock)
                {
                    // Checking _ftsQueued and clearing _ftsRunning under the same lock the
                    // scheduler uses closes the gap where a request could arrive after the final
                    // pass with no loop left to serve it.
                    if (!_ftsQueued)
                    {
                        _ftsRunning = false;
                        break;
                    }
                }
            }
        });
    }

    /// <summary>
    /// Follows NextCursor until it is null or empty. A null page also yields a null cursor and ends
    /// the loop, and pages with no data add nothing.
    /// </summary>
    private async Task<List<EventResponse>> FetchAllEventsAsync(CancellationToken cancellationToken)
    {
        var all = new List<EventResponse>();
        string? cursor = null;
        do
        {
            var page = await _api.GetEventsPageAsync(PageSize, cursor).ConfigureAwait(false);
            if (page?.Data is { Count: > 0 })
                all.AddRange(page.Data);
            cursor = page?.NextCursor;
        }
        while (!string.IsNullOrEmpty(cursor));
        return all;
    }

    /// <summary>
    /// Same cursor loop as FetchAllEventsAsync, scoped to one event.
    /// </summary>
    private async Task<List<AttendeeResponse>> FetchAllAttendeesAsync(int eventId, CancellationToken cancellationToken)
    {
        var all = new List<AttendeeResponse>();
        string? cursor = null;
        do
        {
            var page = await _api.GetAttendeesPageAsync(eventId, PageSize, cursor).ConfigureAwait(false);
            if (page?.Data is { Count: > 0 })
                all.AddRange(page.Data);
            cursor = page?.NextCursor;
        }
        while (!string.IsNullOrEmpty(cursor));
        return all;
    }

    public async Task<List<EventEntity>> GetEventsAsync(string? searchQuery = null)
    {
        await using var db = await _dbFactory.CreateDbContextAsync().ConfigureAwait(false);
        // Reads are untracked because the context is disposed on return and the entities are only
        // handed out.
        IQueryable<EventEntity> query = db.Events.AsNoTracking().AsQueryable();
        if (!string.IsNullOrWhiteSpace(searchQuery))
        {
            var q = searchQuery.Trim();
            // The trimmed text is matched against Name or Location. Case sensitivity follows how
            // the database provider translates Contains.
            query = query.Where(e => e.Name.Contains(q) || (e.Location != null && e.Location.Contains(q)));
        }

        // Newest StartAt comes first, with Slug breaking ties so that events with equal dates come
        // back in a stable order.
        return await query.OrderByDescending(e => e.StartAt).ThenBy(e => e.Slug).ToListAsync().ConfigureAwait(false);
    }

    public async Task<List<AttendeeEntity>> GetAttendeesAsync(int eventId, string? searchQuery = null, string sortField = "createdAt")
    {
        await using var db = await _dbFactory.CreateDbContextAsync().ConfigureAwait(false);
        IQueryable<AttendeeEntity> query = db.Attendees.AsNoTracking().Where(a => a.EventId == eventId);
        if (!string.IsNullOrWhiteSpace(searchQuery))
        {
            // An attendee matches when any of the five name, email or company fields contains the
            // search text. Null fields are skipped.
            query = query.Where(a =>
                (a.Name != null && a.Name.Contains(searchQuery)) ||
                (a.FirstName != null && a.FirstName.Contains(searchQuery)) ||
                (a.LastName != null && a.LastName.Contains(searchQuery)) ||
                (a.Email != null && a.Email.Contains(searchQuery)) ||
                (a.Company != null && a.Company.Contains(searchQuery)));
        }

        // "slug" and "name" in any casing sort by Slug, then Name. Any other value, including the
        // default "createdAt", returns the newest attendees first.
        if (string.Equals(sortField, "slug", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(sortField, "name", StringComparison.OrdinalIgnoreCase))
            return await query.OrderBy(a => a.Slug).ThenBy(a => a.Name).ToListAsync().ConfigureAwait(false);

        return await query.OrderByDescending(a => a.CreatedAt).ToListAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The API call comes first, so if it throws, nothing is written locally. On success the local
    /// row is added, and the event's AttendeeCount is incremented rather than recounted.
    /// </summary>
    public async Task<AttendeeEntity?> CreateAttendeeAsync(int eventId, AttendeeRequest request)
    {
        try
        {
            var response = await _api.CreateAttendeeAsync(eventId, request).ConfigureAwait(false);
            var entity = response.ToEntity();
            await using var db = await _dbFactory.CreateDbContextAsync().ConfigureAwait(false);
            db.Attendees.Add(entity);
            var evt = await db.Events.FindAsync(eventId).ConfigureAwait(false);
            if (evt is not null) evt.AttendeeCount++;
            await db.SaveChangesAsync().ConfigureAwait(false);
            ScheduleAttendeeFtsRebuild();
            return entity;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating attendee for event {EventId}", eventId);
            return null;
        }
    }

    /// <summary>
    /// A null result means either a failure or that the attendee is not stored locally. In the
    /// second case the API update has already succeeded.
    /// </summary>
    public async Task<AttendeeEntity?> UpdateAttendeeAsync(string attendeeId, AttendeeRequest request)
    {
        try
        {
            var response = await _api.UpdateAttendeeAsync(attendeeId, request).ConfigureAwait(false);
            await using var db = await _dbFactory.CreateDbContextAsync().ConfigureAwait(false);
            var entity = await db.Attendees.FindAsync(attendeeId).ConfigureAwait(false);
            if (entity is not null)
            {
                response.ApplyTo(entity);
                await db.SaveChangesAsync().ConfigureAwait(false);
                ScheduleAttendeeFtsRebuild();
            }
            return entity;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating attendee {AttendeeId}", attendeeId);
            return null;
        }
    }

    /// <summary>
    /// Returns true once the API delete succeeds, even when no local row exists. The event count is
    /// decremented only for a row actually removed, and never below zero.
    /// </summary>
    public async Task<bool> DeleteAttendeeAsync(int eventId, string attendeeId)
    {
        try
        {
            await _api.DeleteAttendeeAsync(attendeeId).ConfigureAwait(false);
            await using var db = await _dbFactory.CreateDbContextAsync().ConfigureAwait(false);
            var entity = await db.Attendees.FindAsync(attendeeId).ConfigureAwait(false);
            if (entity is not null)
            {
                db.Attendees.Remove(entity);
                var evt = await db.Events.FindAsync(eventId).ConfigureAwait(false);
                if (evt is not null && evt.AttendeeCount > 0)
                    evt.AttendeeCount--;
                await db.SaveChangesAsync().ConfigureAwait(false);
                ScheduleAttendeeFtsRebuild();
            }
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting attendee {AttendeeId}", attendeeId);
            return false;
        }
    }
}

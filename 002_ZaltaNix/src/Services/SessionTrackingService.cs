/*
 * Records presentation sessions and their tracked events in the local database, and uploads queued
 * events to the server. StartSessionAsync and EndSessionAsync write session rows and keep an
 * in-memory map of start times, which LogEventAsync uses to stamp each event with elapsed session
 * time. LogEventAsync saves each event as queued and schedules a flush after a 400 ms quiet
 * period, so a burst of logs leads to a single upload pass. FlushPendingEventsAsync lets at most
 * one pass run at a time. Each pass posts waiting events oldest first, deletes those whose post
 * returns without error, leaves failures queued for a later pass, and reports the remaining queue
 * depth as a metric.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.OpenTelemetry;
using ZaltaNix.Models.Requests;

namespace ZaltaNix.Services;

public sealed class SessionTrackingService : ISessionTrackingService
{
    /// <summary>
    /// Each new log restarts this delay, so a debounced flush runs only after 400 ms pass with no
    /// further logged events.
    /// </summary>
    private static readonly TimeSpan FlushDebounce = TimeSpan.FromMilliseconds(400);

    /// <summary>
    /// Memo of the team CRM provider for one flush pass. Resolved separates "looked up and got
    /// null" from "not looked up yet", so a null result is not queried again for every event.
    /// </summary>
    private sealed class CrmProviderCache
    {
        public bool Resolved;
        public string? Value;
    }

    /// <summary>
    /// The flush and the queue-depth count select rows whose status is Pending or Queued.
    /// LogEventAsync writes Queued, and a failed post is reset to Queued.
    /// </summary>
    public const int StatusPending = 0;
    public const int StatusQueued = 1;
    public const int StatusProcessed = 200;
    public const int StatusClientError = 400;
    public const int StatusBadEvent = 422;

    private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
    private readonly IZaltaNixApi _api;
    private readonly IConnectivityService _connectivity;
    private readonly ISettingsService _settings;
    private readonly ILogger<SessionTrackingService> _logger;
    /// <summary>
    /// Capacity-one gate. FlushPendingEventsAsync tries it without waiting, so a caller that
    /// overlaps a running pass reschedules instead of blocking.
    /// </summary>
    private readonly SemaphoreSlim _flushGate = new(1, 1);
    /// <summary>
    /// Ids of events being posted right now. A pass skips any id that another pass has already
    /// begun.
    /// </summary>
    private readonly DeviceEventInFlightSet _inFlight = new();
    /// <summary>
    /// Token source for the currently scheduled debounced flush. It is replaced under _debounceLock
    /// each time a flush is scheduled.
    /// </summary>
    private CancellationTokenSource? _debounceCts;
    private readonly object _debounceLock = new();
    /// <summary>
    /// Session id to UTC start time. Filled on start, or lazily by the first event of a session not
    /// yet cached, and removed when the session ends.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _sessionStartedAt = new(StringComparer.Ordinal);

    public SessionTrackingService(
        IDbContextFactory<ZaltaNixDbContext> dbContextFactory,
        IZaltaNixApi api,
        IConnectivityService connectivity,
        ISettingsService settings,
        ILogger<SessionTrackingService> logger)
    {
        _dbContextFactory = dbContextFactory;
        _api = api;
        _connectivity = connectivity;
        _settings = settings;
        _logger = logger;
    }

    public async Task<DeviceSessionEntity> StartSessionAsync(
        int presentationId,
        string? crmObjectId = null,
        string? sessionDataJson = null,
        string? crmRelatedObject = null,
        string? playlistUuid = null)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();

        // A blank sessionDataJson is stored as null. Current marks the session as active until
        // EndSessionAsync clears it.
        var session = new DeviceSessionEntity
        {
            Id = Guid.NewGuid().ToString(),
            PresentationId = presentationId,
            StartedAt = DateTime.UtcNow,
            Current = true,
            CrmRelatedId = crmObjectId,
            CrmRelatedObject = crmRelatedObject,
            Data = string.IsNullOrWhiteSpace(sessionDataJson) ? null : sessionDataJson,
            PlaylistUuid = PlaylistPlayback.EventPlaylistUuid(playlistUuid)
        };

        db.DeviceSessions.Add(session);
        await db.SaveChangesAsync();
        // The start time is cached only after the row is saved, so the cache never holds a session
        // the database lacks.
        if (session.StartedAt is { } startedAt)
            _sessionStartedAt[session.Id] = startedAt;

        _logger.LogInformation("Session {SessionId} started for presentation {PresentationId}", session.Id, presentationId);
        return session;
    }

    public async Task ApplySessionDeepLinkAsync(
        string sessionId,
        string sessionDataJson,
        string? crmObjectId = null,
        string? crmRelatedObject = null)
    {
        // Only arguments with non-blank values overwrite fields; blank ones keep existing values.
        // An unknown session id returns without saving.
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var session = await db.DeviceSessions.FindAsync(sessionId);
        if (session is null) return;

        if (!string.IsNullOrWhiteSpace(sessionDataJson))
            session.Data = sessionDataJson;
        if (!string.IsNullOrWhiteSpace(crmObjectId))
            session.CrmRelatedId = crmObjectId;
        if (!string.IsNullOrWhiteSpace(crmRelatedObject))
            session.CrmRelatedObject = crmRelatedObject;

        await db.SaveChangesAsync();
    }

    public async Task EndSessionAsync(string sessionId)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var session = await db.DeviceSessions.FindAsync(sessionId);
        if (session is null) return;

        session.EndedAt = DateTime.UtcNow;
        session.Current = false;
        // Example: a start of 10:00:00.000 and an end of 10:02:30.500 give 150500 ms. A session
        // with no StartedAt gets 0.
        session.DurationMs = session.StartedAt.HasValue
            ? (long)(session.EndedAt.Value - session.StartedAt.Value).TotalMilliseconds
            : 0;

        await db.SaveChangesAsync();
        // Removing the entry keeps the map from growing. A later event for this id re-reads the
        // start from the database and caches it again.
        _sessionStartedAt.TryRemove(sessionId, out _);
        _logger.LogInformation("Session {SessionId} ended, duration {DurationMs}ms", sessionId, session.DurationMs);

        // Awaited directly rather than debounced, so events up to the end of the session upload
        // right away when online.
        await FlushPendingEventsAsync();
    }

    public async Task LogEventAsync(string sessionId, string category, string action, string? uri = null, string? data = null)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync().ConfigureAwait(false);
        var now = DateTime.UtcNow;
        // Stays 0 when the session is neither cached nor found in the database, or the row has no
        // start time.
        long sessionDurationMs = 0;
        if (_sessionStartedAt.TryGetValue(sessionId, out var startedAt))
        {
            sessionDurationMs = (long)(now - startedAt).TotalMilliseconds;
        }
        else
        {
            var cachedStart = await db.DeviceSessions.FindAsync(sessionId).ConfigureAwait(false);
            if (cachedStart?.StartedAt is { } dbStartedAt)
            {
                _sessionStartedAt[sessionId] = dbStartedAt;
                sessionDurationMs = (long)(now - dbStartedAt).TotalMilliseconds;
            }
        }

        // EventAtMs comes from a second clock read, so it can differ slightly from EventAt. The
        // flush orders events by EventAtMs.
        db.DeviceEvents.Add(new DeviceEventEntity
        {
            Id = Guid.NewGuid().ToString(),
            SessionId = sessionId,
            Method = "trackevent",
            EventAt = now,
            CreatedAt = now,
            EventAtMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Category = category,
            Action = action,
            Uri = uri ?? string.Empty,
            Data = data,
            StatusCode = StatusQueued,
            SessionDurationMs = sessionDurationMs
        });

        await db.SaveChangesAsync().ConfigureAwait(false);
        // The flush is scheduled, not awaited, so logging returns once the local save is done,
        // even while offline.
        ScheduleDebouncedFlush();
    }

    public async Task FlushPendingEventsAsync()
    {
        // Zero timeout: returns false at once if another pass holds the gate. Rescheduling ensures
        // events saved during that pass are still picked up by a later one.
        if (!await _flushGate.WaitAsync(0))
        {
            ScheduleDebouncedFlush();
            return;
        }

        try
        {
            try
            {
                // While offline nothing is posted or removed; only the queue depth is recorded.
                if (!_connectivity.IsConnected)
                {
                    _logger.LogDebug("Skipping device event flush — offline");
                    await RecordQueueDepthAsync().ConfigureAwait(false);
                    return;
                }

                await using var db = await _dbContextFactory.CreateDbContextAsync();

                var pending = await db.DeviceEvents
                    .Where(e => e.StatusCode == StatusPending || e.StatusCode == StatusQueued)
                    .OrderBy(e => e.EventAtMs)
                    .ToListAsync();
                // Both caches live for one pass, so events from the same session share parsed
                // session data and a single CRM provider lookup.
                var sessionDataCache = new Dictionary<string, JsonNode>(StringComparer.Ordinal);
                var crmProviderCache = new CrmProviderCache();

                if (pending.Count == 0)
                {
                    OpenTelemetryService.RecordOfflineQueueDepth("events", 0);
                    return;
                }

                foreach (var ev in pending)
                {
                    if (!_inFlight.TryBegin(ev.Id))
                    {
                        _logger.LogDebug("Skipping in-flight device event {EventId}", ev.Id);
                        continue;
                    }

                    try
                    {
                        var session = ev.SessionId is not null
                            ? await db.DeviceSessions.FindAsync(ev.SessionId)
                            : null;

                        if (session is null && !string.IsNullOrEmpty(ev.SessionId))
                        {
                            session = await db.DeviceSessions.FindAsync(ev.SessionId);

                            // A missing session does not stop the post. The event is sent with
                            // empty session fields and "0" as its start time.
                            if (session is null)
                            {
                                _logger.LogWarning(
                                    "Device event {EventId} missing session {SessionId} — posting without session context",
                                    ev.Id,
                                    ev.SessionId);
                            }
                        }

                        List<SessionEntityItem>? sessionEntities = null;
                        // On a presentation close event for a session with a presentation, every
                        // customer marked current is attached. With none, SessionEntities stays
                        // null.
                        if (string.Equals(ev.Category, "presentation", StringComparison.OrdinalIgnoreCase)
                            && string.Equals(ev.Action, "close", StringComparison.OrdinalIgnoreCase)
                            && session?.PresentationId.HasValue == true)
                        {
                            var customers = await db.Customers.Where(c => c.IsCurrent).ToListAsync();
                            if (customers.Count > 0)
                            {
                                sessionEntities = customers.Select(c => new SessionEntityItem
                                {
                                    Id = c.ObjectId,
                                    ObjectId = c.ObjectId,
                                    Object = c.Object,
                                    Name = c.Name
                                }).ToList();
                            }
                        }

                        var crmProvider = await ResolveTeamCrmProviderAsync(db, session, crmProviderCache);
                        var request = CreateDeviceEventRequest(
                            ev,
                            session,
                            sessionEntities,
                            crmProvider,
                            sessionDataCache);
                        // Remove only marks the row in the tracked context. Nothing is deleted
                        // until SaveChangesAsync after the loop, so if that save fails, the posted
                        // events stay queued and can be sent again.
                        await _api.PostDeviceEventAsync(request);
                        db.DeviceEvents.Remove(ev);
                    }
                    catch (Exception ex)
                    {
                        // The failed event keeps its EventAtMs, so it is retried in its original
                        // order on the next pass.
                        ev.StatusCode = StatusQueued;
                        _logger.LogWarning(ex, "Failed to flush event {EventId} ({Category}/{Action})", ev.Id, ev.Category, ev.Action);
                    }
                    finally
                    {
                        // Released in finally so an id never stays blocked after an exception.
                        _inFlight.End(ev.Id);
                    }
                }

                // One save applies all deletions and status resets from this pass.
                await db.SaveChangesAsync();
                await RecordQueueDepthAsync(db).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. The outer finally still releases the gate, so
                // later passes can run.
                _logger.LogError(ex, "Error flushing device events");
            }
        }
        finally
        {
            _flushGate.Release();
        }
    }

    /// <summary>
    /// Reuses the caller's context when one is given, otherwise opens its own. Failures are
    /// swallowed so metrics can't affect a flush.
    /// </summary>
    private async Task RecordQueueDepthAsync(ZaltaNixDbContext? db = null)
    {
        try
        {
            if (db is not null)
            {
                await RecordQueueDepthCoreAsync(db).ConfigureAwait(false);
                return;
            }

            await using var created = await _dbContextFactory.CreateDbContextAsync().ConfigureAwait(false);
            await RecordQueueDepthCoreAsync(created).ConfigureAwait(false);
        }
        catch
        {
            // Metrics must never break flush paths — offline, auth, or DB transient errors.
        }
    }

    private static async Task RecordQueueDepthCoreAsync(ZaltaNixDbContext db)
    {
        // Counts without tracking. When called after a flush, the save has already applied that
        // pass's deletions, so the count reflects what remains.
        var count = await db.DeviceEvents.AsNoTracking()
            .CountAsync(e => e.StatusCode == SessionTrackingService.StatusPending ||
                             e.StatusCode == SessionTrackingService.StatusQueued)
            .ConfigureAwait(false);
        OpenTelemetryService.RecordOfflineQueueDepth("events", count);
    }

    public static DeviceEventRequest CreateDeviceEventRequest(
        DeviceEventEntity ev,
        DeviceSessionEntity? session,
        List<SessionEntityItem>? sessionEntities,
        string? teamCrmProvider,
        Dictionary<string, JsonNode>? sessionDataCache = null)
    {
        // Timestamps become Unix-second strings, with "0" for a missing value. SessionEndedAt
        // stays null while the session is open.
        var request = new DeviceEventRequest
        {
            Id = ev.Id,
            EventAt = ToUnixSeconds(ev.EventAt),
            Category = ev.Category ?? string.Empty,
            Action = ev.Action ?? string.Empty,
            Uri = ev.Uri ?? string.Empty,
            SessionId = ev.SessionId ?? string.Empty,
            SessionStartedAt = ToUnixSeconds(session?.StartedAt),
            PresentationId = session?.PresentationId?.ToString(),
            EventAtMs = ev.EventAtMs,
            DurationMs = ev.DurationMs,
            SessionDurationMs = ev.SessionDurationMs,
            SessionEndedAt = session?.EndedAt is { } endedAt
                ? ToUnixSeconds(endedAt)
                : null,
            Data = ev.Data,
            SessionEntities = sessionEntities,
            SessionData = ResolveSessionData(session, sessionDataCache),
            Playlist = PlaylistPlayback.EventPlaylistUuid(session?.PlaylistUuid)
        };

        // CRM fields are set only when a provider is known and the session has both a related
        // object and a related id; otherwise they are left unset.
        if (!string.IsNullOrWhiteSpace(teamCrmProvider) &&
            !string.IsNullOrWhiteSpace(session?.CrmRelatedObject) &&
            !string.IsNullOrWhiteSpace(session.CrmRelatedId))
        {
            request.SessionCrmProvider = teamCrmProvider;
            request.SessionCrmRelatedObject = session.CrmRelatedObject;
            request.SessionCrmRelatedId = session.CrmRelatedId;
        }

        return request;
    }

    private static JsonNode ResolveSessionData(DeviceSessionEntity? session, Dictionary<string, JsonNode>? cache)
    {
        // Without a cache or a session id, the data is parsed on every call. Otherwise each
        // session's parse is stored and reused for later events in the same pass.
        if (cache is null || string.IsNullOrEmpty(session?.Id))
            return ParseSessionData(session?.Data);

        if (cache.TryGetValue(session.Id, out var cached))
            return cached;

        var parsed = ParseSessionData(session.Data);
        cache[session.Id] = parsed;
        return parsed;
    }

    public static JsonNode ParseSessionData(string? data)
    {
        // Blank input, invalid JSON, and the JSON literal null all yield an empty array, so the
        // request always carries a node. For example, "{\"a\":1}" yields an object.
        if (string.IsNullOrWhiteSpace(data))
            return new JsonArray();

        try
        {
            return JsonNode.Parse(data) ?? new JsonArray();
        }
        catch
        {
            return new JsonArray();
        }
    }

    private async Task<string?> ResolveTeamCrmProviderAsync(
        ZaltaNixDbContext db,
        DeviceSessionEntity? session,
        CrmProviderCache cache)
    {
        // Sessions without a complete CRM link return null without touching the cache, so they
        // never settle the provider for later events.
        if (session is null ||
            string.IsNullOrWhiteSpace(session.CrmRelatedObject) ||
            string.IsNullOrWhiteSpace(session.CrmRelatedId))
            return null;

        if (cache.Resolved)
            return cache.Value;

        // The provider stored in settings takes precedence. The team row in the database is read
        // only when that value is blank.
        var cached = _settings.GetValue<string?>("CrmProvider", null);
        if (!string.IsNullOrWhiteSpace(cached))
        {
            cache.Resolved = true;
            cache.Value = cached;
            return cached;
        }

        // With no team id, null is memoized as resolved, so the remaining events skip both
        // lookups.
        if (_settings.TeamId is not { } teamId)
        {
            cache.Resolved = true;
            return null;
        }

        cache.Value = await db.Teams.AsNoTracking()
            .Where(t => t.Id == teamId)
            .Select(t => t.CrmProvider)
            .FirstOrDefaultAsync();
        cache.Resolved = true;
        return cache.Value;
    }

    public static string ToUnixSeconds(DateTime? utc)
    {
        if (utc is null)
            return "0";

        var dt = utc.Value;
        // Local times are converted to UTC, and Unspecified is taken as already UTC. Example:
        // 1970-01-01 00:01:00 UTC gives "60".
        var utcTime = dt.Kind switch
        {
            DateTimeKind.Utc => dt,
            DateTimeKind.Local => dt.ToUniversalTime(),
            _ => DateTime.SpecifyKind(dt, DateTimeKind.Utc)
        };

        return new DateTimeOffset(utcTime).ToUnixTimeSeconds().ToString();
    }

    private void ScheduleDebouncedFlush()
    {
        CancellationToken token;
        // The lock keeps exactly one token current. Cancelling the previous one makes its pending
        // delay throw, and only the newest schedule reaches the flush.
        lock (_debounceLock)
        {
            _debounceCts?.Cancel();
            _debounceCts?.Dispose();
            var cts = new CancellationTokenSource();
            _debounceCts = cts;
            token = cts.Token;

            // CancellationToken.None lets the task always start; cancellation acts only through
            // the delay. Exceptions stay inside this discarded task and are only logged.
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(FlushDebounce, token);
                    if (token.IsCancellationRequested) return;
                    await FlushPendingEventsAsync();
                }
                catch (OperationCanceledException)
                {
                    // Replaced by a later log — expected.
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Debounced flush failed");
                }
            }, CancellationToken.None);
        }
    }
}

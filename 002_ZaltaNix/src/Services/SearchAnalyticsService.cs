/*
 * Keeps a local database outbox of search events and of result opens, and uploads both to the API
 * in batches. Callers add rows through InsertEventAsync and RecordOpenFromSearchIfNeededAsync. A
 * timer set up by Start calls SyncAsync, which drains events and then opens, each in chunks of the
 * 500 oldest unsynced rows. The server's per-row results decide whether a row becomes synced, is
 * dropped (synced, but its error kept), or stays unsynced with its error recorded for a later run.
 * Open dedupe keys live only in memory, under a lock, and Stop clears them.
 */
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Requests;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

public sealed class SearchAnalyticsService
{
    /// <summary>
    /// Rows per request. A chunk shorter than this means the outbox held no more unsynced rows, and
    /// that ends the drain loop.
    /// </summary>
    private const int BatchSize = 500;
    /// <summary>
    /// Caps each drain at 20 × 500 = 10,000 rows per table per run. Anything beyond waits for a
    /// later run.
    /// </summary>
    private const int MaxChunksPerSync = 20;
    /// <summary>
    /// SyncAsync returns without work if the previous run started less than 15 seconds ago. The
    /// timer ticks every 60 seconds, so this mainly limits extra direct calls.
    /// </summary>
    private static readonly TimeSpan RateLimitInterval = TimeSpan.FromSeconds(15);

    private readonly IZaltaNixApi _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
    private readonly Contracts.ISettingsService _settings;
    private readonly ILogger<SearchAnalyticsService> _logger;

    private Timer? _timer;
    /// <summary>
    /// Re-entry guard: set when a run passes its checks and cleared in a finally block, so an
    /// exception still resets it.
    /// </summary>
    private bool _isSyncing;
    /// <summary>
    /// UTC start time of the last run that passed the guards. It stays null until the first run.
    /// </summary>
    private DateTime? _lastSyncDate;
    /// <summary>
    /// Holds keys of the form "searchEventUuid|presentationId" already written to the opens outbox,
    /// compared ordinally. The set is memory only, so dedupe does not survive Stop or a process
    /// restart.
    /// </summary>
    private readonly HashSet<string> _enqueuedOpenKeys = new(StringComparer.Ordinal);
    /// <summary>
    /// Guards every read and write of the key set, because record calls and Stop can run
    /// concurrently.
    /// </summary>
    private readonly object _openDedupeLock = new();

    public SearchAnalyticsService(
        IZaltaNixApi api,
        IDbContextFactory<ZaltaNixDbContext> dbContextFactory,
        Contracts.ISettingsService settings,
        ILogger<SearchAnalyticsService> logger)
    {
        _api = api;
        _dbContextFactory = dbContextFactory;
        _settings = settings;
        _logger = logger;
    }

    public bool IsSyncing => _isSyncing;

    /// <summary>
    /// Calling this again while a timer exists does nothing. The first sync fires 45 seconds after
    /// Start, then every 60 seconds. The callback discards the returned task, so any exception
    /// escaping SyncAsync is never observed.
    /// </summary>
    public void Start()
    {
        if (_timer != null) return;
        _timer = new Timer(
            state => _ = SyncAsync(),
            null,
            TimeSpan.FromSeconds(45),
            TimeSpan.FromSeconds(60));
    }

    /// <summary>
    /// Disposing the timer stops further ticks, but a sync already in progress runs to completion.
    /// Clearing the set lets an open recorded before Stop be recorded again later.
    /// </summary>
    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
        lock (_openDedupeLock) _enqueuedOpenKeys.Clear();
    }

    /// <summary>
    /// Writes one event row through its own short-lived context. Any failure, including
    /// cancellation, is logged and swallowed, so the caller never sees it and the event is not
    /// stored.
    /// </summary>
    public async Task InsertEventAsync(PresentationSearchEventLocalEntity entity, CancellationToken ct = default)
    {
        try
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
            db.PresentationSearchEventsLocal.Add(entity);
            await db.SaveChangesAsync(ct).ConfigureAwait(false);
            _logger.LogDebug("SearchAnalytics: event outbox uuid={Uuid} query={Query} hits={Hits}",
                entity.Uuid, entity.QueryRaw, entity.HitCount);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "SearchAnalytics: event insert failed uuid={Uuid}", entity.Uuid);
        }
    }

    public async Task RecordOpenFromSearchIfNeededAsync(
        PresentationSearchAnalytics.OpenFromSearchContext context,
        CancellationToken ct = default)
    {
        // A null result means the context does not call for an open row, so nothing is stored or
        // deduped.
        var entity = PresentationSearchAnalytics.MakeLocalSearchOpenIfNeeded(context);
        if (entity == null) return;

        // For example, event "abc" and presentation 42 give "abc|42". A null event uuid
        // interpolates as empty, giving "|42", so all such opens of one presentation share a key.
        var key = $"{entity.SearchEventUuid}|{entity.PresentationId}";
        lock (_openDedupeLock)
        {
            // The key is reserved before the database write, so concurrent calls for the same pair
            // store only one row.
            if (!_enqueuedOpenKeys.Add(key))
            {
                _logger.LogDebug(
                    "SearchAnalytics: open deduped presentation={Id} event={Event}",
                    entity.PresentationId, entity.SearchEventUuid);
                return;
            }
        }

        try
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct).ConfigureAwait(false);
            db.PresentationSearchOpensLocal.Add(entity);
            await db.SaveChangesAsync(ct).ConfigureAwait(false);
            _logger.LogDebug(
                "SearchAnalytics: open outbox uuid={Uuid} presentation={Id} rank={Rank}",
                entity.Uuid, entity.PresentationId, entity.ResultRank);
        }
        catch (Exception ex)
        {
            // Releasing the key after a failed insert lets a later call for the same pair try
            // again.
            lock (_openDedupeLock) _enqueuedOpenKeys.Remove(key);
            _logger.LogWarning(ex, "SearchAnalytics: open insert failed uuid={Uuid}", entity.Uuid);
        }
    }

    public async Task SyncAsync()
    {
        // The checks run in this order: already running, no API token, then the rate limit. Each
        // of them returns quietly.
        if (_isSyncing) return;
        if (!_settings.HasApiToken) return;
        if (_lastSyncDate.HasValue && DateTime.UtcNow - _lastSyncDate.Value < RateLimitInterval) return;

        _isSyncing = true;
        try
        {
            // The time is stamped before draining, so a run that fails still counts toward the
            // 15-second interval.
            _lastSyncDate = DateTime.UtcNow;
            await DrainEventsAsync().ConfigureAwait(false);
            // A failed events batch only breaks the events loop, so opens still drain. An
            // exception thrown out of DrainEventsAsync skips opens and propagates to the caller.
            await DrainOpensAsync().ConfigureAwait(false);
        }
        finally
        {
            _isSyncing = false;
        }
    }

    /// <summary>
    /// Each chunk uses a fresh context and reads the oldest unsynced events by QueriedAtMs. Rows
    /// given a retry result stay unsynced, so a later chunk in the same run can read them again.
    /// </summary>
    private async Task DrainEventsAsync()
    {
        for (var chunk = 0; chunk < MaxChunksPerSync; chunk++)
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync().ConfigureAwait(false);

            var rows = await db.PresentationSearchEventsLocal
                .Where(e => !e.IsSynced)
                .OrderBy(e => e.QueriedAtMs)
                .Take(BatchSize)
                .ToListAsync()
                .ConfigureAwait(false);

            if (rows.Count == 0) break;

            // Payload order matches row order. ApplyEventResultsAsync relies on this by passing
            // each row's index to ResultRow.
            var payload = rows.Select(ToEventPayload).ToList();

            try
            {
                var response = await _api.PostPresentationSearchEventsBatchAsync(
                    new PresentationSearchEventsBatchRequest { Events = payload })
                    .ConfigureAwait(false);

                await ApplyEventResultsAsync(db, rows, response).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A whole-batch failure stamps the error on every row of the chunk and leaves them
                // unsynced. Breaking avoids re-reading and resending the same oldest rows straight
                // away.
                await MarkEventsFailedAsync(db, rows, ex.Message).ConfigureAwait(false);
                _logger.LogWarning(ex, "SearchAnalytics: events batch failed — stopping drain");
                break;
            }

            // A partial chunk means the query already returned every unsynced row.
            if (rows.Count < BatchSize) break;
        }
    }

    /// <summary>
    /// Same chunking and failure rules as DrainEventsAsync, applied to opens ordered by
    /// ClickedAtMs.
    /// </summary>
    private async Task DrainOpensAsync()
    {
        for (var chunk = 0; chunk < MaxChunksPerSync; chunk++)
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync().ConfigureAwait(false);

            var rows = await db.PresentationSearchOpensLocal
                .Where(e => !e.IsSynced)
                .OrderBy(e => e.ClickedAtMs)
                .Take(BatchSize)
                .ToListAsync()
                .ConfigureAwait(false);

            if (rows.Count == 0) break;

            var payload = rows.Select(ToOpenPayload).ToList();

            try
            {
                var response = await _api.PostPresentationSearchOpensBatchAsync(
                    new PresentationSearchOpensBatchRequest { Opens = payload })
                    .ConfigureAwait(false);

                await ApplyOpenResultsAsync(db, rows, response).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await MarkOpensFailedAsync(db, rows, ex.Message).ConfigureAwait(false);
                _logger.LogWarning(ex, "SearchAnalytics: opens batch failed — stopping drain");
                break;
            }

            if (rows.Count < BatchSize) break;
        }
    }

    /// <summary>
    /// Sorts each row into success, dropped or retry using the index, uuid and batch size passed to
    /// ResultRow. It then applies set-based updates straight in the database. These bypass the
    /// change tracker, so the loaded row objects are not modified.
    /// </summary>
    private async Task ApplyEventResultsAsync(
        ZaltaNixDbContext db,
        List<PresentationSearchEventLocalEntity> rows,
        Models.Responses.PresentationSearchBatchResponse response)
    {
        var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var successIds = new List<int>();
        var dropped = new List<(int Id, string Error)>();
        var retry = new List<(int Id, string Error)>();

        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            var result = Models.Responses.PresentationSearchBatchResponse.ResultRow(i, row.Uuid, rows.Count, response);
            // Success marks the row synced with its error cleared, so it is never sent again.
            if (result.IsOutboxSuccess)
            {
                successIds.Add(row.Id);
                continue;
            }

            // The permanent check takes the raw result.Error, not the "rejected" fallback.
            // Permanent rejects are dropped: marked synced so they stop resending, with the error
            // kept. Other rejects are retried.
            if (result.IsRejected)
            {
                var error = result.Error ?? "rejected";
                if (Models.Responses.PresentationSearchBatchResponse.IsPermanentRejectError(result.Error))
                    dropped.Add((row.Id, error));
                else
                    retry.Add((row.Id, error));
            }
            else
            {
                // Any status that is neither success nor rejected is retried, with
                // "unknown_status" when the server gave no error.
                retry.Add((row.Id, result.Error ?? "unknown_status"));
            }
        }

        if (successIds.Count > 0)
        {
            await db.PresentationSearchEventsLocal
                .Where(e => successIds.Contains(e.Id))
                .ExecuteUpdateAsync(s => s
                    .SetProperty(e => e.IsSynced, true)
                    .SetProperty(e => e.LastSyncAttemptMs, nowMs)
                    .SetProperty(e => e.SyncError, (string?)null))
                .ConfigureAwait(false);
        }

        // Grouping by error means one UPDATE per distinct message. For example, three rows failing
        // with "x" and two with "y" need two statements.
        foreach (var group in dropped.GroupBy(x => x.Error))
        {
            var ids = group.Select(x => x.Id).ToList();
            var err = Truncate(group.Key);
            await db.PresentationSearchEventsLocal
                .Where(e => ids.Contains(e.Id))
                .ExecuteUpdateAsync(s => s
                    .SetProperty(e => e.IsSynced, true)
                    .SetProperty(e => e.LastSyncAttemptMs, nowMs)
                    .SetProperty(e => e.SyncError, err))
                .ConfigureAwait(false);
            _logger.LogInformation(
                "SearchAnalytics: dropped {Count} events error={Error}", ids.Count, group.Key);
        }

        // Retry rows keep IsSynced false, so a later drain sends them again with their latest
        // error recorded.
        foreach (var group in retry.GroupBy(x => x.Error))
        {
            var ids = group.Select(x => x.Id).ToList();
            var err = Truncate(group.Key);
            await db.PresentationSearchEventsLocal
                .Where(e => ids.Contains(e.Id))
                .ExecuteUpdateAsync(s => s
                    .SetProperty(e => e.LastSyncAttemptMs, nowMs)
                    .SetProperty(e => e.SyncError, err))
                .ConfigureAwait(false);
        }

        _logger.LogInformation(
            "SearchAnalytics: events batch created={Created} duplicates={Dup} rejected={Rej}",
            response.Created, response.Duplicates, response.Rejected);
    }

    /// <summary>
    /// Uses the same classification and update rules as ApplyEventResultsAsync, applied to open
    /// rows. Unlike events, dropped opens are not logged per group.
    /// </summary>
    private async Task ApplyOpenResultsAsync(
        ZaltaNixDbContext db,
        List<PresentationSearchOpenLocalEntity> rows,
        Models.Responses.PresentationSearchBatchResponse response)
    {
        var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var successIds = new List<int>();
        var dropped = new List<(int Id, string Error)>();
        var retry = new List<(int Id, string Error)>();

        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            var result = Models.Responses.PresentationSearchBatchResponse.ResultRow(i, row.Uuid, rows.Count, response);
            if (result.IsOutboxSuccess)
            {
                successIds.Add(row.Id);
                continue;
            }

            if (result.IsRejected)
            {
                var error = result.Error ?? "rejected";
                if (Models.Responses.PresentationSearchBatchResponse.IsPermanentRejectError(result.Error))
                    dropped.Add((row.Id, error));
                else
                    retry.Add((row.Id, error));
            }
            else
            {
                retry.Add((row.Id, result.Error ?? "unknown_status"));
            }
        }

        if (successIds.Count > 0)
        {
            await db.PresentationSearchOpensLocal
                .Where(e => successIds.Contains(e.Id))
                .ExecuteUpdateAsync(s => s
                    .SetProperty(e => e.IsSynced, true)
                    .SetProperty(e => e.LastSyncAttemptMs, nowMs)
                    .SetProperty(e => e.SyncError, (string?)null))
                .ConfigureAwait(false);
        }

        foreach (var group in dropped.GroupBy(x => x.Error))
        {
            var ids = group.Select(x => x.Id).ToList();
            var err = Truncate(group.Key);
            await db.PresentationSearchOpensLocal
                .Where(e => ids.Contains(e.Id))
                .ExecuteUpdateAsync(s => s
                    .SetProperty(e => e.IsSynced, true)
                    .SetProperty(e => e.LastSyncAttemptMs, nowMs)
                    .SetProperty(e => e.SyncError, err))
                .ConfigureAwait(false);
        }

        foreach (var group in retry.GroupBy(x => x.Error))
        {
            var ids = group.Select(x => x.Id).ToList();
            var err = Truncate(group.Key);
            await db.PresentationSearchOpensLocal
                .Where(e => ids.Contains(e.Id))
                .ExecuteUpdateAsync(s => s
                    .SetProperty(e => e.LastSyncAttemptMs, nowMs)
                    .SetProperty(e => e.SyncError, err))
                .ConfigureAwait(false);
        }

        _logger.LogInformation(
            "SearchAnalytics: opens batch created={Created} duplicates={Dup} rejected={Rej}",
            response.Created, response.Duplicates, response.Rejected);
    }

    /// <summary>
    /// Records a batch-level failure on every row in the chunk. It stamps the attempt time and
    /// error but leaves IsSynced false, so every row is retried.
    /// </summary>
    private static async Task MarkEventsFailedAsync(
        ZaltaNixDbContext db,
        List<PresentationSearchEventLocalEntity> rows,
        string error)
    {
        var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var ids = rows.Select(r => r.Id).ToList();
        var err = Truncate(error);
        await db.PresentationSearchEventsLocal
            .Where(e => ids.Contains(e.Id))
            .ExecuteUpdateAsync(s => s
                .SetProperty(e => e.LastSyncAttemptMs, nowMs)
                .SetProperty(e => e.SyncError, err))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Opens counterpart of MarkEventsFailedAsync: all rows keep IsSynced false and get the same
    /// error and attempt time.
    /// </summary>
    private static async Task MarkOpensFailedAsync(
        ZaltaNixDbContext db,
        List<PresentationSearchOpenLocalEntity> rows,
        string error)
    {
        var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var ids = rows.Select(r => r.Id).ToList();
        var err = Truncate(error);
        await db.PresentationSearchOpensLocal
            .Where(e => ids.Contains(e.Id))
            .ExecuteUpdateAsync(s => s
                .SetProperty(e => e.LastSyncAttemptMs, nowMs)
                .SetProperty(e => e.SyncError, err))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Maps a stored event to its wire form. The millisecond timestamp becomes ISO 8601 text,
    /// stored result ids are decoded into a list, an empty Sort is sent as null, and an empty
    /// Source becomes "windows".
    /// </summary>
    public static PresentationSearchBatchEventPayload ToEventPayload(PresentationSearchEventLocalEntity e) =>
        new()
        {
            Uuid = e.Uuid,
            QueriedAt = PresentationSearchAnalytics.Iso8601FromMilliseconds(e.QueriedAtMs),
            Query = e.QueryRaw,
            HitCount = e.HitCount,
            ReturnedCount = e.ReturnedCount,
            PageLimit = e.PageLimit,
            PageOffset = e.PageOffset,
            Sort = string.IsNullOrEmpty(e.Sort) ? null : e.Sort,
            ProcessingTimeMs = e.ProcessingTimeMs,
            ResultPresentationIds = PresentationSearchAnalytics.DecodeResultIds(e.ResultPresentationIds),
            Source = string.IsNullOrEmpty(e.Source) ? "windows" : e.Source
        };

    /// <summary>
    /// Maps a stored open to its wire form. An empty event uuid or query is sent as null, and an
    /// empty Source becomes "windows".
    /// </summary>
    public static PresentationSearchBatchOpenPayload ToOpenPayload(PresentationSearchOpenLocalEntity o) =>
        new()
        {
            Uuid = o.Uuid,
            PresentationId = o.PresentationId,
            SearchEventUuid = string.IsNullOrEmpty(o.SearchEventUuid) ? null : o.SearchEventUuid,
            Query = string.IsNullOrEmpty(o.QueryRaw) ? null : o.QueryRaw,
            ResultRank = o.ResultRank,
            ClickedAt = PresentationSearchAnalytics.Iso8601FromMilliseconds(o.ClickedAtMs),
            Source = string.IsNullOrEmpty(o.Source) ? "windows" : o.Source
        };

    /// <summary>
    /// Caps stored error text at 200 characters. For example, a 250-character exception message
    /// keeps only its first 200.
    /// </summary>
    private static string Truncate(string error) =>
        error.Length <= 200 ? error : error[..200];
}

/*
 * Uploads locally stored log entries to the API in bounded batches and trims the local table
 * afterwards. SyncAsync is the single entry point, reached from Start, SyncOnActivated and the
 * static ThresholdReached event; it checks the in-progress flag, the remote-config switch and the
 * rate limit, then runs PerformDrainAsync and records the unsynced count. Each drain pass opens a
 * fresh DbContext per batch, and the batch size target carried between passes grows after a
 * successful upload and shrinks after a failure. Stop or Dispose must be called to detach from the
 * static event.
 */
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Helpers.OpenTelemetry;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

public sealed class LogSyncService : IDisposable
{
    /// <summary>
    /// Tuning knobs for one drain session; defaults are a 15-second rate limit, 20 batches, 60
    /// seconds of wall time, a 512 KiB JSON budget per batch and a batch size ceiling of 1000.
    /// </summary>
    public sealed class Configuration
    {
        public TimeSpan RateLimitInterval { get; init; } = TimeSpan.FromSeconds(15);
        public int MaxBatchesPerSession { get; init; } = 20;
        public TimeSpan MaxSessionWallTime { get; init; } = TimeSpan.FromSeconds(60);
        public int JsonByteBudget { get; init; } = 512 * 1024;
        public int ConnectionCeiling { get; init; } = 1000;
    }

    private readonly IZaltaNixApi _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
    private readonly ILogger<LogSyncService> _logger;
    private readonly RemoteConfigService _remoteConfig;

    /// <summary>
    /// Guards against overlapping drains. It is set and cleared only inside SyncAsync, and a call
    /// that finds it set returns immediately.
    /// </summary>
    private bool _isSyncing = false;
    /// <summary>
    /// Stamped at the start of each drain rather than at its end, so the rate limit counts from
    /// when the last attempt began, whether it succeeded or not.
    /// </summary>
    private DateTime? _lastSyncDate = null;
    private readonly Configuration _config;

    public bool IsUploading => _isSyncing;
    public bool CanUpload => !_isSyncing && _remoteConfig.LogSyncEnabled;
    public int MinutesUntilNextUpload
    {
        get
        {
            // Before the first drain there is nothing to wait for.
            if (_lastSyncDate is null)
            {
                return 0;
            }

            var timeSinceLastSync = DateTime.UtcNow - _lastSyncDate.Value;
            var remainingTime = _config.RateLimitInterval - timeSinceLastSync;
            // Rounds up so any partial minute shows as 1; for example, a 15-second interval with
            // the last sync 5 seconds ago leaves 10 seconds, about 0.17 minutes, which is reported
            // as 1.
            return remainingTime.TotalMinutes > 0 ? (int)Math.Ceiling(remainingTime.TotalMinutes) : 0;
        }
    }

    public bool IsEnabled => _remoteConfig.LogSyncEnabled;

    /// <summary>Current adaptive batch target (seeded at the default, adapts per-send).</summary>
    internal int AdaptiveTargetBatchSize => _adaptiveTargetBatchSize;

    private int _adaptiveTargetBatchSize = LogBatchPacker.InitialTargetBatchSize;

    public LogSyncService(
        IZaltaNixApi api,
        IDbContextFactory<ZaltaNixDbContext> dbContextFactory,
        ILogger<LogSyncService> logger,
        RemoteConfigService remoteConfig,
        Configuration? configuration = null)
    {
        _api = api;
        _dbContextFactory = dbContextFactory;
        _logger = logger;
        _remoteConfig = remoteConfig;
        _config = configuration ?? new Configuration();

        // The event is static, so it keeps this instance reachable until Stop removes the handler.
        LogSyncNotification.ThresholdReached += OnThresholdReached;
    }

    public void Start()
    {
        // Fire-and-forget and not manual, so a restart within the rate-limit interval of a prior
        // drain does nothing.
        _ = SyncAsync(manual: false);
    }

    public void Stop()
    {
        LogSyncNotification.ThresholdReached -= OnThresholdReached;
    }

    public void Dispose()
    {
        Stop();
    }

    /// <summary>Throttled drain after the main window regains focus.</summary>
    public void SyncOnActivated()
    {
        _ = SyncAsync(manual: false);
    }

    private void OnThresholdReached()
    {
        // Manual, so a threshold signal bypasses the rate limit but still yields to a running
        // drain and to the remote-config switch.
        _ = SyncAsync(manual: true);
    }

    public async Task<bool> SyncAsync(bool manual = false)
    {
        if (_isSyncing)
        {
            // Skipped calls report true, so callers cannot tell a skip from a successful drain.
            return true;
        }

        if (!_remoteConfig.LogSyncEnabled)
        {
            return true;
        }

        if (!manual && _lastSyncDate is not null)
        {
            var timeSinceLastSync = DateTime.UtcNow - _lastSyncDate.Value;
            if (timeSinceLastSync < _config.RateLimitInterval)
            {
                return true;
            }
        }

        _isSyncing = true;
        try
        {
            var ok = await PerformDrainAsync().ConfigureAwait(false);

            // Surface the unsynced depth after every pass (success OR
            // handled/transient failure) so the OpenTelemetry overview reflects reality.
            await RecordQueueDepthAsync().ConfigureAwait(false);
            return ok;
        }
        finally
        {
            // Cleared in finally so an exception from the drain or the depth query cannot leave
            // syncing stuck on.
            _isSyncing = false;
        }
    }

    private async Task<bool> PerformDrainAsync()
    {
        _lastSyncDate = DateTime.UtcNow;
        var sessionStart = DateTime.UtcNow;
        var batches = 0;

        while (batches < _config.MaxBatchesPerSession)
        {
            // Bounded drain — a capped, gate-re-checked, adaptive pass.
            // Stop on any gate signal so a huge backlog can never hammer the API.
            if (DateTime.UtcNow - sessionStart >= _config.MaxSessionWallTime)
            {
                _logger.LogInformation("LogSyncService: session wall-time cap after {Batches} batches", batches);
                return true; // bounded, not a failure — next activation/startup resumes
            }

            if (!_remoteConfig.LogSyncEnabled)
            {
                _logger.LogInformation("LogSyncService: mid-drain gate closed after {Batches} batches", batches);
                return true;
            }

            // A new context for every batch keeps each query and bulk update isolated and releases
            // the connection between batches.
            ZaltaNixDbContext db = await _dbContextFactory.CreateDbContextAsync().ConfigureAwait(false);
            try
            {
                // The adaptive target is clamped to the connection ceiling and then used both as
                // the row limit of the query and as the item limit given to Pack together with the
                // byte budget.
                var fetchLimit = LogBatchPacker.ClampTarget(_adaptiveTargetBatchSize, _config.ConnectionCeiling);
                var fetched = await db.LogEntries
                    .AsNoTracking()
                    .Where(e => !e.IsSynced)
                    .OrderBy(e => e.TimestampMs)
                    .Take(fetchLimit)
                    .ToListAsync()
                    .ConfigureAwait(false);

                var batch = LogBatchPacker.Pack(fetched, fetchLimit, _config.JsonByteBudget);
                if (batch.Count == 0)
                {
                    // No unsynced rows remain, or none fit, which ends the drain as a success.
                    return true;
                }

                try
                {
                    // StreamContent/MultipartFormDataContent are not reusable — dispose it.
                    using var jsonl = LogBatchPacker.ToJsonlContent(batch);
                    await _api.PostLogBulkUploadAsync(jsonl).ConfigureAwait(false);

                    // Rows are marked synced only after the upload call returns without throwing;
                    // rows whose upload failed keep IsSynced false and are fetched again on a
                    // later pass.
                    var ids = batch.Select(e => e.Id).ToList();
                    var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    await db.LogEntries
                        .Where(e => ids.Contains(e.Id))
                        .ExecuteUpdateAsync(s => s
                            .SetProperty(e => e.IsSynced, true)
                            .SetProperty(e => e.LastSyncAttemptMs, nowMs))
                        .ConfigureAwait(false);

                    _adaptiveTargetBatchSize =
                        LogBatchPacker.GrowTarget(_adaptiveTargetBatchSize, _config.ConnectionCeiling);
                    batches++;

                    _logger.LogDebug(
                        "LogSyncService: uploaded {Count} log entries (batch {Batch})",
                        batch.Count,
                        batches);

                    // Trimming runs after every successful batch, using the same context.
                    await TrimExcessAsync(db).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Any failure in the upload, the marking or the trim resets the target through
                    // ShrinkTarget and ends the session with false.
                    _adaptiveTargetBatchSize = LogBatchPacker.ShrinkTarget();
                    try
                    {
                        var ids = batch.Select(e => e.Id).ToList();
                        var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                        // The stored error is cut to its first 200 characters.
                        var err = ex.Message.Length > 200 ? ex.Message[..200] : ex.Message;
                        await db.LogEntries
                            .Where(e => ids.Contains(e.Id))
                            .ExecuteUpdateAsync(s => s
                                .SetProperty(e => e.LastSyncAttemptMs, nowMs)
                                .SetProperty(e => e.SyncError, err))
                            .ConfigureAwait(false);
                    }
                    catch
                    {
                        // best-effort bookkeeping
                    }

                    _logger.LogWarning(ex, "LogSyncService: batch upload failed — stopping drain");
                    return false;
                }
            }
            finally
            {
                // Disposed on every exit from the loop body, including the early returns above.
                await db.DisposeAsync().ConfigureAwait(false);
            }
        }

        // Hit the batch-count cap with backlog remaining — bounded
        // success (not a failure); the next activation/startup sync resumes draining.
        if (batches >= _config.MaxBatchesPerSession)
        {
            _logger.LogInformation("LogSyncService: session batch-count cap ({Cap})", _config.MaxBatchesPerSession);
        }

        return true;
    }

    // Report the unsynced log entry depth for the overview, best-effort
    // (never throws into the sync path). Counted fresh, reads bypass tracking.
    private async Task RecordQueueDepthAsync()
    {
        try
        {
            ZaltaNixDbContext db = await _dbContextFactory.CreateDbContextAsync().ConfigureAwait(false);
            try
            {
                var depth = await db.LogEntries
                    .AsNoTracking()
                    .CountAsync(e => !e.IsSynced)
                    .ConfigureAwait(false);
                // Reported under the queue name logs after every pass, whatever the drain
                // returned.
                OpenTelemetryService.RecordOfflineQueueDepth(queue: "logs", depth);
            }
            finally
            {
                await db.DisposeAsync().ConfigureAwait(false);
            }
        }
        catch
        {
            // Best-effort observability — never fail the drain over a metrics read.
        }
    }

    private static async Task TrimExcessAsync(ZaltaNixDbContext db)
    {
        // Counts every log entry, synced or not, against a cap of 10000; above it, up to the
        // excess is deleted from the oldest synced entries. For example, 10500 rows with 300 of
        // them synced removes those 300, since unsynced rows are never selected.
        const int maxSynced = 10000;
        var synced = await db.LogEntries
            .AsNoTracking()
            .CountAsync()
            .ConfigureAwait(false);
        if (synced <= maxSynced)
        {
            return;
        }

        var toDelete = await db.LogEntries
            .AsNoTracking()
            .Where(e => e.IsSynced)
            .OrderBy(e => e.TimestampMs)
            .Take(synced - maxSynced)
            .Select(e => e.Id)
            .ToListAsync()
            .ConfigureAwait(false);

        if (toDelete.Count > 0)
        {
            await db.LogEntries
                .Where(e => toDelete.Contains(e.Id))
                .ExecuteDeleteAsync()
                .ConfigureAwait(false);
        }
    }
}

/*
 * Downloads user contacts from the API into the local database in one of two ways: a full reload
 * that empties the table first, or an incremental update that starts from a stored sync stamp.
 * Both go through RunBatchJobAsync, which asks the server for batch cursors of 1000 contacts.
 * DownloadBatchesInParallelAsync then fetches up to ten batches at a time and runs database writes
 * one at a time through a shared lock, bulk inserting on a full reload and upserting otherwise.
 * Observable flags and counters report progress to the UI, and neither job starts while either
 * flag is set. The sync stamp moves forward only after a run with no failed batch that saved
 * contacts or found an empty server list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

public sealed partial class UserContactDownloader : ObservableObject
{
    /// <summary>
    /// Limit on batch requests in flight at once; each parallel download creates its own semaphore
    /// with this count.
    /// </summary>
    private const int MaxConcurrentBatchRequests = 10;
    private readonly IZaltaNixApi _api;
    private readonly ISettingsService _settings;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
    private readonly ILogger<UserContactDownloader> _logger;
    private readonly SearchService _searchService;
    /// <summary>
    /// Shared by every batch task of this instance, so only one batch writes to the database at any
    /// moment, whichever job kind is running.
    /// </summary>
    private readonly SemaphoreSlim _dbWriteLock = new(1, 1);
    /// <summary>
    /// Throttles the observable progress properties for both job kinds; it is reset at the start of
    /// each job.
    /// </summary>
    private readonly ThrottledUiProgress _uiProgress = new(250);

    /// <summary>
    /// The toolkit generates public notifying properties from these fields, such as
    /// IsDownloadingUserContacts, and the code sets those properties rather than the fields.
    /// </summary>
    [ObservableProperty] private bool _isDownloadingUserContacts;
    [ObservableProperty] private bool _isUpdatingUserContacts;
    /// <summary>
    /// The download pair serves full reloads; UserContactsUpdateProgress and
    /// UserContactsTotalRecords serve incremental updates.
    /// </summary>
    [ObservableProperty] private int _userContactsDownloadProgress;
    [ObservableProperty] private int _userContactsDownloadTotal;
    [ObservableProperty] private int _userContactsUpdateProgress;
    [ObservableProperty] private int _userContactsTotalRecords;
    /// <summary>
    /// Set only when a full reload fails, and cleared at the start of the next one.
    /// </summary>
    [ObservableProperty] private string? _lastFullDownloadError;

    /// <summary>
    /// Set when a full reload starts, used to log elapsed seconds, and set back to null when the
    /// reload ends or is cancelled.
    /// </summary>
    private DateTime? _downloadStartTime;
    /// <summary>Cancelled by CancelAllDownloads; each sync starts with a fresh one.</summary>
    private CancellationTokenSource _cancelDownloads = new();

    public UserContactDownloader(
        IZaltaNixApi api,
        ISettingsService settings,
        IDbContextFactory<ZaltaNixDbContext> dbContextFactory,
        ILogger<UserContactDownloader> logger,
        SearchService searchService)
    {
        _api = api;
        _settings = settings;
        _dbContextFactory = dbContextFactory;
        _logger = logger;
        _searchService = searchService;
    }

    /// <summary>
    /// Treats a full download as successful only when something was saved locally.
    /// </summary>
    public static bool IsFullDownloadSuccessful(int serverTotal, int downloaded)
        => serverTotal <= 0 || downloaded != 0;

    /// <summary>
    /// Advances the sync watermark only when downloaded contacts are persisted, or when
    /// the server reports an empty list (nothing to download).
    /// </summary>
    public static bool ShouldAdvanceSyncStamp(int serverTotal, int downloaded)
        => downloaded > 0 || serverTotal == 0;

    /// <summary>
    /// Takes the stamp at job start and backdates it by 300 seconds, so the next incremental window
    /// overlaps this run; if now is 1,000,000 Unix seconds, the stored stamp is 999,700. The
    /// overlap is harmless because incremental runs upsert by Id.
    /// </summary>
    private static long GetSyncStartedAt()
    {
        return DateTimeOffset.UtcNow.AddMinutes(-5).ToUnixTimeSeconds();
    }

    /// <summary>
    /// Deletes all user contacts from local database
    /// </summary>
    public async Task DeleteAllUserContactsAsync()
    {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        await dbContext.Database.ExecuteSqlRawAsync("DELETE FROM UserContacts");
        // Resetting the stamp to 0 makes the next incremental update ask from 0 instead of from
        // the old stamp.
        await _settings.SetUserContactsSyncedAtAsync(0);
        _logger.LogDebug("UserContactsSyncedAt reset to 0");
    }

    /// <summary>
    /// Reloads all user contacts by deleting everything and downloading fresh
    /// </summary>
    public async Task<bool> ReloadAllUserContactsAsync(IProgress<int>? progress = null)
    {
        // Only one full reload may run at a time, and not while an incremental update is running.
        if (IsDownloadingUserContacts || IsUpdatingUserContacts)
        {
            _logger.LogWarning("Download already in progress");
            return false;
        }

        try
        {
            IsDownloadingUserContacts = true;
            // A new token per job means an earlier CancelAllDownloads does not stop this run.
            _cancelDownloads = new CancellationTokenSource();
            LastFullDownloadError = null;
            ResetFullDownloadProgress();
            _uiProgress.Reset();
            _downloadStartTime = DateTime.UtcNow;

            _logger.LogInformation("Starting full contacts download");

            await using var db = await _dbContextFactory.CreateDbContextAsync();
                // The delete and the whole batch job run inside
                // UserContactFtsBulk.RunWithoutTriggersAsync on this context, while the batch
                // tasks write through contexts of their own.
                var result = await UserContactFtsBulk.RunWithoutTriggersAsync(
                    db,
                    async () =>
                {
                    // Delete all existing contacts and reset the sync stamp
                    await db.Database.ExecuteSqlRawAsync("DELETE FROM UserContacts");
                    // The stamp is cleared before downloading. If the job throws partway through,
                    // it stays 0 and the next incremental update asks from 0.
                    await _settings.SetUserContactsSyncedAtAsync(0);
                    return await RunBatchJobAsync(isFullDownload: true, progress: progress);
                });

            // A run with some failed batches still counts as a success here if any contact was
            // saved.
            return FinishFullDownload(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ReloadAllUserContactsAsync");
            // Errors from the batch job reach this catch because RunBatchJobAsync rethrows on full
            // downloads.
            FailFullDownload(ex, "Failed to download contacts. Please try again.");
            return false;
        }
        finally
        {
            // Cleared on every path, including failure and cancellation.
            IsDownloadingUserContacts = false;
        }
    }

    /// <summary>
    /// Downloads and upserts changed user contacts using cursor-based batch downloads
    /// </summary>
    public async Task<int> UpdateUserContactsAsync(IProgress<int>? progress = null)
    {
        // Skip while a full download or another sync is in progress.
        if (IsDownloadingUserContacts || IsUpdatingUserContacts)
        {
            _logger.LogWarning("Contact sync already in progress; skipping incremental update");
            return 0;
        }

        try
        {
            IsUpdatingUserContacts = true;
            _cancelDownloads = new CancellationTokenSource();
            UserContactsUpdateProgress = 0;
            _uiProgress.Reset();

            _logger.LogInformation("Starting incremental contacts update");

            var result = await RunBatchJobAsync(isFullDownload: false, progress: progress);
            // Returns 0 both when nothing changed and on error, because RunBatchJobAsync swallows
            // errors on incremental runs.
            return result.DownloadedCount;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in UpdateUserContactsAsync");
            return 0;
        }
        finally
        {
            UserContactsUpdateProgress = 0;
            IsUpdatingUserContacts = false;
        }
    }

    private async Task<BatchJobResult> RunBatchJobAsync(bool isFullDownload, IProgress<int>? progress)
    {
        // Taken before the cursor request, so contacts changed while this run is downloading fall
        // inside the next run's window.
        var syncStartedAt = GetSyncStartedAt();
        // A null start asks the server for every contact; incremental runs pass the stored stamp.
        double? startAt = isFullDownload ? null : _settings.GetUserContactsSyncedAt();

        try
        {
            _logger.LogDebug(
                "Fetching batch cursors: startAt={StartAt}, chunkSize={ChunkSize}, isFullDownload={IsFullDownload}",
                startAt, 1000, isFullDownload);

            // 1000 is the chunk size per batch cursor.
            var batchResponse = await _api.GetUserContactsBatchCursorsAsync(
                1000,
                startAt);

            var serverTotal = batchResponse.TotalCount;
            _logger.LogInformation(
                "Retrieved {BatchCount} batches for {TotalCount} total contacts",
                batchResponse.Batches.Count, serverTotal);

            // The full total goes through the throttler with force so the total and a zero
            // progress value appear together; the incremental total is set directly.
            if (isFullDownload)
                SetFullDownloadTotal(serverTotal);
            else
                UserContactsTotalRecords = serverTotal;

            if (batchResponse.Batches.Count == 0)
            {
                _logger.LogInformation(
                    "No contact batches (server total={Total})",
                    serverTotal);

                // With no batches, the stamp advances only when the server total is 0; a total of
                // 5 with no batches leaves it unchanged.
                if (ShouldAdvanceSyncStamp(serverTotal, downloaded: 0))
                    await _settings.SetUserContactsSyncedAtAsync(syncStartedAt);

                return new BatchJobResult(DownloadedCount: 0, ServerTotalCount: serverTotal);
            }

            // Full reloads pass 0 as the start for each batch request.
            var (downloaded, failedBatches) = await DownloadBatchesInParallelAsync(
                batchResponse.Batches,
                startAt ?? 0,
                isFullDownload,
                progress);

            // Forced so the final count reaches the UI even if the throttler dropped the last
            // per-batch update.
            ReportDownloadedCount(downloaded, isFullDownload, progress, force: true);

            // If any batch failed, the watermark stays put and the next incremental run retries
            // the same range.
            if (failedBatches == 0 && ShouldAdvanceSyncStamp(serverTotal, downloaded))
                await _settings.SetUserContactsSyncedAtAsync(syncStartedAt);

            // Starts the full-text rebuild on the thread pool without awaiting it. The job returns
            // before the rebuild ends, and the rebuild runs even when every batch failed.
            _ = Task.Run(() => _searchService.RebuildContactFtsAsync());

            if (failedBatches > 0)
            {
                _logger.LogWarning(
                    "Contact download finished with {Failed}/{Total} soft-failed batches; saved {Saved}",
                    failedBatches,
                    batchResponse.Batches.Count,
                    downloaded);
            }

            if (!isFullDownload)
            {
                _logger.LogInformation(
                    "Incremental update completed: {TotalContacts} contacts ({Failed} batch soft-fails)",
                    downloaded,
                    failedBatches);
            }

            return new BatchJobResult(DownloadedCount: downloaded, ServerTotalCount: serverTotal);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching batch cursors / downloading");
            // Full reloads rethrow so ReloadAllUserContactsAsync records the error; incremental
            // runs report zero contacts instead.
            if (isFullDownload)
                throw;

            return new BatchJobResult(DownloadedCount: 0, ServerTotalCount: 0);
        }
    }

    private bool FinishFullDownload(BatchJobResult result)
    {
        var elapsedSeconds = _downloadStartTime.HasValue
            ? (DateTime.UtcNow - _downloadStartTime.Value).TotalSeconds
            : 0;

        // Example: serverTotal 500 with 0 saved fails with "0 of 500"; serverTotal 0 or any saved
        // contact succeeds.
        if (!IsFullDownloadSuccessful(result.ServerTotalCount, result.DownloadedCount))
        {
            LastFullDownloadError = result.ServerTotalCount > 0
                ? $"Download finished with 0 of {result.ServerTotalCount:N0} contacts saved. Check network or try again."
                : "Failed to download contacts. Please try again.";

            _logger.LogError(
                "Full contact download failed after {Time:F2}s: serverTotal={ServerTotal}, downloaded={Downloaded}",
                elapsedSeconds,
                result.ServerTotalCount,
                result.DownloadedCount);

            // Progress is cleared on both success and failure, so the UI shows no stale counts
            // once the reload ends.
            ResetFullDownloadProgress();
            _downloadStartTime = null;
            return false;
        }

        _logger.LogInformation(
            "UserContact download completed in {Time:F2}s — {Count} contacts",
            elapsedSeconds,
            result.DownloadedCount);

        ResetFullDownloadProgress();
        _downloadStartTime = null;
        return true;
    }

    private void FailFullDownload(Exception ex, string userMessage)
    {
        if (_downloadStartTime.HasValue)
        {
            var elapsed = DateTime.UtcNow - _downloadStartTime.Value;
            _logger.LogError(ex, "UserContact download failed after {Time:F2}s", elapsed.TotalSeconds);
        }
        else
        {
            _logger.LogError(ex, "Error downloading contacts");
        }

        // The caller supplies a fixed user-facing message; the exception itself goes only to the
        // log.
        LastFullDownloadError = userMessage;
        ResetFullDownloadProgress();
        _downloadStartTime = null;
    }

    private void ResetFullDownloadProgress()
    {
        UserContactsDownloadProgress = 0;
        UserContactsDownloadTotal = 0;
    }

    private sealed record BatchJobResult(int DownloadedCount, int ServerTotalCount);

    /// <summary>
    /// Downloads multiple batches in parallel with a semaphore to limit concurrent requests.
    /// Returns (downloaded, failedBatches). Individual batch failures are logged but not fatal.
    /// </summary>
    private async Task<(int downloaded, int failedBatches)> DownloadBatchesInParallelAsync(
        List<BatchCursor> batches,
        double startAt,
        bool isFullDownload,
        IProgress<int>? progress)
    {
        var batchCount = batches.Count;
        var totalContactsDownloaded = 0;
        var completedBatches = 0;
        var failedBatches = 0;
        var lockObj = new object();
        // The token is read once, so a later job replacing _cancelDownloads does not affect these
        // tasks.
        var cancellation = _cancelDownloads.Token;
        // This semaphore belongs to one call; concurrency is not limited across separate jobs.
        using var semaphore = new SemaphoreSlim(MaxConcurrentBatchRequests);

        _logger.LogInformation(
            "Starting {BatchCount} batches with max {MaxConcurrent} concurrent requests",
            batchCount, MaxConcurrentBatchRequests);

        async Task<int> DownloadSingleBatchAsync(BatchCursor batch)
        {
            // Caps in-flight API calls at MaxConcurrentBatchRequests. All tasks are created at
            // once in the select below, and the rest wait here. Once the sync is cancelled, no
            // further batch starts and the job fails after the running ones end.
            await semaphore.WaitAsync(cancellation);
            // The try begins after the wait succeeds, so the finally releases only a slot that was
            // acquired; a cancelled wait faults the task without releasing.
            try
            {
                // Every batch uses the same start stamp and differs only by its start Id and chunk
                // size.
                var cursorResponse = await _api.GetUserContactsAsync(
                    batch.StartId,
                    startAt,
                    batch.ChunkSize,
                    use_cursor: 1);

                // A null Data is treated as an empty batch and still counts as completed.
                var contacts = cursorResponse.Data ?? [];
                var batchContactCount = contacts.Count;

                if (batchContactCount > 0)
                {
                    // SQLite only allows one writer per DbContext; all batch tasks
                    // must serialize DB writes regardless of isFullDownload.
                    await _dbWriteLock.WaitAsync();
                    try
                    {
                        // Each batch gets its own context, created and disposed while holding the
                        // write lock.
                        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                        if (isFullDownload)
                            await BulkInsertContactsAsync(dbContext, contacts);
                        else
                            await UpsertContactsAsync(dbContext, contacts);
                    }
                    finally
                    {
                        _dbWriteLock.Release();
                    }
                }

                int currentTotal;
                int currentBatch;
                // Counters are updated and copied under the lock, so the log and the report use
                // one consistent pair of values.
                lock (lockObj)
                {
                    totalContactsDownloaded += batchContactCount;
                    completedBatches++;
                    currentTotal = totalContactsDownloaded;
                    currentBatch = completedBatches;
                }

                // Not forced, so the throttler may drop this update. Since tasks report after
                // leaving the lock, counts can reach the caller's progress out of order.
                ReportDownloadedCount(currentTotal, isFullDownload, progress, force: false);

                _logger.LogDebug(
                    "Batch {BatchNumber}: {Count} contacts ({Completed}/{Total} batches, {TotalContacts} total)",
                    batch.BatchNumber, batchContactCount, currentBatch, batchCount, currentTotal);

                return batchContactCount;
            }
            catch (Exception ex)
            {
                // A failed batch also counts as completed, so the completed count still reaches
                // batchCount.
                lock (lockObj)
                {
                    failedBatches++;
                    completedBatches++;
                }

                _logger.LogError(
                    ex,
                    "Batch {BatchNumber}: soft-fail, continuing other batches",
                    batch.BatchNumber);
                // The return value is unused; callers read the shared total instead.
                return 0;
            }
            finally
            {
                semaphore.Release();
            }
        }

        // Every batch task is created at once, and the semaphore holds back all but ten.
        var tasks = batches.Select(DownloadSingleBatchAsync).ToList();
        // Only a cancelled semaphore wait can fault a task here, since batch errors are caught;
        // WhenAll then throws into RunBatchJobAsync.
        await Task.WhenAll(tasks);

        return (totalContactsDownloaded, failedBatches);
    }

    private void SetFullDownloadTotal(int serverTotal)
    {
        _uiProgress.Publish(
            0,
            downloaded =>
            {
                // The total is set inside the forced publish callback along with progress 0, so
                // both change in one UI update.
                UserContactsDownloadTotal = serverTotal;
                UserContactsDownloadProgress = downloaded;
            },
            force: true);
    }

    /// <summary>
    /// Reports the downloaded count once; throttles UI updates to avoid invalidating
    /// the contact list (and re-running search) dozens of times per second.
    /// </summary>
    private void ReportDownloadedCount(int downloaded, bool isFullDownload, IProgress<int>? progress, bool force)
    {
        // The caller's progress receives every value; only the observable properties are
        // throttled.
        progress?.Report(downloaded);

        _uiProgress.Publish(
            downloaded,
            value =>
            {
                if (isFullDownload)
                    UserContactsDownloadProgress = value;
                else
                    UserContactsUpdateProgress = value;
            },
            force);
    }

    /// <summary>
    /// Bulk inserts contacts using DbContext.AddRangeAsync for better performance
    /// </summary>
    public static async Task BulkInsertContactsAsync(ZaltaNixDbContext dbContext, IReadOnlyList<UserContactResponse> contacts)
    {
        // An empty list returns before the tracker settings are touched.
        if (contacts.Count == 0) return;

        var originalAutoDetect = dbContext.ChangeTracker.AutoDetectChangesEnabled;
        // Automatic change detection is off while adding, and SaveChanges still inserts the
        // entities added through AddRangeAsync.
        dbContext.ChangeTracker.AutoDetectChangesEnabled = false;

        try
        {
            var entities = contacts.Select(c => c.ToEntity()).ToList();

            await dbContext.UserContacts.AddRangeAsync(entities);
            await dbContext.SaveChangesAsync();
        }
        finally
        {
            dbContext.ChangeTracker.AutoDetectChangesEnabled = originalAutoDetect;
            // Restoring the setting and clearing tracked entities leave the context as it was for
            // any further use by the caller.
            dbContext.ChangeTracker.Clear();
        }
    }

    /// <summary>
    /// Upserts contacts (inserts new or updates existing based on ID)
    /// </summary>
    public static async Task UpsertContactsAsync(ZaltaNixDbContext dbContext, IReadOnlyList<UserContactResponse> contacts)
    {
        if (contacts.Count == 0) return;

        var entities = contacts.Select(c => c.ToEntity()).ToList();

        var ids = entities.Select(e => e.Id).ToList();
        // A single query loads the rows already stored for this batch's Ids, keyed by Id for
        // lookup below.
        var existingContacts = await dbContext.UserContacts
            .Where(c => ids.Contains(c.Id))
            .ToDictionaryAsync(c => c.Id);

        var originalAutoDetect = dbContext.ChangeTracker.AutoDetectChangesEnabled;
        dbContext.ChangeTracker.AutoDetectChangesEnabled = false;

        try
        {
            foreach (var entity in entities)
            {
                if (existingContacts.TryGetValue(entity.Id, out var existing))
                {
                    // SetValues copies the incoming values onto the tracked row and marks changed
                    // properties modified, so SaveChanges issues updates even with automatic
                    // detection off.
                    dbContext.Entry(existing).CurrentValues.SetValues(entity);
                }
                else
                {
                    // Ids not found locally are inserted as new rows.
                    dbContext.UserContacts.Add(entity);
                }
            }

            await dbContext.SaveChangesAsync();
        }
        finally
        {
            dbContext.ChangeTracker.AutoDetectChangesEnabled = originalAutoDetect;
            dbContext.ChangeTracker.Clear();
        }
    }

    /// <summary>
    /// Gets whether any sync operation is currently in progress (download or incremental update).
    /// </summary>
    public bool IsAnyDownloadActive => IsDownloadingUserContacts || IsUpdatingUserContacts;

    /// <summary>
    /// Cancels all in-flight download operations: no further batch starts, and each job clears its
    /// state flag when its running batches have ended, so a new sync cannot overlap it.
    /// </summary>
    public void CancelAllDownloads()
    {
        // Only batches still waiting for a semaphore slot stop; running requests finish, and each
        // job's finally clears its flag.
        _cancelDownloads.Cancel();

        ResetFullDownloadProgress();
        UserContactsUpdateProgress = 0;
        // Clearing the start time means a reload that fails after cancellation logs without an
        // elapsed time.
        _downloadStartTime = null;
    }
}

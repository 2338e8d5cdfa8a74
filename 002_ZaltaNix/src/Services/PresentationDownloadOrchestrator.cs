/*
 * Downloads the content pack of a presentation that is not installed yet, and keeps progress and
 * failure state in memory for the UI. A run fetches the remote file list from the API, reconciles
 * the file rows in the database, downloads the pending files in parallel into a staging pack and
 * promotes that pack into the live directory. It then marks the rows and the presentation
 * installed and checks that the main content is on disk. Presentations that are already installed
 * go to the StagedUpdates coordinator instead. A lock-guarded in-progress set refuses duplicate
 * starts, and each run's cancellation source lets the cancel methods stop it. Every state change
 * pulses a throttled signal that raises StateChanged on the dispatcher, and Completed and Failed
 * entries linger a few seconds before removal.
 */
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ZaltaNix.Services;

/// <summary>
/// Orchestrates presentation content downloads. Files are downloaded in parallel into
/// staging and promoted into place once complete; progress is kept in memory.
/// Download All uses staggered batching (groups of 3 with 500 ms stagger) and
/// cancels the active Download All run when a new run starts.
/// </summary>
public sealed class PresentationDownloadOrchestrator
{
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly IZaltaNixApi _api;
    private readonly IPresentationDownloadService _fileDownloader;
    private readonly IConnectivityService _connectivity;
    private readonly ISessionTrackingService _sessionTracking;
    /// <summary>
    /// UI dispatcher. StateChanged and failure notifications are posted through it with
    /// BeginInvoke, so handlers run on its thread whichever worker thread caused the change.
    /// </summary>
    private readonly Dispatcher _dispatcher;
    private readonly ILogger<PresentationDownloadOrchestrator> _logger;
    /// <summary>
    /// Built in the constructor with this class's UpsertFilesAsync as its file reconciler, so first
    /// installs and staged updates write file rows the same way; its StateChanged is forwarded
    /// through RaiseStateChanged.
    /// </summary>
    public PresentationStagedUpdateCoordinator StagedUpdates { get; }

    /// <summary>
    /// Number of presentations started per Download All batch.
    /// </summary>
    private const int MaxConcurrentPresentationDownloads = 3;

    /// <summary>
    /// Maximum files downloaded in parallel for a single presentation.
    /// </summary>
    private const int MaxConcurrentFileDownloads = 8;

    /// <summary>
    /// Stagger delay between spawning batches in Download All. Spawning in waves
    /// avoids a thundering herd against the server.
    /// </summary>
    private static readonly TimeSpan BatchStaggerDelay = TimeSpan.FromMilliseconds(500);

    /// <summary>Cancellation for the active "Download All Presentations" run.</summary>
    private CancellationTokenSource? _bulkCts;

    /// <summary>
    /// Read-only view of the concurrent dictionary. The state objects in it are mutable and are
    /// updated in place by download tasks, so a reader holding an entry sees Progress and Status
    /// change without getting a new entry.
    /// </summary>
    public IReadOnlyDictionary<int, PresentationDownloadState> DownloadStates => _downloadStates;
    /// <summary>
    /// Set at the start of DownloadAllAsync and cleared in its finally after every task it started
    /// has finished; CancelAll also clears it. RetryAllFailedAsync never sets it.
    /// </summary>
    public bool IsBulkDownloading { get; private set; }
    /// <summary>
    /// Mean Progress of the entries whose Status is Downloading, or 0 when none are;
    /// RecalcAggregateProgress recomputes it after each change.
    /// </summary>
    public double AggregateProgress { get; private set; }

    /// <summary>
    /// Last per-presentation download failure (when a single download fails).
    /// UI subscribers display a dialog from this value when it changes.
    /// </summary>
    public DownloadFailure? LastDownloadFailure { get; private set; }

    /// <summary>
    /// Raised on the dispatcher thread through the throttled signal, so several quick changes may
    /// arrive as one event; handlers should re-read the properties rather than expect one event per
    /// change.
    /// </summary>
    public event EventHandler? StateChanged;

    // ── In-memory state (parallel-safe, no DB access) ──────────────
    private readonly ConcurrentDictionary<int, PresentationDownloadState> _downloadStates = new();
    /// <summary>
    /// Ids whose core download is running. HashSet is not thread-safe, so every read and write goes
    /// through _inProgressLock; this set is what makes a second start for the same id return at
    /// once.
    /// </summary>
    private readonly HashSet<int> _inProgress = new();
    private readonly object _inProgressLock = new();
    /// <summary>
    /// One source per running core download. It is registered before the file list is fetched and
    /// removed and disposed in that run's finally block.
    /// </summary>
    private readonly ConcurrentDictionary<int, CancellationTokenSource> _cancellationTokens = new();
    /// <summary>
    /// Receives Pulse for per-chunk progress and PulseFinal for status changes; its callback posts
    /// the cached delegate to the dispatcher.
    /// </summary>
    private readonly ThrottledSignal _stateChangedSignal;
    /// <summary>
    /// Created once and posted on every throttled fire. It reads StateChanged when it runs, so
    /// subscribers added after construction are included.
    /// </summary>
    private readonly Action _raiseStateChangedOnUi;

    // ── Constructor ───────────────────────────────────────────────
    public PresentationDownloadOrchestrator(
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        IZaltaNixApi api,
        IPresentationDownloadService fileDownloader,
        IConnectivityService connectivity,
        ISessionTrackingService sessionTracking,
        Dispatcher dispatcher,
        ILogger<PresentationDownloadOrchestrator> logger,
        ISettingsService settings,
        IConnectionCostProvider connectionCost)
    {
        _dbFactory = dbFactory;
        _api = api;
        _fileDownloader = fileDownloader;
        _connectivity = connectivity;
        _sessionTracking = sessionTracking;
        _dispatcher = dispatcher;
        _logger = logger;

        _raiseStateChangedOnUi = () => StateChanged?.Invoke(this, EventArgs.Empty);
        // BeginInvoke is asynchronous, so the thread that pulses never blocks on UI handlers and
        // never runs them itself.
        _stateChangedSignal = new ThrottledSignal(
            () => _dispatcher.BeginInvoke(_raiseStateChangedOnUi), 250);

        // The coordinator gets a predicate that asks the PresentationWindowManager singleton
        // whether a presentation's window is open, plus UpsertFilesAsync for reconciling file
        // rows.
        StagedUpdates = new PresentationStagedUpdateCoordinator(
            dbFactory, api, fileDownloader, connectivity, settings, connectionCost, logger,
            presentationId => PresentationWindowManager.Instance.IsOpen(presentationId),
            UpsertFilesAsync);
        // The coordinator's event carries a force flag: true maps to PulseFinal and false to the
        // throttled Pulse.
        StagedUpdates.StateChanged += (_, force) => RaiseStateChanged(force);

        // Each time a presentation window closes, the coordinator is asked to promote its ready
        // staged updates; the closed presentation's id is not passed on.
        PresentationWindowManager.Instance.PresentationClosed += _ =>
            StagedUpdates.PromoteReadyStagedUpdates();
    }

    // ── Public query helpers ───────────────────────────────────────
    public bool IsInProgress(int presentationId)
    {
        // The lock is needed because HashSet is read here while download tasks add and remove ids
        // on other threads.
        lock (_inProgressLock) return _inProgress.Contains(presentationId);
    }

    public PresentationDownloadState? GetState(int presentationId)
    {
        // Returns null when there is no entry, for example once a lingered Completed or Failed
        // state has been removed.
        _downloadStates.TryGetValue(presentationId, out var state);
        return state;
    }

    // ── File upsert (also used by the staged update coordinator) ──────────────
    internal async Task UpsertFilesAsync(int presentationId, List<PresentationFileResponse> remoteFiles, string? presentationCode = null)
    {
        // Reconciles the local file rows with the remote list. Known ids are updated through
        // ApplyRemoteUpdate, new ids are inserted, and rows missing from the remote list are
        // deleted, all in one SaveChangesAsync. Any exception is logged and swallowed, so callers
        // carry on with whatever rows the database already holds.
        try
        {
            await using var db = await _dbFactory.CreateDbContextAsync();
            var existingFiles = await db.PresentationFiles
                .Where(f => f.PresentationId == presentationId).ToListAsync();
            // Keyed by file Id so each remote entry finds its local row in constant time.
            var existingById = existingFiles.ToDictionary(f => f.Id);

            // Defaults to false when the presentation row does not exist, because
            // FirstOrDefaultAsync over a bool projection yields default.
            var presInstalled = await db.Presentations
                .Where(p => p.Id == presentationId)
                .Select(p => p.Installed)
                .FirstOrDefaultAsync();

            foreach (var remote in remoteFiles)
            {
                // A code on the remote file wins over the presentation code passed in; when both
                // are null the row's code stays null.
                var effectiveCode = remote.PresentationCode ?? presentationCode;
                if (existingById.TryGetValue(remote.Id, out var local))
                    PresentationFileReconcile.ApplyRemoteUpdate(local, remote, effectiveCode, f => _fileDownloader.GetLocalPath(f));
                else
                {
                    // New rows start as not installed. Their status is Queued when the
                    // presentation is already installed and Available otherwise; LocalHash is left
                    // unset until a download is applied.
                    db.PresentationFiles.Add(new PresentationFileEntity
                    {
                        Id = remote.Id, PresentationId = presentationId,
                        PresentationCode = effectiveCode,
                        Path = remote.Path, Url = remote.Url,
                        Size = remote.Size,
                        RemoteHash = remote.EffectiveHash,
                        MimeType = remote.MimeType,
                        Status = presInstalled ? "Queued" : "Available",
                        Installed = false
                    });
                }
            }

            // Deletion pass. Example: remote ids {1, 2} against local ids {1, 3} updates 1,
            // inserts 2 and removes 3. An empty remote list removes every row of the presentation.
            var remoteIds = remoteFiles.Select(f => f.Id).ToHashSet();
            db.PresentationFiles.RemoveRange(existingFiles.Where(f => !remoteIds.Contains(f.Id)));

            await db.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to upsert files for presentation {Id}", presentationId);
        }
    }

    // ── Batch apply file download results ──────────────────────────
    private async Task BatchApplyFileResultsAsync(IReadOnlyCollection<(int FileId, bool Installed, string LocalPath)> results)
    {
        // An empty batch returns before any database context is opened.
        if (results.Count == 0) return;
        try
        {
            // Plain id list so that Contains translates to a single IN query instead of one lookup
            // per file.
            var ids = new List<int>(results.Count);
            foreach (var (fileId, _, _) in results) ids.Add(fileId);
            await using var db = await _dbFactory.CreateDbContextAsync();
            var dbFiles = (await db.PresentationFiles
                .Where(f => ids.Contains(f.Id))
                .ToListAsync())
                .ToDictionary(f => f.Id);
            // Results whose id has no row, for example because a concurrent upsert deleted it, are
            // skipped without a log.
            foreach (var (fileId, installed, localPath) in results)
            {
                if (dbFiles.TryGetValue(fileId, out var dbFile))
                {
                    // The installed flag is trusted only if the file exists at the given path.
                    // LocalHash is copied from RemoteHash without hashing the file, so the row
                    // counts as up to date from this point on.
                    if (installed && !string.IsNullOrEmpty(localPath) && File.Exists(localPath))
                    {
                        dbFile.Status = "Installed";
                        dbFile.Installed = true;
                        dbFile.LocalHash = dbFile.RemoteHash;
                    }
                    else if (installed)
                    {
                        // Reported as installed but the file is not on disk — not an install.
                        dbFile.Status = "Queued";
                        dbFile.Installed = false;
                    }
                    else
                    {
                        // Files reported as not installed go back to Queued so a later run picks
                        // them up again.
                        dbFile.Status = "Queued";
                        dbFile.Installed = false;
                    }
                }
            }
            // One save for the whole batch. If it throws, no row in the batch is updated and the
            // failure is only logged.
            await db.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to batch-apply {Count} file status result(s)", results.Count);
        }
    }

    // ── Private helpers ────────────────────────────────────────────
    private void MarkCompleted(int presentationId, string presentationName)
    {
        // Sets the entry to Completed at full progress and keeps it for 2 s so the UI can show it,
        // then removes it unless it was replaced. If there is no entry, this method only
        // recalculates and notifies.
        PresentationDownloadState? lingered = null;
        if (_downloadStates.TryGetValue(presentationId, out var state))
        {
            state.IsDownloading = false;
            state.Progress = 1.0;
            state.Status = DownloadStatus.Completed;
            lingered = state;
        }
        // A Completed entry no longer counts toward AggregateProgress, so the mean now covers only
        // the downloads still running.
        RecalcAggregateProgress();
        RaiseStateChanged();
        if (lingered != null)
            ScheduleLingeredStateRemoval(presentationId, lingered, delayMs: 2_000);
    }

    /// <summary>
    /// Updates or creates the Failed entry, records a failure for the dialog on single downloads,
    /// posts a notification, clears first-time staging and schedules the entry's removal after 5 s.
    /// </summary>
    private void SetFailedState(int presentationId, string presentationName,
        DownloadErrorCategory category, bool isBulk)
    {
        if (_downloadStates.TryGetValue(presentationId, out var state))
        {
            state.IsDownloading = false;
            state.Status = DownloadStatus.Failed;
            state.ErrorCategory = category;
            state.ErrorMessage = GetErrorMessage(category);
        }
        else
        {
            // Creates an entry when the failure comes before DownloadPresentationCoreAsync stored
            // one, such as the offline check, or after the entry was already removed.
            _downloadStates[presentationId] = new PresentationDownloadState
            {
                PresentationId = presentationId,
                IsDownloading = false,
                Status = DownloadStatus.Failed,
                ErrorCategory = category,
                ErrorMessage = GetErrorMessage(category)
            };
        }

        // Only non-bulk failures set LastDownloadFailure, so Download All and retry-all never open
        // a dialog for each presentation; the notification is posted in both cases.
        if (!isBulk)
            LastDownloadFailure = new DownloadFailure
            {
                PresentationId = presentationId,
                PresentationName = presentationName,
                Category = category
            };

        // Notification must always reach the UI thread, not only single-presentation failures.
        _dispatcher.BeginInvoke(new Action(() => AppNotificationService.Shared.AddDownloadFailed(presentationName, presentationId)));

        RecalcAggregateProgress();
        RaiseStateChanged();

        // Fire-and-forget cleanup of the staging pack and of a stale Downloading status; that
        // method catches its own exceptions.
        _ = RemoveFirstTimeStagingAsync(presentationId);

        // Re-reads the entry so the snapshot is the exact object now stored, which is what the
        // delayed removal compares against.
        if (_downloadStates.TryGetValue(presentationId, out var failedSnapshot))
            ScheduleLingeredStateRemoval(presentationId, failedSnapshot, delayMs: 5_000);
    }

    /// <summary>
    /// Removes the lingered download state after <paramref name="delayMs"/>,
    /// but only if it wasn't replaced in the interim.
    /// ConcurrentDictionary ensures thread-safe removal.
    /// </summary>
    private void ScheduleLingeredStateRemoval(int presentationId, PresentationDownloadState snapshot, int delayMs)
    {
        // Runs on the thread pool after the delay and removes the entry only if it is still the
        // same object. Example: a failure at t=0 schedules removal at t=5 s; a retry at t=1 s
        // stores a new state object, so the check at t=5 s fails and the retry's entry stays.
        _ = Task.Run(async () =>
        {
            await Task.Delay(delayMs);
            if (!_downloadStates.TryGetValue(presentationId, out var current) || !ReferenceEquals(current, snapshot))
                return;

            _downloadStates.TryRemove(presentationId, out _);
            RecalcAggregateProgress();
            RaiseStateChanged();
        });
    }

    private void RecalcAggregateProgress()
    {
        // Enumerating a ConcurrentDictionary while other threads write to it does not throw, but
        // the sum may include or miss a change that happens during the loop.
        double sum = 0;
        int count = 0;
        foreach (var kv in _downloadStates)
        {
            if (kv.Value.Status == DownloadStatus.Downloading)
            {
                sum += kv.Value.Progress;
                count++;
            }
        }

        // Example: two Downloading entries at 0.2 and 0.6 plus a Completed one give (0.2 + 0.6) /
        // 2 = 0.4; with no Downloading entries the result is 0.
        AggregateProgress = count > 0 ? sum / count : 0;
    }

    /// <summary>
    /// Single point that classifies an exception into a user-facing category.
    /// Used by every place that sets the orchestrator's failed state so the
    /// UI banner, the notification, and the structured logs all agree.
    /// </summary>
    private static DownloadErrorCategory ClassifyError(Exception? ex, bool isConnected = true)
    {
        // Connectivity is checked first, so while offline every error, including a 404, is
        // reported as NoInternet.
        if (!isConnected) return DownloadErrorCategory.NoInternet;
        // Cancellation of any kind is shown as Timeout; HttpClient reports its own timeout as
        // TaskCanceledException.
        if (ex is TaskCanceledException or OperationCanceledException) return DownloadErrorCategory.Timeout;
        if (ex is HttpRequestException httpEx)
        {
            // Mapping: 404 gives FileNotFound, any status of 500 or above gives ServerError, and
            // no status code at all (the request never got a response) gives NoInternet. Other
            // codes such as 403, non-HTTP exceptions and a null exception fall through to Unknown.
            if (httpEx.StatusCode == System.Net.HttpStatusCode.NotFound)
                return DownloadErrorCategory.FileNotFound;
            // With a null StatusCode this lifted comparison is false, so the null case reaches the
            // check below it.
            if (httpEx.StatusCode >= System.Net.HttpStatusCode.InternalServerError)
                return DownloadErrorCategory.ServerError;
            if (httpEx.StatusCode is null)
                return DownloadErrorCategory.NoInternet;
        }
        return DownloadErrorCategory.Unknown;
    }

    /// <summary>
    /// Friendly per-category message used as the inline error caption on
    /// presentation cards and the dialog body.
    /// </summary>
    private static string GetErrorMessage(DownloadErrorCategory category) => category switch
    {
        DownloadErrorCategory.NoInternet      => "Check your internet connection and try again.",
        DownloadErrorCategory.ServerError     => "The server is having trouble right now. Please try again in a moment.",
        DownloadErrorCategory.FileNotFound    => "One or more files could not be found on the server.",
        DownloadErrorCategory.Timeout         => "The download took too long. Try again when you have a stronger connection.",
        DownloadErrorCategory.EmptyPresentation => "This presentation has no files to download.",
        DownloadErrorCategory.NotEnoughStorage  => "Not enough storage. Free space, then try again.",
        _                                     => "Something went wrong. Please try again or contact your administrator."
    };

    /// <summary>
    /// Short title for the failure dialog, picked by category.
    /// </summary>
    private static string GetErrorTitle(DownloadErrorCategory category) => category switch
    {
        DownloadErrorCategory.NoInternet      => "You're Offline",
        DownloadErrorCategory.ServerError     => "Server Error",
        DownloadErrorCategory.FileNotFound    => "File Not Found",
        DownloadErrorCategory.Timeout         => "Connection Timed Out",
        DownloadErrorCategory.EmptyPresentation => "Nothing to Download",
        _                                     => "Download Failed"
    };

    /// <summary>
    /// Title for the failure dialog of the given failure.
    /// </summary>
    public static string GetErrorTitle(DownloadFailure failure) => GetErrorTitle(failure.Category);

    private void RaiseStateChanged(bool force = true)
    {
        // Status transitions use the default force=true and go through PulseFinal; per-chunk
        // progress passes false and uses Pulse.
        if (force) _stateChangedSignal.PulseFinal();
        else _stateChangedSignal.Pulse();
    }

    // ── Download a single presentation ─────────────────────────────
    private async Task DownloadPresentationCoreAsync(PresentationEntity presentation, bool isBulk)
    {
        var presentationId = presentation.Id;

        // Presentations without a content pack are skipped without creating a state entry or an
        // error.
        if (!UrlPresentation.HasContentPack(presentation))
        {
            _logger.LogInformation("Skipping download for URL presentation {Id}", presentationId);
            return;
        }

        // Installed presentations are handed to the staged update path. This method then returns
        // without touching the in-progress set or the state dictionary.
        if (presentation.Installed)
        {
            StagedUpdates.StartStagedPresentationUpdate(presentationId);
            return;
        }

        // Check and add happen under one lock, so of two concurrent callers for the same id only
        // one proceeds; the other returns silently.
        lock (_inProgressLock)
        {
            if (_inProgress.Contains(presentationId)) return;
            _inProgress.Add(presentationId);
        }

        // The outer try has not started yet, so the finally cannot clear the in-progress id; it is
        // removed here by hand before failing.
        if (!_connectivity.IsConnected)
        {
            lock (_inProgressLock) { _inProgress.Remove(presentationId); }
            SetFailedState(presentationId, presentation.Name, DownloadErrorCategory.NoInternet, isBulk);
            return;
        }

        // A new state object replaces any lingering Completed or Failed entry; its different
        // reference makes a pending delayed removal leave it in place.
        var state = new PresentationDownloadState
        {
            PresentationId = presentationId,
            IsDownloading = true,
            Status = DownloadStatus.Downloading,
            Progress = 0
        };
        _downloadStates[presentationId] = state;
        RaiseStateChanged();

        // Registered so that CancelDownload, CancelAll and ClearPresentationState can stop this
        // run; the finally removes and disposes it.
        var cts = new CancellationTokenSource();
        _cancellationTokens[presentationId] = cts;
        var token = cts.Token;

        try
        {
            // 1. Fetch remote file list
            List<PresentationFileResponse> remoteFiles;
            try
            {
                // The token is not passed to this call, so a cancel during the fetch takes effect
                // only at the next token-aware step.
                remoteFiles = await _api.GetPresentationFilesAsync(presentationId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to fetch files for presentation {Id}", presentationId);
                SetFailedState(presentationId, presentation.Name, ClassifyError(ex, _connectivity.IsConnected), isBulk);
                return;
            }

            // 2. Upsert all files
            await UpsertFilesAsync(presentationId, remoteFiles, presentation.Code);

            // The upsert has already run, so an empty remote list has deleted every local file row
            // by the time EmptyPresentation is reported.
            if (remoteFiles.Count == 0)
            {
                SetFailedState(presentationId, presentation.Name, DownloadErrorCategory.EmptyPresentation, isBulk);
                return;
            }

            // 2b. Load the files that are not installed yet and fill in a missing
            // presentation code from the presentation.
            List<PresentationFileEntity> pendingDbFiles;
            // Loads the rows not yet installed. The code fill below changes only these in-memory
            // entities, since this context is disposed without saving; it matters for the staging
            // and local paths computed from them.
            await using (var db = await _dbFactory.CreateDbContextAsync())
            {
                pendingDbFiles = await db.PresentationFiles
                    .Where(f => f.PresentationId == presentationId && !f.Installed)
                    .ToListAsync(token);
                if (!string.IsNullOrEmpty(presentation.Code))
                    foreach (var f in pendingDbFiles.Where(f => string.IsNullOrEmpty(f.PresentationCode)))
                        f.PresentationCode = presentation.Code;
            }

            // 3. Download all pending files into staging (each reports its own progress via the
            // state dictionary), then promote the staged pack into place.
            Exception? lastFileError = null;
            var filesOk = 0;
            var filesFailed = 0;
            var downloadStopwatch = Stopwatch.StartNew();
            // Staging key built from code and id; the cancel handler and
            // RemoveFirstTimeStagingAsync rebuild the same key to delete the pack.
            var packCode = PresentationUpdateStaging.PackKey(presentation.Code, presentationId);
            // Computed once and reused for both the completeness check and the promotion, so both
            // see the same set of paths.
            var relativePaths = PresentationDownloadService.GetRelativePaths(pendingDbFiles);

            // With no pending rows, for example when every row is already Installed, the download
            // is skipped and the method goes straight to verification.
            if (pendingDbFiles.Count > 0)
            {
                // Checked against the sum of the rows' Size before any byte is written; the run
                // fails with NotEnoughStorage and leaves no staging behind.
                if (!PresentationUpdateStaging.HasRoom(pendingDbFiles.Sum(f => f.Size)))
                {
                    _logger.LogWarning("Not enough storage to download presentation {Id}", presentationId);
                    SetFailedState(presentationId, presentation.Name, DownloadErrorCategory.NotEnoughStorage, isBulk);
                    return;
                }

                // Marks the row Downloading so an interrupted run can later be reset by
                // PurgeInterruptedFirstTimeDownloadsAsync or RemoveFirstTimeStagingAsync; failing
                // to mark it is logged only at debug level.
                try
                {
                    await using var db = await _dbFactory.CreateDbContextAsync(token);
                    var presentationEntity = await db.Presentations.FindAsync(presentationId);
                    if (presentationEntity != null && !presentationEntity.Installed)
                    {
                        presentationEntity.Status = "Downloading";
                        await db.SaveChangesAsync(token);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Could not mark presentation {Id} Downloading", presentationId);
                }

                _logger.LogInformation(
                    "Presentation {Id} ({Name}): downloading {Count} file(s) into staging",
                    presentationId, presentation.Name, pendingDbFiles.Count);

                // Byte-weighted progress: sum of all file sizes gives the denominator.
                var expectedBytes = PresentationDownloadProgress.SumExpectedBytes(pendingDbFiles);
                // Stored before the first chunk arrives so the UI can show the total size at once.
                if (_downloadStates.TryGetValue(presentationId, out var progressState))
                    progressState.BytesExpected = expectedBytes;
                _logger.LogInformation(
                    "Presentation {Id} download expectedBytes={Expected} files={Count}",
                    presentationId, expectedBytes, pendingDbFiles.Count);

                // Guards bytesReadPerFile, totalRead and lastLoggedPercent, which progress
                // callbacks from up to eight concurrent files update.
                var progressGate = new object();
                // Last byte count reported by each file, used to turn cumulative per-file reports
                // into increments of the shared total.
                var bytesReadPerFile = new Dictionary<int, long>(pendingDbFiles.Count);
                long totalRead = 0;
                var errorGate = new object();
                // Starting at -1 makes the first log fire once progress reaches 9 %, then at
                // 10-point steps from the last logged value, e.g. 9 %, 19 %, 29 %.
                var lastLoggedPercent = -1;

                // Every file task is created up front, but only eight hold the gate at once; the
                // rest wait in WaitAsync.
                using var fileGate = new SemaphoreSlim(MaxConcurrentFileDownloads);

                async Task DownloadOneFileAsync(PresentationFileEntity file)
                {
                    // A cancel while waiting throws here, before the try, so Release is not called
                    // for a slot that was never taken.
                    await fileGate.WaitAsync(token);
                    try
                    {
                        // Each file gets its own SyncProgress so concurrent files
                        // don't share one progress delegate.
                        var progress = new SyncProgress<long>(received =>
                        {
                            double fraction;
                            long aggBytes;
                            int? logPercent = null;
                            lock (progressGate)
                            {
                                // Example: file 5 reports 100 bytes and then 250; prev is 100, so
                                // totalRead grows by 150 rather than by 250.
                                bytesReadPerFile.TryGetValue(file.Id, out var prev);
                                bytesReadPerFile[file.Id] = received;
                                totalRead = totalRead + (received - prev);
                                aggBytes = totalRead;
                                fraction = PresentationDownloadProgress.FromBytes(aggBytes, expectedBytes);
                                // The cast truncates, so 0.197 becomes 19 %.
                                var pct = (int)(fraction * 100);
                                if (pct >= lastLoggedPercent + 10)
                                {
                                    lastLoggedPercent = pct;
                                    logPercent = pct;
                                }
                            }

                            // The shared state object is written outside the lock; if a cancel has
                            // removed the entry, the update is skipped.
                            if (_downloadStates.TryGetValue(presentationId, out var fileState))
                            {
                                fileState.Progress = fraction;
                                fileState.BytesRead = aggBytes;
                                fileState.BytesExpected = expectedBytes;
                            }
                            RecalcAggregateProgress();
                            // Progress ticks use the throttled Pulse so a burst of chunks does not
                            // post one UI event per chunk.
                            RaiseStateChanged(force: false);
                            // Logging happens outside the lock so the logger is never called while
                            // other files wait on progressGate.
                            if (logPercent.HasValue)
                            {
                                _logger.LogInformation(
                                    "Presentation {Id} download progress {Percent}% read={Read} expected={Expected}",
                                    presentationId, logPercent.Value, aggBytes, expectedBytes);
                            }
                        });

                        // Each file goes under the staging pack, not the live directory, so live
                        // content stays as it was until promotion.
                        var dest = PresentationUpdateStaging.FilePath(packCode, PresentationDownloadService.GetRelativePath(file));
                        var result = await _fileDownloader.DownloadFileAsync(
                            file,
                            null,
                            token,
                            false,
                            progress,
                            dest,
                            false);

                        // Files finish on different threads, so both counters change only through
                        // Interlocked.
                        if (result != null)
                            Interlocked.Increment(ref filesOk);
                        else
                        {
                            Interlocked.Increment(ref filesFailed);
                            // Only the first null result is kept as the error, and the ??= under
                            // errorGate keeps it from being replaced.
                            lock (errorGate) lastFileError ??= new Exception($"File {file.Id} download returned null");
                        }
                    }
                    finally { fileGate.Release(); }
                }

                try
                {
                    // An exception other than cancellation thrown by a file task ends up in the
                    // outer catch. ConfigureAwait(false) resumes on a pool thread, which is why
                    // later UI work goes through the dispatcher.
                    await Task.WhenAll(pendingDbFiles.Select(DownloadOneFileAsync)).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Partial staging is deleted before the rethrow; the outer cancellation
                    // handler then drops the in-memory state.
                    PresentationUpdateStaging.RemoveStaging(packCode);
                    throw;
                }

                // Catches a cancel that arrived after every file task had already completed.
                token.ThrowIfCancellationRequested();

                // Fails on any null result or on any relative path missing from staging; the pack
                // is deleted so the next attempt starts from an empty staging area.
                if (filesFailed > 0 || !PresentationUpdateStaging.HasCompleteStaging(packCode, relativePaths))
                {
                    PresentationUpdateStaging.RemoveStaging(packCode);
                    _logger.LogWarning(
                        "Presentation {Id} staging incomplete: ok={Ok} failed={Failed}",
                        presentationId, filesOk, filesFailed);
                    SetFailedState(presentationId, presentation.Name, ClassifyError(lastFileError, _connectivity.IsConnected), isBulk);
                    return;
                }

                string liveTargetDir;
                // Hands the staged pack to Promote with the live directory and relative paths. A
                // throw there deletes staging and fails the run, classified from the promote
                // exception.
                try
                {
                    liveTargetDir = _fileDownloader.GetPresentationDirectory(presentation.Code, presentationId);
                    PresentationUpdateStaging.Promote(packCode, liveTargetDir, relativePaths);
                }
                catch (Exception promoteEx)
                {
                    _logger.LogError(promoteEx, "Failed to promote first-time presentation download {Id}", presentationId);
                    PresentationUpdateStaging.RemoveStaging(packCode);
                    lastFileError = promoteEx;
                    SetFailedState(presentationId, presentation.Name,
                        ClassifyError(promoteEx, _connectivity.IsConnected), isBulk);
                    return;
                }

                // Every pending row is reported as installed, but BatchApplyFileResultsAsync still
                // requires a file at GetLocalPath, so a row whose file is not there stays Queued.
                var fileResults = new List<(int FileId, bool Installed, string LocalPath)>(pendingDbFiles.Count);
                foreach (var pendingFile in pendingDbFiles)
                    fileResults.Add((pendingFile.Id, true, _fileDownloader.GetLocalPath(pendingFile)));

                await BatchApplyFileResultsAsync(fileResults).ConfigureAwait(false);

                _logger.LogInformation(
                    "Presentation {Id} file downloads finished in {ElapsedMs}ms: ok={Ok} failed={Failed} of {Total}",
                    presentationId, downloadStopwatch.ElapsedMilliseconds, filesOk, filesFailed, pendingDbFiles.Count);
            }
            else
            {
                _logger.LogInformation(
                    "Presentation {Id}: no pending files to download (already on disk)", presentationId);
            }

            // 4. Mark presentation installed only if all files are fully downloaded.
            var allFilesInstalled = false;
            // A fresh context, so the check sees the rows just written by
            // BatchApplyFileResultsAsync.
            await using (var db = await _dbFactory.CreateDbContextAsync())
            {
                var presEntity = await db.Presentations.FindAsync(presentationId);
                if (presEntity != null)
                {
                    // Blanks in the caller's entity are filled from the database row; the
                    // directory lookup and main-content check below depend on Code and MainPath.
                    presentation.Code = string.IsNullOrEmpty(presentation.Code) ? presEntity.Code : presentation.Code;
                    presentation.MainPath ??= presEntity.MainPath;
                    presentation.Type = string.IsNullOrEmpty(presentation.Type) ? presEntity.Type : presentation.Type;
                }

                var allDbFiles = await db.PresentationFiles
                    .Where(f => f.PresentationId == presentationId).ToListAsync();
                // Fills a missing code on tracked rows, which are saved only if one of the
                // SaveChangesAsync calls below runs.
                if (!string.IsNullOrEmpty(presentation.Code))
                    foreach (var f in allDbFiles.Where(f => string.IsNullOrEmpty(f.PresentationCode)))
                        f.PresentationCode = presentation.Code;

                // Zero rows never count as installed, even though All would return true on an
                // empty list.
                var allRowsInstalled = allDbFiles.Count > 0 && allDbFiles.All(f => f.Installed);
                var presDir = _fileDownloader.GetPresentationDirectory(presentation.Code, presentationId);
                var mainOnDisk = PresentationContentResolver.IsMainContentOnDisk(
                    presentation, allDbFiles, f => _fileDownloader.GetLocalPath(f), presDir);
                // Both conditions must hold. Example: every row Installed but the main content
                // missing from presDir gives false, and the run fails with the error set below.
                allFilesInstalled = allRowsInstalled && mainOnDisk;

                if (!allRowsInstalled)
                {
                    _logger.LogWarning("Presentation {Id}: not all file rows Installed ({Installed}/{Total})",
                        presentationId, allDbFiles.Count(f => f.Installed), allDbFiles.Count);
                }
                else if (!mainOnDisk)
                {
                    _logger.LogWarning(
                        "Presentation {Id}: file rows Installed but main content missing on disk (code={Code}, main_path={MainPath}, dir={Dir})",
                        presentationId, presentation.Code, presentation.MainPath, presDir);
                    // ??= keeps an earlier file error, so that error drives the classification
                    // rather than the missing main content.
                    lastFileError ??= new Exception(
                        $"Main content file not found on disk (main_path={presentation.MainPath})");
                }

                // The first-install marking is applied to the tracked row and saved, then to the
                // caller's entity so its in-memory copy matches the database.
                if (allFilesInstalled)
                {
                    if (presEntity != null)
                    {
                        PresentationThumbnailUpdateStrip.MarkFirstInstall(presEntity);
                        await db.SaveChangesAsync();
                    }
                    // Mark the caller's entity too.
                    PresentationThumbnailUpdateStrip.MarkFirstInstall(presentation);
                }
                else if (presEntity != null && presEntity.Installed)
                {
                    // Files are incomplete: treat the presentation as not installed.
                    presEntity.Installed = false;
                    // Incomplete files with a presentation still flagged Installed: both the
                    // database row and the caller's entity go back to Available and not installed.
                    presEntity.Status = "Available";
                    await db.SaveChangesAsync();
                    presentation.Installed = false;
                    presentation.Status = "Available";
                }
            }

            // Session logging failures are logged as warnings and do not stop the run from being
            // marked Completed.
            if (allFilesInstalled)
            {
                // Log an install session with an install event, then close the session.
                try
                {
                    var installSession = await _sessionTracking.StartSessionAsync(presentationId);
                    await _sessionTracking.LogEventAsync(installSession.Id,
                        "presentation", "install", $"presentation/{presentationId}");
                    await _sessionTracking.EndSessionAsync(installSession.Id);
                }
                catch (Exception evEx)
                {
                    _logger.LogWarning(evEx, "Failed to log install session for {Id}", presentationId);
                }

                _logger.LogInformation(
                    "Presentation {Id} ({Name}) installed successfully in {ElapsedMs}ms",
                    presentationId, presentation.Name, downloadStopwatch.ElapsedMilliseconds);
                MarkCompleted(presentationId, presentation.Name);
            }
            else
            {
                _logger.LogWarning(
                    "Presentation {Id} ({Name}) install failed after {ElapsedMs}ms (files ok={Ok} failed={Failed})",
                    presentationId, presentation.Name, downloadStopwatch.ElapsedMilliseconds, filesOk, filesFailed);
                // Classified from the first recorded error. With none, and while connected, the
                // category is Unknown.
                SetFailedState(presentationId, presentation.Name, ClassifyError(lastFileError, _connectivity.IsConnected), isBulk);
            }
        }
        catch (OperationCanceledException)
        {
            // A cancelled run removes its entry at once instead of lingering, and deletes the
            // staging pack for its key.
            _logger.LogInformation("Download cancelled for presentation {Id}", presentationId);
            PresentationUpdateStaging.RemoveStaging(PresentationUpdateStaging.PackKey(presentation.Code, presentationId));
            _downloadStates.TryRemove(presentationId, out _);
            RaiseStateChanged();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error downloading presentation {Id}", presentationId);
            SetFailedState(presentationId, presentation.Name, ClassifyError(ex, _connectivity.IsConnected), isBulk);
        }
        finally
        {
            // Runs on every path that entered the try, including early returns inside it, so the
            // id is always freed for a new start and its source is disposed.
            lock (_inProgressLock) { _inProgress.Remove(presentationId); }
            _cancellationTokens.TryRemove(presentationId, out var removedCts);
            removedCts?.Dispose();
        }
    }

    /// <summary>
    /// User-initiated download of a single presentation.
    /// </summary>
    public Task DownloadPresentationAsync(PresentationEntity presentation) =>
        DownloadPresentationCoreAsync(presentation, isBulk: false);

    /// <summary>Updates every eligible presentation (changed packs and first installs).</summary>
    public Task DownloadChangedFilesAsync() => StagedUpdates.DownloadChangedFilesAsync();

    // ── Download All Presentations ─────────────────────────────────
    //
    // Starts eligible presentations in batches of MaxConcurrentPresentationDownloads
    // with BatchStaggerDelay between batches to avoid a thundering herd.
    // A new run cancels the previous run's batching.
    public async Task DownloadAllAsync(IReadOnlyList<PresentationEntity> presentations)
    {
        // While offline, Download All only logs and returns; no failure state is set for any
        // presentation.
        if (!_connectivity.IsConnected)
        {
            _logger.LogWarning("Download All blocked — no internet");
            return;
        }

        var toDownload = DownloadAllEligibility.Collect(presentations);
        if (toDownload.Count == 0)
            return;

        // Cancels only the previous run's batching loop. Downloads it has already started keep
        // running, because they use their own tokens rather than the bulk token.
        _bulkCts?.Cancel();
        _bulkCts = new CancellationTokenSource();
        var bulkToken = _bulkCts.Token;

        IsBulkDownloading = true;
        RaiseStateChanged();

        // Holds only the tasks started by this invocation; the finally waits for all of them.
        var running = new List<Task>(toDownload.Count);

        try
        {
            // Split into batches of MaxConcurrentPresentationDownloads with
            // BatchStaggerDelay between them to avoid hammering the server.
            var batches = toDownload
                .Chunk(MaxConcurrentPresentationDownloads)
                .ToArray();

            for (var b = 0; b < batches.Length; b++)
            {
                // Cancellation is checked between batches, so a batch that has started is never
                // cut short here.
                if (bulkToken.IsCancellationRequested) break;

                // Tasks start immediately and are not awaited, so a batch limits how many start at
                // once, not how many run at once. A presentation already in progress returns at
                // once.
                foreach (var pres in batches[b])
                    running.Add(DownloadPresentationCoreAsync(pres, isBulk: true));

                // No delay after the last batch. Example: 7 presentations form batches of 3, 3 and
                // 1 with two 500 ms delays. A cancel during the delay throws and is caught below.
                if (b < batches.Length - 1)
                    await Task.Delay(BatchStaggerDelay, bulkToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) { /* bulk cancelled — started downloads continue */ }
        finally
        {
            // Wait for presentations already running in this invocation.
            if (running.Count > 0)
            {
                // Every started download is awaited before the flags reset; any exception is
                // logged at debug level only.
                try { await Task.WhenAll(running).ConfigureAwait(false); }
                catch (Exception ex) { _logger.LogDebug(ex, "Bulk download finished with one or more presentation failures"); }
            }

            IsBulkDownloading = false;
            RecalcAggregateProgress();
            RaiseStateChanged();
        }
    }

    /// <summary>
    /// Retries a single failed presentation download. Called by the UI retry button.
    /// </summary>
    public async Task RetryFailedDownloadAsync(int presentationId)
    {
        // The dialog is cleared before the retry; a new failure on this non-bulk path sets it
        // again.
        LastDownloadFailure = null;
        RaiseStateChanged();

        // Loads a fresh entity; an id with no row makes this a no-op apart from clearing the
        // dialog.
        await using var db = await _dbFactory.CreateDbContextAsync();
        var entity = await db.Presentations.FindAsync(presentationId);
        if (entity != null)
            await DownloadPresentationAsync(entity);
    }

    /// <summary>
    /// Retries every failed download in the current state dictionary.
    /// </summary>
    public async Task RetryAllFailedAsync()
    {
        // Snapshot of the failed ids taken before any state is reset, so later changes do not
        // alter the list.
        var failedIds = _downloadStates
            .Where(kv => kv.Value.Status == DownloadStatus.Failed)
            .Select(kv => kv.Key)
            .ToList();
        if (failedIds.Count == 0) return;

        // Reset failed states first so the UI shows them as pending instead of failed.
        foreach (var id in failedIds)
        {
            if (!_downloadStates.TryGetValue(id, out var state)) continue;
            // Reset in place, so each entry keeps the same object. A delayed removal scheduled
            // when it failed still matches it until the retry stores a new state.
            state.Status = DownloadStatus.Pending;
            state.Progress = 0;
            state.ErrorMessage = null;
            state.ErrorCategory = null;
        }
        RaiseStateChanged();

        await using var db = await _dbFactory.CreateDbContextAsync();
        // Ids with no presentation row are skipped and their entries stay Pending.
        var presentations = await db.Presentations
            .Where(p => failedIds.Contains(p.Id))
            .ToListAsync();

        var failedRunning = new List<Task>(presentations.Count);

        // Same batching as Download All, but with no cancellation token and no IsBulkDownloading
        // flag; isBulk true keeps the dialog from opening.
        var batches = presentations
            .Chunk(MaxConcurrentPresentationDownloads)
            .ToArray();

        for (var b = 0; b < batches.Length; b++)
        {
            foreach (var p in batches[b])
                failedRunning.Add(DownloadPresentationCoreAsync(p, isBulk: true));

            if (b < batches.Length - 1)
                await Task.Delay(BatchStaggerDelay).ConfigureAwait(false);
        }

        if (failedRunning.Count > 0)
        {
            try { await Task.WhenAll(failedRunning).ConfigureAwait(false); }
            catch (Exception ex) { _logger.LogDebug(ex, "Retry-all-failed finished with one or more presentation failures"); }
        }
    }

    /// <summary>Cancels an in-progress download for a specific presentation.</summary>
    public void CancelDownload(int presentationId)
    {
        // Cancelling the token makes the running core download unwind through its cancellation
        // handler; with no running download this method only clears the state.
        if (_cancellationTokens.TryGetValue(presentationId, out var cts))
            cts.Cancel();

        // Removed at once so the UI updates without waiting for the download to unwind.
        _downloadStates.TryRemove(presentationId, out _);
        RecalcAggregateProgress();
        RaiseStateChanged();
        // Fire-and-forget deletion of staging and of a Downloading status; it may run while the
        // cancelled download is still unwinding.
        _ = RemoveFirstTimeStagingAsync(presentationId);
    }

    public void CancelStagedPresentationUpdate(int presentationId) =>
        StagedUpdates.CancelStagedPresentationUpdate(presentationId);

    public void StartStagedPresentationUpdate(int presentationId) =>
        StagedUpdates.StartStagedPresentationUpdate(presentationId);

    /// <summary>Cancels all active downloads including bulk.</summary>
    public void CancelAll()
    {
        // Stops the batching of the current Download All run; its finally still waits for the
        // downloads it started.
        _bulkCts?.Cancel();

        // Sources are cancelled but left in the dictionary; each run's finally removes and
        // disposes its own.
        foreach (var kv in _cancellationTokens)
            kv.Value.Cancel();

        // Also drops lingering Completed and Failed entries. LastDownloadFailure is not cleared.
        _downloadStates.Clear();
        IsBulkDownloading = false;
        AggregateProgress = 0;
        RaiseStateChanged();
    }

    public void ClearDownloadFailure()
    {
        LastDownloadFailure = null;
        RaiseStateChanged();
    }

    /// <summary>
    /// Removes all download orchestrator state for a presentation — cancels in-flight work,
    /// clears lingered Completed/Failed progress, and drops the failure dialog when it
    /// belongs to this presentation. Does not delete staging; call <see cref="PresentationUpdateStaging.RemoveStaging"/> separately if needed.
    /// </summary>
    public void ClearPresentationState(int presentationId)
    {
        // The source is removed before Cancel, so the running download's finally finds nothing to
        // remove under this id.
        if (_cancellationTokens.TryRemove(presentationId, out var cts))
            cts.Cancel();

        // Freeing the id lets a new download start at once, even while the cancelled one is still
        // unwinding.
        lock (_inProgressLock)
            _inProgress.Remove(presentationId);

        _downloadStates.TryRemove(presentationId, out _);

        // Only a dialog for this presentation is dropped; a failure recorded for another id stays.
        if (LastDownloadFailure?.PresentationId == presentationId)
            LastDownloadFailure = null;

        // Any staged update is stopped and not queued again.
        StagedUpdates.StopStagedPresentationUpdate(presentationId, requeue: false);
        RecalcAggregateProgress();
        RaiseStateChanged();
    }

    /// <summary>
    /// Resets presentations left in the Downloading status and removes
    /// <see cref="PresentationUpdateStaging"/> trees that do not belong to any installed presentation.
    /// </summary>
    public async Task PurgeInterruptedFirstTimeDownloadsAsync()
    {
        try
        {
            // Resets rows stuck in Downloading without being installed back to Available, then
            // removes staging and live trees that belong to no installed presentation.
            await using var db = await _dbFactory.CreateDbContextAsync();
            var interrupted = await db.Presentations
                .Where(p => !p.Installed && p.Status == "Downloading")
                .ToListAsync();
            foreach (var stale in interrupted)
                stale.Status = "Available";
            if (interrupted.Count > 0)
                await db.SaveChangesAsync();

            var installedCodes = await db.Presentations
                .AsNoTracking()
                .Where(p => p.Installed)
                .Select(p => new { p.Id, p.Code })
                .ToListAsync();
            // Each installed presentation adds its pack key, its id as text and any non-blank
            // code, compared without case; the same set goes to both removal calls.
            var installedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in installedCodes)
            {
                installedKeys.Add(PresentationUpdateStaging.PackKey(p.Code, p.Id));
                installedKeys.Add(p.Id.ToString());
                if (!string.IsNullOrWhiteSpace(p.Code)) installedKeys.Add(p.Code);
            }
            PresentationUpdateStaging.RemoveUninstalledStaging(installedKeys);
            PresentationUpdateStaging.RemoveUninstalledLiveTrees(installedKeys);
        }
        catch (Exception ex)
        {
            // A failure here skips both tree removals, though the status reset may already have
            // been saved.
            _logger.LogError(ex, "Skipped first-time pack purge; could not load installed codes");
        }
    }

    private async Task RemoveFirstTimeStagingAsync(int presentationId)
    {
        try
        {
            await using var db = await _dbFactory.CreateDbContextAsync();
            var p = await db.Presentations.AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == presentationId);
            // An unknown id removes nothing and touches no status.
            if (p == null) return;

            PresentationUpdateStaging.RemoveStaging(PresentationUpdateStaging.PackKey(p.Code, p.Id));

            // Clear orphan Downloading status when interrupted after DB insert.
            if (!p.Installed)
            {
                // The first query was AsNoTracking, so a tracked copy is loaded to save the status
                // change.
                var live = await db.Presentations.FindAsync(presentationId);
                if (live != null && live.Status == "Downloading")
                {
                    live.Status = "Available";
                    await db.SaveChangesAsync();
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Failed to remove first-time staging for {Id}", presentationId);
        }
    }
}

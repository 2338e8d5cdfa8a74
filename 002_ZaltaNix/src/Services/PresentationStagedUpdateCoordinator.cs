/*
 * Finds installed presentations whose remote files hash differs from the local one, refreshes
 * their file metadata, and then either starts staging downloads or marks them pending, depending
 * on network policy. A staging run downloads the queued files into a per-presentation staging
 * folder, with at most three downloads at once. If the folder is complete, the run promotes it
 * into the live directory. If the presentation is open, the run instead marks it pending-promote,
 * and PromoteReadyStagedUpdates retries it later. Per-presentation state (updating, pending,
 * progress, generation, cancellation) lives in the shared _book. Promoted snapshots go into a
 * queue that callers drain with TryDequeuePromoted.
 */
using System.Collections.Concurrent;
using System.IO;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Models.Responses;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

/// <summary>
/// Staged presentation updates: download to a staging folder, promote into the live folder
/// once the staged copy is complete.
/// </summary>
public sealed class PresentationStagedUpdateCoordinator
{
  private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
  private readonly IZaltaNixApi _api;
  private readonly IPresentationDownloadService _fileDownloader;
  private readonly IConnectivityService _connectivity;
  private readonly ISettingsService _settings;
  private readonly IConnectionCostProvider _cost;
  private readonly ILogger _logger;
  /// <summary>
  /// When this returns true for an id, promotion is deferred and PromoteReadyStagedUpdates skips
  /// that id.
  /// </summary>
  private readonly Func<int, bool> _isPresentationOpen;
  /// <summary>
  /// Writes the freshly fetched remote file list for a presentation id and code, so that later
  /// queued-file queries see the new not-installed rows.
  /// </summary>
  private readonly Func<int, List<PresentationFileResponse>, string?, Task> _upsertFiles;

  private const int FileDownloadConcurrency = 3;
  private const int MetadataFetchConcurrency = 3;
  /// <summary>
  /// 0 while idle and 1 while DownloadChangedFilesAsync runs; it is taken with CompareExchange so
  /// only one pass runs at a time.
  /// </summary>
  private int _changedFilesGate;
  /// <summary>
  /// Set to 1 by callers that find the gate taken. Any number of overlapping callers collapse into
  /// a single extra pass, started from the running pass's finally block.
  /// </summary>
  private int _changedFilesRerun;

  private readonly StagedUpdateBook _book = new();
  /// <summary>
  /// Holds detached snapshots of promoted presentations; it is concurrent because promotions
  /// complete on independent async continuations.
  /// </summary>
  private readonly ConcurrentQueue<PresentationEntity> _promoted = new();

  public PresentationStagedUpdateCoordinator(
    IDbContextFactory<ZaltaNixDbContext> dbFactory,
    IZaltaNixApi api,
    IPresentationDownloadService fileDownloader,
    IConnectivityService connectivity,
    ISettingsService settings,
    IConnectionCostProvider cost,
    ILogger logger,
    Func<int, bool> isPresentationOpen,
    Func<int, List<PresentationFileResponse>, string?, Task> upsertFiles)
  {
    _dbFactory = dbFactory;
    _api = api;
    _fileDownloader = fileDownloader;
    _connectivity = connectivity;
    _settings = settings;
    _cost = cost;
    _logger = logger;
    _isPresentationOpen = isPresentationOpen;
    _upsertFiles = upsertFiles;
  }

  /// <summary>
  /// The argument is true for state changes and false only for the per-file progress ticks during a
  /// staging download.
  /// </summary>
  public event EventHandler<bool>? StateChanged;

  public bool HasActiveBanners => _book.HasActiveBanners;

  public bool IsUpdating(int presentationId) => _book.IsUpdating(presentationId);

  public bool IsPending(int presentationId) => _book.IsPending(presentationId);

  public bool IsPendingPromote(int presentationId) => _book.IsPendingPromote(presentationId);

  public bool IsShowingBanner(int presentationId) => _book.IsShowingBanner(presentationId);

  public double GetProgress(int presentationId) => _book.GetProgress(presentationId);

  public IReadOnlyCollection<int> BannerPresentationIds => _book.BannerPresentationIds;

  /// <summary>
  /// Dequeues a presentation that was just promoted (staging complete).
  /// </summary>
  public bool TryDequeuePromoted(out PresentationEntity? snapshot)
  {
    return _promoted.TryDequeue(out snapshot);
  }

  public async Task DownloadChangedFilesAsync()
  {
    // Coalesce concurrent callers instead of dropping them.
    if (Interlocked.CompareExchange(ref _changedFilesGate, 1, 0) != 0)
    {
      Interlocked.Exchange(ref _changedFilesRerun, 1);
      return;
    }

    try
    {
      List<PresentationEntity> changed;
      await using (var db = await _dbFactory.CreateDbContextAsync())
      {
        // Rows with a null or empty remote hash are excluded, so a presentation with no known
        // remote state never counts as changed.
        changed = await db.Presentations
          .AsNoTracking()
          .Where(p => p.Installed
            && p.RemoteFilesHash != null && p.RemoteFilesHash != ""
            && p.FilesHash != p.RemoteFilesHash)
          .ToListAsync();
      }

      if (changed.Count == 0)
      {
        return;
      }

      _logger.LogInformation(
        "Staged updates: {Count} presentation(s) with changed files_hash", changed.Count);

      // Decide once up front whether changes auto-stage.
      var autoStage = ShouldAutoStageNow();
      var toStart = new ConcurrentQueue<int>();

      // Caps metadata fetches at three concurrent API calls; it is disposed only after
      // Task.WhenAll has finished with it.
      using var gate = new SemaphoreSlim(MetadataFetchConcurrency);
      await Task.WhenAll(changed.Select(async presentation =>
      {
        await gate.WaitAsync();
        try
        {
          try
          {
            var remote = await _api.GetPresentationFilesAsync(presentation.Id);
            // The upsert must finish before staging starts, because staging reads the queued file
            // rows this call writes.
            await _upsertFiles(presentation.Id, remote, presentation.Code);
          }
          catch (Exception ex)
          {
            _logger.LogWarning(
              ex, "Failed to fetch changed file metadata for {Id}", presentation.Id);
            // A failed fetch skips only this presentation; the rest of the batch continues and is
            // still processed.
            return;
          }

          // Presentations already downloading or waiting to promote are left alone, so a repeated
          // pass does not restart or re-flag them.
          if (_book.IsUpdating(presentation.Id)
              || _book.IsPendingPromote(presentation.Id))
          {
            return;
          }

          if (autoStage)
          {
            toStart.Enqueue(presentation.Id);
          }
          else
          {
            _book.SetPending(presentation.Id);
          }
        }
        finally
        {
          gate.Release();
        }
      }));

      // Staging starts only after every metadata fetch has finished; each started task is
      // fire-and-forget and handles its own errors in StartStagingAsync.
      RaiseStateChanged(true);
      while (toStart.TryDequeue(out var presentationId))
      {
        _ = StartStagingAsync(presentationId);
      }
    }
    finally
    {
      // The gate is released before the rerun flag is read, so the rerun call below can take it.
      // The early return for an empty list also passes through here.
      Interlocked.Exchange(ref _changedFilesGate, 0);
      // Another call arrived while we were running — run again rather than leaving
      // its presentations unchecked.
      if (Interlocked.Exchange(ref _changedFilesRerun, 0) == 1)
      {
        _ = DownloadChangedFilesAsync();
      }
    }
  }

  public void StartStagedPresentationUpdate(int presentationId)
  {
    // Only this manual path checks connectivity directly; the automatic path relies on
    // ShouldAutoStageNow.
    if (!_connectivity.IsConnected)
    {
      _logger.LogInformation("Staged update {Id} skipped — offline", presentationId);
      return;
    }

    _ = StartStagingAsync(presentationId);
    // StartStagingAsync runs synchronously up to its first await, so the book has already recorded
    // the start before this event fires.
    RaiseStateChanged(true);
  }

  /// <summary>Context menu: cancel any staging work and prepare for a fresh download.</summary>
  public void CancelStagedPresentationUpdate(int presentationId)
  {
    StopStagedPresentationUpdate(presentationId, requeue: true);
  }

  public void StopStagedPresentationUpdate(int presentationId, bool requeue)
  {
    _book.Stop(presentationId, requeue);
    RaiseStateChanged(true);
    // The staging folder is deleted in the background after the book is updated; a failure there
    // is only logged.
    _ = RemoveStagingForPresentationAsync(presentationId);
  }

  public void PromoteReadyStagedUpdates()
  {
    // Open presentations stay pending-promote until a later call finds them closed.
    foreach (var presentationId in _book.PendingPromoteIds)
    {
      if (!_isPresentationOpen(presentationId))
      {
        _ = PromoteStagedUpdateIfNeededAsync(presentationId);
      }
    }
  }

  public void Reset()
  {
    // Clears book state, drains undelivered promoted snapshots, and deletes every staging folder;
    // a failed delete is logged and does not block the final event.
    _book.Reset();
    while (_promoted.TryDequeue(out _)) { }
    try
    {
      PresentationUpdateStaging.RemoveAllStaging();
    }
    catch (Exception ex)
    {
      _logger.LogWarning(ex, "Failed to remove all presentation staging");
    }

    RaiseStateChanged(true);
  }

  private bool ShouldAutoStageNow()
  {
    // A null cost reading counts as neither expensive nor constrained.
    var cost = _cost.TryGetCurrent();
    var allowMetered = _settings.GetValue("allowPresentationUpdatesOnMetered", false);
    return PresentationUpdateNetworkPolicy.ShouldAutoStage(
      _connectivity.IsConnected,
      cost?.IsExpensive == true,
      cost?.IsConstrained == true,
      allowMetered);
  }

  private async Task StartStagingAsync(int presentationId)
  {
    // If the book refuses the start, nothing runs. Otherwise it hands out a generation and a
    // cancellation source that StillCurrent later checks against.
    if (!_book.TryBeginUpdating(presentationId, out var generation, out var cts))
    {
      return;
    }

    RaiseStateChanged(true);

    try
    {
      await RunStagingDownloadAsync(presentationId, generation, cts.Token);
    }
    catch (OperationCanceledException)
    {
      // cancelled
    }
    catch (Exception ex)
    {
      _logger.LogWarning(ex, "Staged update failed for presentation {Id}", presentationId);
      // Any other failure leaves the update pending, deletes the partial staging folder and posts
      // a notification.
      _book.MarkPending(presentationId);
      await RemoveStagingForPresentationAsync(presentationId);
      NotifyUpdateProblem(
        presentationId,
        "One or more files failed to download. Please try again later.");
    }
    finally
    {
      // The book is told which generation is finishing, together with the id.
      _book.FinishUpdating(presentationId, generation);
      RaiseStateChanged(true);
    }
  }

  private async Task RunStagingDownloadAsync(
    int presentationId, ulong generation, CancellationToken token)
  {
    {
      PresentationEntity? presentation;
      await using (var db = await _dbFactory.CreateDbContextAsync(token))
      {
        presentation = await db.Presentations.AsNoTracking()
          .FirstOrDefaultAsync(p => p.Id == presentationId, token);
      }

      // StillCurrent is checked again after each slow await, so a stopped or superseded run exits
      // before it touches any files.
      if (presentation == null || !_book.StillCurrent(presentationId, generation, token))
      {
        return;
      }

      // The staging folder key comes from both code and id; promotion and removal rebuild the same
      // key.
      var keepCode = PresentationUpdateStaging.PackKey(presentation.Code, presentation.Id);
      var queued = await FetchQueuedFilesAsync(presentationId, presentation.Code, token);
      if (!_book.StillCurrent(presentationId, generation, token))
      {
        return;
      }

      // With nothing queued, promotion still runs with an empty list. It updates no file rows but
      // still clears the book entry and records the presentation as updated.
      if (queued.Count == 0)
      {
        await PromoteStagedUpdateIfNeededAsync(presentationId, queued);
        return;
      }

      // Sums the queued file sizes; for example, files of 10, 20 and 30 MB give 60 MB for the room
      // check.
      var queuedBytes = 0L;
      foreach (var file in queued)
      {
        queuedBytes += file.Size;
      }

      // Staging writes the whole package alongside the live copy, which keeps playing
      // until promote. Refuse a package the device cannot hold so the update does not
      // fail mid-download or strand an unusable copy.
      if (!PresentationUpdateStaging.HasRoom(queuedBytes))
      {
        _book.MarkPending(presentationId);
        AppNotificationService.Shared.Add(new AppNotificationData
        {
          Title = "Not enough storage",
          Body = "Keep using the copy on this device. Free space, then update.",
          Category = "downloadFailed",
          PresentationId = presentationId,
          PresentationName = presentation.Name
        });
        RaiseStateChanged(true);
        return;
      }

      {
        var relativePaths = PresentationDownloadService.GetRelativePaths(queued);
        // A complete folder left by an earlier run is promoted directly without downloading again.
        if (PresentationUpdateStaging.HasCompleteStaging(keepCode, relativePaths))
        {
          await PromoteStagedUpdateIfNeededAsync(presentationId, queued);
          return;
        }

        var completed = 0;
        // The Math.Max guard keeps the progress division defined.
        var total = Math.Max(queued.Count, 1);
        var failed = 0;

        using var fileGate = new SemaphoreSlim(FileDownloadConcurrency);
        await Task.WhenAll(queued.Select(async file =>
        {
          // Cancellation while waiting throws OperationCanceledException out of Task.WhenAll, and
          // StartStagingAsync swallows it.
          await fileGate.WaitAsync(token);
          try
          {
            var stagePath = PresentationUpdateStaging.FilePath(
              keepCode, PresentationDownloadService.GetRelativePath(file));
            var path = await _fileDownloader.DownloadFileAsync(
              file, progress: null, cancellationToken: token, persistStatus: false,
              destinationPath: stagePath, markInstalled: false);

            // A failed file is still counted, so progress reaches 1.0. For example, with 4 files,
            // the third completion reports 0.75.
            if (path == null || !File.Exists(path))
            {
              Interlocked.Exchange(ref failed, 1);
            }

            var done = Interlocked.Increment(ref completed);
            _book.SetProgress(presentationId, (double)done / total);
            RaiseStateChanged(false);
          }
          finally
          {
            fileGate.Release();
          }
        }));

        // Reached when cancellation happened but the downloads returned rather than threw.
        if (token.IsCancellationRequested)
        {
          PresentationUpdateStaging.RemoveStaging(keepCode);
          return;
        }

        // The failure flag and a fresh completeness check of the folder must both pass before
        // promotion.
        if (failed != 0
            || !PresentationUpdateStaging.HasCompleteStaging(keepCode, relativePaths))
        {
          PresentationUpdateStaging.RemoveStaging(keepCode);
          _book.MarkPending(presentationId);
          NotifyUpdateProblem(
            presentationId,
            "One or more presentation files failed to download. Pull to refresh to retry.");
          RaiseStateChanged(true);
          return;
        }

        // Passing the no-tracking list makes promotion re-query those rows by id as tracked
        // entities.
        await PromoteStagedUpdateIfNeededAsync(presentationId, queued);
      }
    }
  }

  /// <summary>
  /// Swaps staged files into the live folder, or marks the update pending while the
  /// presentation is open.
  /// </summary>
  internal async Task PromoteStagedUpdateIfNeededAsync(
    int presentationId, List<PresentationFileEntity>? queuedFiles = null)
  {
    // A tracking context is used because the presentation and file rows are modified and saved
    // below.
    await using var db = await _dbFactory.CreateDbContextAsync();
    var entity = await db.Presentations.FirstOrDefaultAsync(p => p.Id == presentationId);
    if (entity == null)
    {
      return;
    }

    if (_isPresentationOpen(presentationId))
    {
      // An open presentation keeps its staged files; PromoteReadyStagedUpdates retries once it is
      // closed.
      _book.MarkPendingPromote(presentationId);
      RaiseStateChanged(true);
      return;
    }

    var keepCode = PresentationUpdateStaging.PackKey(entity.Code, entity.Id);
    List<PresentationFileEntity> files;

    // A null list means the call came from PromoteReadyStagedUpdates, so the queued rows are
    // loaded tracked from this same context.
    files = queuedFiles ?? await LoadQueuedFilesAsync(
      db, presentationId, entity.Code, CancellationToken.None);
    var relativePaths = PresentationDownloadService.GetRelativePaths(files);
    var destinationDir = _fileDownloader.GetPresentationDirectory(entity.Code, entity.Id);

    try
    {
      PresentationUpdateStaging.Promote(keepCode, destinationDir, relativePaths);
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Failed to promote staged presentation update {Id}", presentationId);
      // A failed promote marks the update pending and leaves the staged folder in place.
      _book.MarkPending(presentationId);
      NotifyUpdateProblem(
        presentationId,
        "Could not install the downloaded update. The copy on this device is unchanged.");
      RaiseStateChanged(true);
      return;
    }

    List<PresentationFileEntity> managedFiles;
    if (queuedFiles == null)
    {
      // These rows were loaded tracked from this context, so they are edited in place.
      managedFiles = files;
      foreach (var file in managedFiles)
      {
        file.Status = "Installed";
        file.Installed = true;
        file.LocalHash = file.RemoteHash;
      }
    }
    else
    {
      // The caller's rows came from a no-tracking query, so they are re-read by id to get tracked
      // copies whose changes SaveChanges will persist.
      var ids = new List<int>(files.Count);
      foreach (var file in files)
      {
        ids.Add(file.Id);
      }

      if (ids.Count == 0)
      {
        managedFiles = new List<PresentationFileEntity>();
      }
      else
      {
        managedFiles = await db.PresentationFiles
          .Where(f => ids.Contains(f.Id))
          .ToListAsync();
      }

      foreach (var file in managedFiles)
      {
        file.Status = "Installed";
        file.Installed = true;
        file.LocalHash = file.RemoteHash;
      }
    }

    // Runs on the tracked entity before SaveChanges, so its edits are saved in the same call.
    PresentationThumbnailUpdateStrip.MarkPromotedUpdate(entity);
    await db.SaveChangesAsync();

    // A detached snapshot with only the listed fields is queued for TryDequeuePromoted consumers.
    _promoted.Enqueue(new PresentationEntity
    {
      Id = entity.Id,
      Name = entity.Name,
      Installed = true,
      Status = "Installed",
      FilesHash = entity.FilesHash,
      RemoteFilesHash = entity.RemoteFilesHash,
      RecentlyUpdated = entity.RecentlyUpdated
    });
    // The book entry is dropped only after the database save succeeds.
    _book.Remove(presentationId);

    AppNotificationService.Shared.AddPresentationUpdated(entity.Name, presentationId);
    RaiseStateChanged(true);
    _logger.LogInformation("Presentation update installed {Id}", presentationId);
  }

  private async Task<List<PresentationFileEntity>> FetchQueuedFilesAsync(
    int presentationId, string? presentationCode, CancellationToken token)
  {
    await using var db = await _dbFactory.CreateDbContextAsync(token);
    return await LoadQueuedFilesAsync(db, presentationId, presentationCode, token, asNoTracking: true);
  }

  private static async Task<List<PresentationFileEntity>> LoadQueuedFilesAsync(
    ZaltaNixDbContext db, int presentationId, string? presentationCode,
    CancellationToken token, bool asNoTracking = false)
  {
    // A queued file is one that is not installed and has a non-empty URL.
    IQueryable<PresentationFileEntity> query = db.PresentationFiles
      .Where(f => f.PresentationId == presentationId
                  && !f.Installed && f.Url != null && f.Url != "");
    if (asNoTracking)
    {
      query = query.AsNoTracking();
    }

    var files = await query.ToListAsync(token);

    // Backfill the code for any file rows recorded without it.
    if (!string.IsNullOrEmpty(presentationCode))
    {
      foreach (var file in files)
      {
        if (string.IsNullOrEmpty(file.PresentationCode))
        {
          // This is only in memory. On the tracked path, the promote's SaveChanges persists it; on
          // the no-tracking path, it is never saved.
          file.PresentationCode = presentationCode;
        }
      }
    }

    return files;
  }

  private async Task RemoveStagingForPresentationAsync(int presentationId)
  {
    try
    {
      // Best-effort: the code needed for the staging key is looked up by id, a missing
      // presentation does nothing, and errors are logged at debug level.
      await using var db = await _dbFactory.CreateDbContextAsync();
      var entity = await db.Presentations.AsNoTracking()
        .FirstOrDefaultAsync(p => p.Id == presentationId);
      if (entity != null)
      {
        PresentationUpdateStaging.RemoveStaging(
          PresentationUpdateStaging.PackKey(entity.Code, entity.Id));
      }
    }
    catch (Exception ex)
    {
      _logger.LogDebug(ex, "Failed to remove staging for presentation {Id}", presentationId);
    }
  }

  private void NotifyUpdateProblem(int presentationId, string body)
  {
    AppNotificationService.Shared.Add(new AppNotificationData
    {
      Title = "Update problem",
      Body = body,
      Category = "downloadFailed",
      PresentationId = presentationId
    });
  }

  private void RaiseStateChanged(bool force)
  {
    StateChanged?.Invoke(this, force);
  }
}

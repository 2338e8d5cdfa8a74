/*
 * Reads every non-empty presentation thumbnail URL and folder image URI from the database and
 * passes them as one list to ImageCacheService.PrefetchAsync. StartPrefetchAfterSync runs this on
 * the thread pool and keeps a single CancellationTokenSource under _gate, so a new start or Cancel
 * stops the previous run. PrefetchAllAsync catches and logs cancellation and every other
 * exception, so a failed prefetch never reaches its caller.
 */
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Services;

/// <summary>
/// Warms the thumbnail cache for presentation + folder images after a content sync.
/// </summary>
public sealed class ThumbnailPrefetchService
{
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ImageCacheService _imageCache;
    private readonly ILogger<ThumbnailPrefetchService> _logger;

    private CancellationTokenSource? _cts;
    /// <summary>
    /// Serialises replacement of _cts between StartPrefetchAfterSync and Cancel.
    /// </summary>
    private readonly object _gate = new();

    public ThumbnailPrefetchService(
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        ImageCacheService imageCache,
        ILogger<ThumbnailPrefetchService> logger)
    {
        _dbFactory = dbFactory;
        _imageCache = imageCache;
        _logger = logger;
    }

    /// <summary>
    /// Queues a prefetch of all presentation + folder thumbnail URLs on a background thread.
    /// Previous in-flight prefetch is cancelled; a new token is issued.
    /// </summary>
    public void StartPrefetchAfterSync()
    {
        CancellationToken token;
        lock (_gate)
        {
            CancelUnlocked();
            _cts = new CancellationTokenSource();
            token = _cts.Token;
            // The token also goes to Task.Run, so a run cancelled before it starts never executes.
            _ = Task.Run(() => PrefetchAllAsync(token), token);
        }
    }

    public void Cancel()
    {
        lock (_gate)
            CancelUnlocked();
    }

    private void CancelUnlocked()
    {
        try { _cts?.Cancel(); } catch { /* ignore */ }
        // The running prefetch keeps its token, which is already in the cancelled state.
        _cts?.Dispose();
        _cts = null;
    }

    public async Task PrefetchAllAsync(CancellationToken cancellationToken = default)
    {
        var sw = Stopwatch.StartNew();
        try
        {
            // A fresh context per run, disposed at the end, since the run happens on a background
            // thread.
            await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

            var presentationUrls = await db.Presentations
                .AsNoTracking()
                .Where(p => p.ThumbnailUrl != null && p.ThumbnailUrl != "")
                .Select(p => p.ThumbnailUrl)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            var folderUrls = await db.Folders
                .AsNoTracking()
                .Where(f => f.ImageUri != null && f.ImageUri != "")
                .Select(f => f.ImageUri)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // URLs are not deduplicated here; one shared by a presentation and a folder appears
            // twice, and the logged count is their sum.
            var all = presentationUrls.Concat(folderUrls).ToList();
            _logger.LogInformation(
                "Starting thumbnail prefetch for catalog ({PresentationUrls} presentation + {FolderUrls} folder URLs)",
                presentationUrls.Count,
                folderUrls.Count);

            await _imageCache.PrefetchAsync(all, cancellationToken).ConfigureAwait(false);

            // The finish message is logged only for runs that were not cancelled, even if
            // PrefetchAsync returned normally.
            if (!cancellationToken.IsCancellationRequested)
            {
                _logger.LogInformation(
                    "Thumbnail prefetch finished in {ElapsedMs}ms ({UrlCount} URLs)",
                    sw.ElapsedMilliseconds,
                    all.Count);
            }
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("Thumbnail prefetch cancelled after {ElapsedMs}ms", sw.ElapsedMilliseconds);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Thumbnail prefetch failed after {ElapsedMs}ms", sw.ElapsedMilliseconds);
        }
    }
}

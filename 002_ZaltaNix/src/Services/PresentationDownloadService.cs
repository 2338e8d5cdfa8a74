/*
 * Downloads presentation files over HTTP into a local folder for each presentation and tracks each
 * file's status on the passed entity and, optionally, in the database. DownloadFileAsync streams
 * the response body to disk and reports throttled progress. It also registers a linked
 * cancellation source in _activeDownloads under the file id, so CancelDownload can stop the
 * download from another caller. GetPresentationDirectory and GetRelativePath together decide where
 * a file lands, and IsDownloaded checks that location on disk. Status writes go through
 * UpdateStatusAsync, which opens a fresh context for each call and logs failures rather than
 * throwing them.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

public sealed class PresentationDownloadService : IPresentationDownloadService
{
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<PresentationDownloadService> _logger;
    /// <summary>
    /// Maps a file id to the cancellation source of its running download; the entry is added when a
    /// download starts and removed by its finally block or by CancelDownload, whichever comes
    /// first.
    /// </summary>
    private readonly ConcurrentDictionary<int, CancellationTokenSource> _activeDownloads = new();

    public PresentationDownloadService(
        IDbContextFactory<ZaltaNixDbContext> dbContextFactory,
        IHttpClientFactory httpClientFactory,
        ILogger<PresentationDownloadService> logger)
    {
        _dbContextFactory = dbContextFactory;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public string GetPresentationDirectory(string presentationCode, int presentationId)
    {
        // The folder name comes from PackKey over the code and id, so the same pair always maps to
        // the same folder under LocalFolder\presentations.
        var key = PresentationUpdateStaging.PackKey(presentationCode, presentationId);
        return Path.Combine(ZaltaNixPaths.LocalFolder, "presentations", key);
    }

    public string GetLocalPath(PresentationFileEntity file)
    {
        var dir = GetPresentationDirectory(file.PresentationCode, file.PresentationId);
        var rel = GetRelativePath(file);
        return Path.Combine(dir, rel);
    }

    public string GetLocalPath(int presentationId, string fileName)
    {
        var localDir = ZaltaNixPaths.LocalFolder;
        // Uses the numeric id directly as the folder name, without the code-and-id key that
        // GetPresentationDirectory builds.
        return Path.Combine(localDir, "presentations", presentationId.ToString(), fileName);
    }

    public bool IsDownloaded(PresentationFileEntity file)
    {
        // Either the Status text or the Installed flag is enough to count as installed, but the
        // file must also exist at its computed path.
        if (!string.Equals(file.Status, "Installed", StringComparison.Ordinal) && !file.Installed)
            return false;
        var path = GetLocalPath(file);
        return File.Exists(path);
    }

    public async Task<string?> DownloadFileAsync(
        PresentationFileEntity file,
        IProgress<double>? progress = null,
        CancellationToken cancellationToken = default,
        bool persistStatus = true,
        IProgress<long>? bytesReceived = null,
        string? destinationPath = null,
        bool markInstalled = true)
    {
        var url = file.Url;
        // A null or empty URL ends the call before any folder is created or any status is changed.
        if (string.IsNullOrEmpty(url))
        {
            _logger.LogWarning("No URL for file {FileId}", file.Id);
            return null;
        }

        var localPath = destinationPath ?? GetLocalPath(file);
        // The parent folder is created first because the FileStream below opens with
        // FileMode.Create, which does not create missing directories.
        Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);

        // With persistStatus false, only the in-memory entity changes and the database is left
        // alone.
        if (persistStatus)
            await UpdateStatusAsync(file.Id, "Downloading");
        else
            file.Status = "Downloading";

        var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The source is registered before the request, so CancelDownload can abort even the wait
        // for headers; cancelling either this source or the caller's token stops the transfer.
        _activeDownloads[file.Id] = cts;

        try
        {
            var httpClient = _httpClientFactory.CreateClient("download");
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed instead
            // of being buffered whole in memory.
            using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token);
            response.EnsureSuccessStatusCode();

            var contentLength = response.Content.Headers.ContentLength ?? -1;
            // Content-Length fills Size only when the entity has none, so a size already known is
            // kept.
            if (contentLength > 0 && file.Size <= 0)
                file.Size = contentLength;

            // The progress total is Content-Length, then Size, else -1; with -1 no fractional
            // progress is reported during the loop.
            var totalBytes = contentLength > 0
                ? contentLength
                : file.Size > 0
                    ? file.Size
                    : -1L;

            await using var contentStream = await response.Content.ReadAsStreamAsync(cts.Token);
            await using var fileStream = new FileStream(
                localPath,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None,
                bufferSize: 64 * 1024,
                useAsync: true);

            var throttledProgress = progress != null
                ? new ThrottledProgress<double>(progress, 250)
                : null;
            var throttledBytes = bytesReceived != null
                ? new ThrottledProgress<long>(bytesReceived, 250)
                : null;

            // The pooled 64 KB buffer is reused across reads and is returned in the finally block
            // even when a read or write throws.
            var buffer = ArrayPool<byte>.Shared.Rent(64 * 1024);
            try
            {
                long bytesRead = 0L;
                int read;
                while ((read = await contentStream.ReadAsync(buffer.AsMemory(0, 64 * 1024), cts.Token)) > 0)
                {
                    await fileStream.WriteAsync(buffer.AsMemory(0, read), cts.Token);
                    bytesRead += read;
                    throttledBytes?.Report(bytesRead);
                    if (totalBytes > 0)
                        throttledProgress?.Report(Math.Min(1.0, (double)bytesRead / totalBytes));
                }
                // The final report pushes the last byte count past the throttle, so listeners see
                // the true total.
                throttledBytes?.ReportFinal(bytesRead);
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(buffer);
            }

            throttledProgress?.ReportFinal(1.0);
            if (markInstalled)
            {
                file.Status = "Installed";
                file.Installed = true;
                if (persistStatus)
                    await UpdateStatusAsync(file.Id, "Installed");
            }
            else
            {
                // When not marking installed, the entity keeps its current status if persisting
                // and otherwise stays Downloading; the database is not written here.
                file.Status = persistStatus ? file.Status : "Downloading";
            }

            return localPath;
        }
        catch (OperationCanceledException)
        {
            // Cancellation, from either token or from CancelDownload, resets the file to
            // Available, which differs from the Queued status that other errors get.
            _logger.LogDebug("Download cancelled for file {FileId}", file.Id);
            file.Status = "Available";
            file.Installed = false;
            if (persistStatus)
                await UpdateStatusAsync(file.Id, "Available");
            return null;
        }
        catch (Exception ex)
        {
            // Any other error, including a non-success HTTP status from EnsureSuccessStatusCode,
            // is logged and becomes Queued with a null result instead of an exception.
            _logger.LogError(ex, "Error downloading file {FileId}", file.Id);
            file.Status = "Queued";
            file.Installed = false;
            if (persistStatus)
                await UpdateStatusAsync(file.Id, "Queued");
            return null;
        }
        finally
        {
            // Runs on every exit path; after CancelDownload the entry is already gone and
            // TryRemove simply returns false.
            _activeDownloads.TryRemove(file.Id, out _);
        }
    }

    public void CancelDownload(int fileId)
    {
        // Because the entry is removed before cancelling, a second call for the same id finds
        // nothing and does nothing, and unknown ids are ignored.
        if (_activeDownloads.TryRemove(fileId, out var cts))
            cts.Cancel();
    }

    public static IReadOnlyList<string> GetRelativePaths(IEnumerable<PresentationFileEntity> files)
    {
        var paths = new List<string>();
        foreach (var f in files)
        {
            // Files without a URL are skipped, since DownloadFileAsync returns null for them.
            if (string.IsNullOrWhiteSpace(f.Url))
                continue;
            var p = GetRelativePath(f);
            if (!string.IsNullOrWhiteSpace(p))
                paths.Add(p);
        }
        return paths;
    }

    public static string GetRelativePath(PresentationFileEntity file)
    {
        // Normalises the manifest path to forward slashes with no leading slash; for example,
        // \slides\deck.pptx becomes slides/deck.pptx.
        var manifestPath = file.Path?.Replace('\\', '/').Trim().TrimStart('/');
        // The manifest path is used only when it contains no .. and is not rooted, which keeps it
        // inside the presentation folder; otherwise the URL decides the name.
        if (!string.IsNullOrEmpty(manifestPath) && !manifestPath.Contains("..", StringComparison.Ordinal) && !Path.IsPathRooted(manifestPath))
            return manifestPath.Replace('/', Path.DirectorySeparatorChar);

        var url = file.Url ?? string.Empty;
        try
        {
            var uri = new Uri(url);
            // Takes the last segment of the URL path without the query; a path of /media/deck.pptx
            // gives deck.pptx.
            var name = Path.GetFileName(uri.LocalPath);
            if (!string.IsNullOrEmpty(name))
                return name;
        }
        catch
        {
            // Ignore URL parsing errors
        }
        // Reached when Uri throws on an empty or relative string, or when the URL path ends in a
        // slash; file Id 42 gives file_42.
        return $"file_{file.Id}";
    }

    private async Task UpdateStatusAsync(int fileId, string status)
    {
        try
        {
            // A fresh context for each call keeps these writes independent of any context the
            // caller holds.
            await using var db = await _dbContextFactory.CreateDbContextAsync();
            var file = await db.PresentationFiles.FindAsync(fileId);
            if (file != null)
            {
                file.Status = status;
                // Installed is derived from the status, and reaching Installed also copies
                // RemoteHash into LocalHash.
                file.Installed = status == "Installed";
                if (status == "Installed")
                    file.LocalHash = file.RemoteHash;
                await db.SaveChangesAsync();
            }
        }
        catch (Exception ex)
        {
            // Database errors are logged and swallowed, so a download's result never depends on
            // the status write.
            _logger.LogWarning(ex, "Failed to update status for file {FileId}", fileId);
        }
    }
}

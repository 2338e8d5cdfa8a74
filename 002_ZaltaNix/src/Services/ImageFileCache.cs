using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

/// <summary>
/// The disk half of <see cref="ImageCacheService"/>: each remote image is downloaded once into a
/// file named after the hash of its URL and served from there afterwards. Loads no WPF type.
/// </summary>
internal sealed class ImageFileCache
{
    private const int PrefetchParallelism = 4;

    private readonly string _folder;
    private readonly Func<HttpClient> _http;
    private readonly ILogger _logger;
    /// <summary>Concurrent requests for one URL share a single download.</summary>
    private readonly ConcurrentDictionary<string, Lazy<Task<string?>>> _inFlight = new(StringComparer.Ordinal);

    public ImageFileCache(string folder, Func<HttpClient> http, ILogger logger)
    {
        _folder = folder;
        _http = http;
        _logger = logger;
    }

    public string PathFor(string url)
        => Path.Combine(_folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url))) + ".img");

    /// <summary>
    /// The local file holding the image, downloading it first when it is not on disk; null when the
    /// download fails (the next call tries again).
    /// </summary>
    public async Task<string?> GetFileAsync(string url, CancellationToken ct = default)
    {
        var path = PathFor(url);
        if (File.Exists(path))
            return path;

        var lazy = _inFlight.GetOrAdd(url, u => new Lazy<Task<string?>>(() => DownloadSharedAsync(u, path)));
        return await lazy.Value.WaitAsync(ct).ConfigureAwait(false);
    }

    /// <summary>Downloads the images not on disk yet; returns how many were stored.</summary>
    public async Task<int> PrefetchAsync(IEnumerable<string?> urls, CancellationToken ct = default)
    {
        var stored = 0;
        var missing = urls
            .Where(u => !string.IsNullOrWhiteSpace(u))
            .Select(u => u!)
            .Distinct(StringComparer.Ordinal)
            .Where(u => !File.Exists(PathFor(u)));
        await Parallel.ForEachAsync(
            missing,
            new ParallelOptions { MaxDegreeOfParallelism = PrefetchParallelism, CancellationToken = ct },
            async (url, token) =>
            {
                if (await GetFileAsync(url, token).ConfigureAwait(false) is not null)
                    Interlocked.Increment(ref stored);
            }).ConfigureAwait(false);
        return stored;
    }

    public void Delete(string url)
    {
        try
        {
            File.Delete(PathFor(url));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogDebug(ex, "Cached image file could not be deleted");
        }
    }

    public void Clear()
    {
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, recursive: true);
    }

    /// <summary>
    /// Not bound to one caller's token: the download is shared, so it runs to the end even when the
    /// caller that started it gives up.
    /// </summary>
    private async Task<string?> DownloadSharedAsync(string url, string path)
    {
        try
        {
            return await DownloadAsync(url, path).ConfigureAwait(false);
        }
        finally
        {
            _inFlight.TryRemove(url, out _);
        }
    }

    private async Task<string?> DownloadAsync(string url, string path)
    {
        var temp = path + "." + Guid.NewGuid().ToString("N") + ".part";
        try
        {
            using var response = await _http().GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogDebug("Image download {Url} returned {Status}", url, (int)response.StatusCode);
                return null;
            }

            Directory.CreateDirectory(_folder);
            await using (var file = File.Create(temp))
                await response.Content.CopyToAsync(file).ConfigureAwait(false);
            // Written under a temporary name and moved, so a reader never sees a half-written file.
            File.Move(temp, path, overwrite: true);
            return path;
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Image download {Url} failed", url);
            try { File.Delete(temp); } catch { /* ignore */ }
            return null;
        }
    }
}

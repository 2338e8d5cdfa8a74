using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.Logging;
using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

/// <summary>
/// Remote images (thumbnails, folder images, profile photos, scanned cards): downloaded once into
/// <c>Cache/images</c> under <see cref="ZaltaNixPaths.CacheFolder"/>, decoded at the width the
/// caller asks for, and the most recent decoded bitmaps kept in memory so a repeat paints at once.
/// </summary>
public sealed class ImageCacheService
{
    private const int MemoryCapacity = 400;

    private readonly ImageFileCache _files;
    private readonly ILogger<ImageCacheService> _logger;

    /// <summary>Least recently used first; the map points into the list by "width|url".</summary>
    private readonly LinkedList<(string Key, string Url, BitmapImage Image)> _order = new();
    private readonly Dictionary<string, LinkedListNode<(string Key, string Url, BitmapImage Image)>> _memory = new(StringComparer.Ordinal);
    private readonly object _gate = new();

    /// <summary>
    /// Raised when cached images were added by a prefetch, evicted or cleared, on whatever thread
    /// made the change.
    /// </summary>
    public event EventHandler? CacheGenerationChanged;

    public ImageCacheService(IHttpClientFactory httpClientFactory, ILogger<ImageCacheService> logger)
    {
        _logger = logger;
        _files = new ImageFileCache(
            Path.Combine(ZaltaNixPaths.CacheFolder, "images"),
            () => httpClientFactory.CreateClient("download"),
            logger);
    }

    public bool TryGetFromMemory(string url, int decodeWidth, out BitmapImage? bitmap)
    {
        lock (_gate)
        {
            if (_memory.TryGetValue(MemoryKey(url, decodeWidth), out var node))
            {
                _order.Remove(node);
                _order.AddLast(node);
                bitmap = node.Value.Image;
                return true;
            }
        }

        bitmap = null;
        return false;
    }

    /// <summary>
    /// The image decoded to <paramref name="decodeWidth"/> pixels wide (frozen, so any thread may use
    /// it); null when it cannot be downloaded or decoded.
    /// </summary>
    public async Task<BitmapImage?> GetDecodedBitmapAsync(string url, int decodeWidth, CancellationToken ct = default)
    {
        if (TryGetFromMemory(url, decodeWidth, out var cached))
            return cached;

        var path = await _files.GetFileAsync(url, ct).ConfigureAwait(false);
        if (path is null)
            return null;

        BitmapImage bitmap;
        try
        {
            var bytes = await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false);
            bitmap = DecodeFrozen(bytes, decodeWidth);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A file that is not a readable image is dropped, so the next request downloads it again.
            _logger.LogDebug(ex, "Cached image {Url} could not be decoded", url);
            _files.Delete(url);
            return null;
        }

        Remember(url, decodeWidth, bitmap);
        return bitmap;
    }

    /// <summary>Downloads the images not on disk yet; decoding waits until one is shown.</summary>
    public async Task PrefetchAsync(IEnumerable<string?> urls, CancellationToken ct = default)
    {
        var stored = await _files.PrefetchAsync(urls, ct).ConfigureAwait(false);
        if (stored > 0)
            CacheGenerationChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Forgets the image at every width, in memory and on disk, so it is fetched again.</summary>
    public void Evict(string url)
    {
        lock (_gate)
        {
            foreach (var node in _memory.Values.Where(n => n.Value.Url == url).ToList())
            {
                _memory.Remove(node.Value.Key);
                _order.Remove(node);
            }
        }

        _files.Delete(url);
        CacheGenerationChanged?.Invoke(this, EventArgs.Empty);
    }

    public void ClearAllCache()
    {
        lock (_gate)
        {
            _memory.Clear();
            _order.Clear();
        }

        _files.Clear();
        CacheGenerationChanged?.Invoke(this, EventArgs.Empty);
    }

    internal static BitmapImage DecodeFrozen(byte[] bytes, int decodeWidth)
    {
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        // OnLoad reads the whole stream now, so the stream is not needed afterwards.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = new MemoryStream(bytes, writable: false);
        if (decodeWidth > 0)
            bitmap.DecodePixelWidth = decodeWidth;
        bitmap.EndInit();
        bitmap.Freeze();
        return bitmap;
    }

    private void Remember(string url, int decodeWidth, BitmapImage bitmap)
    {
        var key = MemoryKey(url, decodeWidth);
        lock (_gate)
        {
            if (_memory.Remove(key, out var existing))
                _order.Remove(existing);
            _memory[key] = _order.AddLast((key, url, bitmap));
            while (_order.Count > MemoryCapacity)
            {
                _memory.Remove(_order.First!.Value.Key);
                _order.RemoveFirst();
            }
        }
    }

    private static string MemoryKey(string url, int decodeWidth) => decodeWidth + "|" + url;
}

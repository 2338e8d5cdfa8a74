using System.IO;
using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

/// <summary>
/// Rendered email-fragment thumbnails (PNG) on disk under <c>Cache/fragment-thumbs</c>, one file per
/// fragment version: the name carries the fragment's UpdatedAt, so an edited fragment misses and is
/// rendered again. Loads no WPF type.
/// </summary>
public sealed class EmailFragmentThumbnailCache
{
    private readonly string _folder;

    public EmailFragmentThumbnailCache()
        : this(Path.Combine(ZaltaNixPaths.CacheFolder, "fragment-thumbs"))
    {
    }

    internal EmailFragmentThumbnailCache(string folder) => _folder = folder;

    public byte[]? TryRead(int fragmentId, DateTime? updatedAt)
    {
        var path = PathFor(fragmentId, updatedAt);
        try
        {
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>Stores this version and drops the fragment's older ones.</summary>
    public void Write(int fragmentId, DateTime? updatedAt, byte[] png)
    {
        Directory.CreateDirectory(_folder);
        var path = PathFor(fragmentId, updatedAt);
        foreach (var old in Directory.EnumerateFiles(_folder, $"{fragmentId}-*.png"))
        {
            if (!string.Equals(old, path, StringComparison.OrdinalIgnoreCase))
                File.Delete(old);
        }

        var temp = path + "." + Guid.NewGuid().ToString("N") + ".part";
        File.WriteAllBytes(temp, png);
        File.Move(temp, path, overwrite: true);
    }

    public void ClearAll()
    {
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, recursive: true);
    }

    private string PathFor(int fragmentId, DateTime? updatedAt)
        => Path.Combine(_folder, $"{fragmentId}-{updatedAt?.ToUniversalTime().Ticks ?? 0}.png");
}

using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ZaltaNix.Helpers;

/// <summary>
/// Normalises on-disk images into one shape for upload: decodes the source at a fixed
/// pixel width and re-encodes it as JPEG, so every uploaded file goes through the same
/// decode + re-encode path.
/// </summary>
public static class ImageJpegHelper
{
    /// <summary>
    /// Default pixel width the source is decoded at. The height follows the source's
    /// aspect ratio.
    /// </summary>
    public const int DefaultMaxEdge = 1600;

    /// <summary>Default JPEG quality; the value passed in is clamped to [1, 100].</summary>
    public const int DefaultQuality = 85;

    /// <summary>
    /// Loads <paramref name="path"/>, decodes it at a pixel width of <paramref name="maxEdge"/>
    /// (aspect ratio preserved) and returns the JPEG-encoded bytes.
    /// </summary>
    public static byte[] LoadAsJpeg(string path, int maxEdge = DefaultMaxEdge, int quality = DefaultQuality)
    {
        // OnLoad caching reads the whole file during EndInit, so the source file is not held open
        // once this method returns.
        var bmp = new BitmapImage();
        bmp.BeginInit();
        bmp.UriSource = new Uri(path);
        bmp.CacheOption = BitmapCacheOption.OnLoad;
        // Only the width is fixed; a narrow source is decoded up to this width too, and a tall
        // portrait image can end up taller than maxEdge.
        bmp.DecodePixelWidth = maxEdge;
        bmp.EndInit();
        // Freezing makes the bitmap read-only and usable from threads other than the one that
        // decoded it.
        bmp.Freeze();

        var encoder = new JpegBitmapEncoder { QualityLevel = Math.Clamp(quality, 1, 100) };
        encoder.Frames.Add(BitmapFrame.Create(bmp));
        using var ms = new MemoryStream();
        encoder.Save(ms);
        return ms.ToArray();
    }
}

namespace ZaltaNix.Helpers;

using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

/// <summary>
/// Normalizes a user's avatar. Re-encodes any supported still image to JPEG,
/// scaled so the longest edge is at most <see cref="MaxLongEdge"/>.
/// </summary>
public static class ProfilePhotoJpeg
{
    /// <summary>Longest edge ceiling for the encoded avatar.</summary>
    public const int MaxLongEdge = 1600;

    /// <summary>JPEG quality (0–100).</summary>
    public const int Quality = 80;

    /// <summary>
    /// Default decode width used when rendering the avatar preview.
    /// </summary>
    public const int EditProfileDecodeWidth = 240;

    /// <summary>Encodes a decode stream to normalized JPEG bytes.</summary>
    public static byte[] Encode(Stream source)
    {
        ArgumentNullException.ThrowIfNull(source);

        // A non-seekable stream is buffered first, because the size peek and the decode each need
        // to rewind.
        if (source.CanSeek)
            return EncodeSeekable(source);

        using var copy = new MemoryStream();
        source.CopyTo(copy);
        copy.Position = 0;
        return EncodeSeekable(copy);
    }

    /// <summary>Encodes an in-memory image file (any supported codec) to normalized JPEG bytes.</summary>
    public static byte[] Encode(byte[] source)
    {
        ArgumentNullException.ThrowIfNull(source);
        using var ms = new MemoryStream(source, writable: false);
        return EncodeSeekable(ms);
    }

    /// <summary>Encodes an already-decoded source to normalized JPEG bytes.</summary>
    public static byte[] Encode(BitmapSource source)
    {
        ArgumentNullException.ThrowIfNull(source);

        BitmapSource scaled = Scale(source);
        JpegBitmapEncoder encoder = new()
        {
            QualityLevel = Quality,
        };
        encoder.Frames.Add(BitmapFrame.Create(scaled));

        using MemoryStream ms = new();
        encoder.Save(ms);
        return ms.ToArray();
    }

    private static byte[] EncodeSeekable(Stream source)
    {
        // Rewinding to the start taken here, not to zero, keeps any bytes before the image
        // untouched.
        long start = source.Position;
        (int width, int height) = TryPeekSize(source);
        source.Position = start;

        BitmapImage decoded = new();
        decoded.BeginInit();
        // OnLoad reads all pixels during EndInit, so the stream can be disposed by the caller
        // right after.
        decoded.CacheOption = BitmapCacheOption.OnLoad;
        decoded.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;

        // Decode downscaled: constrain the decoded width to MaxLongEdge when landscape,
        // or the height when portrait. Never upscale.
        // Decode-hint only — Scale() still finalizes the exact longest-edge cap before encoding.
        if (width >= height && width > MaxLongEdge)
        {
            decoded.DecodePixelWidth = MaxLongEdge;
        }
        else if (height > width && height > MaxLongEdge)
        {
            decoded.DecodePixelHeight = MaxLongEdge;
        }

        decoded.StreamSource = source;
        decoded.EndInit();
        decoded.Freeze();
        return Encode(decoded);
    }

    private static (int Width, int Height) TryPeekSize(Stream source)
    {
        long position = source.Position;
        try
        {
            // DelayCreation with OnDemand reads only the header for frame size, so large images
            // are not decoded twice.
            BitmapDecoder decoder = BitmapDecoder.Create(
                source,
                BitmapCreateOptions.IgnoreColorProfile | BitmapCreateOptions.DelayCreation,
                BitmapCacheOption.OnDemand);

            if (decoder.Frames.Count == 0)
                return (0, 0);

            BitmapFrame frame = decoder.Frames[0];
            return (frame.PixelWidth, frame.PixelHeight);
        }
        catch
        {
            return (0, 0);
        }
        finally
        {
            // Always restores the position, including after a failed peek, so the real decode
            // starts at the image data.
            source.Position = position;
        }
    }

    /// <summary>
    /// Returns <paramref name="source"/> uniformly scaled down so its longest edge is
    /// at most <see cref="MaxLongEdge"/> (never upscales).
    /// </summary>
    public static BitmapSource Scale(BitmapSource source)
    {
        ArgumentNullException.ThrowIfNull(source);

        int longEdge = Math.Max(source.PixelWidth, source.PixelHeight);
        // An image of size 0 is returned as is, so there is no division by zero. Example: 3200
        // long edge gives scale 0.5.
        if (longEdge <= MaxLongEdge || longEdge <= 0)
            return source;

        double scale = MaxLongEdge / (double)longEdge;
        TransformedBitmap scaled = new(source, new ScaleTransform(scale, scale));
        scaled.Freeze();
        return scaled;
    }

    /// <summary>
    /// Decodes normalized JPEG bytes into a frozen preview image.
    /// </summary>
    public static BitmapImage ToPreview(byte[] jpeg, int decodePixelWidth = EditProfileDecodeWidth)
    {
        ArgumentNullException.ThrowIfNull(jpeg);

        // A zero or negative width falls back to the 240 preview default instead of decoding at
        // full size.
        if (decodePixelWidth <= 0)
            decodePixelWidth = EditProfileDecodeWidth;

        BitmapImage image = new();
        using MemoryStream ms = new(jpeg, writable: false);
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
        image.DecodePixelWidth = decodePixelWidth;
        image.StreamSource = ms;
        image.EndInit();
        // Frozen so the image can be used from other threads, such as a background loader handing
        // it to the UI.
        image.Freeze();
        return image;
    }
}

// Stand-in for OpenCvSharp.WpfExtensions.BitmapSourceConverter (OpenCvSharp4.WpfExtensions is not served by NuGet here):
// Mat to BitmapSource for the 8-bit frames a camera gives.
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenCvSharp.WpfExtensions;

public static class BitmapSourceConverter
{
    /// <summary>
    /// Copies the pixels of an 8-bit Mat into a new BitmapSource at 96 dpi: one channel as Gray8, three (OpenCV's BGR
    /// order) as Bgr24, four as Bgra32.
    /// </summary>
    public static BitmapSource ToBitmapSource(this Mat src)
    {
        ArgumentNullException.ThrowIfNull(src);
        if (src.Depth() != MatType.CV_8U)
            throw new ArgumentException($"Only 8-bit Mats are converted, not {src.Type()}.", nameof(src));
        var format = src.Channels() switch
        {
            1 => PixelFormats.Gray8,
            3 => PixelFormats.Bgr24,
            4 => PixelFormats.Bgra32,
            var n => throw new ArgumentException($"Mats with {n} channels are not converted.", nameof(src)),
        };

        // A Mat that is a region of a larger one has gaps between its rows; a clone is contiguous, so its rows can be
        // read as one buffer.
        using var contiguous = src.IsContinuous() ? null : src.Clone();
        var mat = contiguous ?? src;
        var stride = (int)mat.Step();
        return BitmapSource.Create(mat.Width, mat.Height, 96, 96, format, null, mat.Data, stride * mat.Height, stride);
    }
}

using System.Runtime.InteropServices;
using OpenCvSharp;
using ZXing;
using ZXing.Common;
using ZXing.OneD;
using ZXing.QrCode;

namespace ZaltaNix.Helpers;

/// <summary>
/// Decode a barcode / QR from a still image or one grayscale frame.
/// 
/// Built on ZXing.Net directly. Frames are converted to grayscale and capped at
/// <see cref="MaxDecodeDimension" /> on the longest side before decoding; QR and
/// the 1D / 2D formats share one MultiFormatReader.
/// </summary>
public static class BarcodeStillDecoder
{
    /// <summary>
    /// Formats we try on every decode.
    /// </summary>
    public static readonly BarcodeFormat[] SupportedFormats =
    [
        BarcodeFormat.QR_CODE,
        BarcodeFormat.CODE_128,
        BarcodeFormat.CODE_39,
        BarcodeFormat.CODE_93,
        BarcodeFormat.UPC_A,
        BarcodeFormat.UPC_E,
        BarcodeFormat.EAN_13,
        BarcodeFormat.EAN_8,
        BarcodeFormat.ITF,
        BarcodeFormat.CODABAR,
        BarcodeFormat.RSS_14,
        BarcodeFormat.RSS_EXPANDED,
        BarcodeFormat.PDF_417,
        BarcodeFormat.DATA_MATRIX,
        BarcodeFormat.AZTEC,
        BarcodeFormat.MAXICODE
    ];

    /// <summary>
    /// Longest side we feed ZXing. 1600 keeps plenty of bar-pixels on a dense
    /// Code128 without paying the full cost of the decode pipeline on a
    /// 4000+ px capture.
    /// </summary>
    public const int MaxDecodeDimension = 1600;

    /// <summary>
    /// Encode a frame as JPEG — the format providers accept for barcode/QR still images.
    /// </summary>
    public static byte[] EncodeJpeg(Mat frame, int quality = 90)
    {
        ArgumentNullException.ThrowIfNull(frame);
        if (frame.Empty())
            throw new ArgumentException("Frame is empty.", nameof(frame));

        // Quality outside 1–100 is clamped instead of rejected.
        var encodeParams = new[] { (int)ImwriteFlags.JpegQuality, Math.Clamp(quality, 1, 100) };
        if (!Cv2.ImEncode(".jpg", frame, out var jpeg, encodeParams) || jpeg is null || jpeg.Length == 0)
            throw new InvalidOperationException("Failed to encode frame as JPEG.");

        return jpeg;
    }

    /// <summary>
    /// Decode a barcode from arbitrary image bytes (JPEG / PNG from a capture).
    /// Returns null when nothing decodes — callers then fall back to another frame or surface a user-facing error.
    /// </summary>
    public static Result? DecodeBarcode(byte[] imageBytes)
    {
        ArgumentNullException.ThrowIfNull(imageBytes);
        if (imageBytes.Length == 0)
            return null;

        try
        {
            // Undecodable bytes give an empty Mat and return null rather than throwing.
            using var mat = Cv2.ImDecode(imageBytes, ImreadModes.Color);
            if (mat.Empty())
                return null;

            return DecodeBarcode(mat);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Decode a barcode from a color or grayscale OpenCV frame.
    /// </summary>
    public static Result? DecodeBarcode(Mat colorOrGrayFrame)
    {
        ArgumentNullException.ThrowIfNull(colorOrGrayFrame);
        if (colorOrGrayFrame.Empty())
            return null;

        try
        {
            using var gray = new Mat();
            // Single-channel frames are copied as-is; anything else is assumed to be BGR, so
            // four-channel input would not convert.
            if (colorOrGrayFrame.Channels() == 1)
                colorOrGrayFrame.CopyTo(gray);
            else
                Cv2.CvtColor(colorOrGrayFrame, gray, ColorConversionCodes.BGR2GRAY);

            // Resize if needed so the longest side is ≤ MaxDecodeDimension. We
            // never upscale — upscaling doesn't add bar detail and just wastes
            // compute.
            Mat? resized = null;
            try
            {
                var src = gray;
                var width = gray.Width;
                var height = gray.Height;
                if (width <= 0 || height <= 0)
                    return null;

                var longestSide = Math.Max(width, height);
                if (longestSide > MaxDecodeDimension)
                {
                    // Example: a 4000×3000 frame scales by 0.4 to 1600×1200.
                    var scale = (double)MaxDecodeDimension / longestSide;
                    var newWidth = Math.Max(1, (int)Math.Round(width * scale));
                    var newHeight = Math.Max(1, (int)Math.Round(height * scale));

                    resized = new Mat();
                    Cv2.Resize(gray, resized, new Size(newWidth, newHeight),
                        0, 0, InterpolationFlags.Area);
                    src = resized;
                    width = newWidth;
                    height = newHeight;
                }

                // Copies width×height bytes as one block, assuming rows are contiguous with no
                // padding.
                var grayBytes = new byte[width * height];
                Marshal.Copy(src.Data, grayBytes, 0, grayBytes.Length);

                // Any exception from OpenCV or decoding returns null, so callers cannot tell a
                // failure from no barcode.
                return DecodeGray(grayBytes, width, height);
            }
            finally
            {
                resized?.Dispose();
            }
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Decode already-grayscale 8-bit pixels through an RGBLuminanceSource in Gray8 format.
    /// 
    /// The reader is configured with TryHarder + the hybrid binarizer, which
    /// handles uneven lighting and low-contrast prints.
    /// </summary>
    public static Result? DecodeGray(byte[] grayPixels, int width, int height)
    {
        ArgumentNullException.ThrowIfNull(grayPixels);

        if (width <= 0 || height <= 0)
            return null;
        // A buffer shorter than width×height returns null; extra trailing bytes are ignored.
        if (grayPixels.Length < width * height)
            return null;

        try
        {
            // A new reader is built per call, so nothing is shared between concurrent decodes.
            var reader = new MultiFormatReader
            {
                Hints = new Dictionary<DecodeHintType, object?>
                {
                    { DecodeHintType.TRY_HARDER, true },
                    { DecodeHintType.POSSIBLE_FORMATS, SupportedFormats.ToList() }
                }
            };

            var luminanceSource =
                new RGBLuminanceSource(grayPixels, width, height, RGBLuminanceSource.BitmapFormat.Gray8);
            BinaryBitmap binaryBitmap = new BinaryBitmap(new HybridBinarizer(luminanceSource));

            return reader.decode(binaryBitmap);
        }
        catch
        {
            return null;
        }
    }
}

using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZaltaNix.Services;

/// <summary>
/// Captures screenshots of the application window.
/// Stores the last capture for retrieval by a later consumer.
/// </summary>
public static class ScreenCaptureService
{
    private static byte[]? _pendingPng;

    /// <summary>
    /// Render a window to PNG and store for pickup.
    /// Pass the Library window (or null for MainWindow) to capture.
    /// </summary>
    public static void CaptureWindow(Window? window = null)
    {
        window ??= System.Windows.Application.Current.MainWindow;
        // A window that hasn't been laid out has zero size and can't be rendered, so nothing is
        // captured and any earlier capture stays pending.
        if (window is null || window.ActualWidth <= 0 || window.ActualHeight <= 0)
            return;

        try
        {
            // Device-independent sizes are truncated to whole pixels at 96 DPI, e.g. 1024.6 wide
            // becomes 1024.
            int width = (int)Math.Max(1d, window.ActualWidth);
            int height = (int)Math.Max(1d, window.ActualHeight);

            // Rendering at 96 DPI keeps the output at one pixel per WPF unit, without scaling for
            // the monitor's DPI.
            var renderBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            renderBitmap.Render(window);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderBitmap));

            using var ms = new MemoryStream();
            encoder.Save(ms);
            _pendingPng = ms.ToArray();
        }
        catch
        {
            // A failed capture discards the earlier pending image rather than leaving a stale one.
            _pendingPng = null;
        }
    }

    /// <summary>Returns the last captured PNG and clears it.</summary>
    public static byte[]? ConsumeScreenshot()
    {
        // The read and the clear aren't atomic, and the field isn't locked, so calls are expected
        // on a single thread.
        var data = _pendingPng;
        _pendingPng = null;
        return data;
    }
}

/*
 * Shows a live camera preview and, on Capture, turns the latest frame into JPEG bytes; the opener
 * reads these from JpegBytes after a true dialog result. The preview session is created on load.
 * It is disposed either when starting it fails or when the window closes.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using ZaltaNix.Services;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using OpenCvSharp;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Settings;

public sealed partial class ProfilePhotoCaptureWindow : FluentWindow
{
    public byte[]? JpegBytes { get; private set; }

    private CameraPreviewSession? _camera;

    public ProfilePhotoCaptureWindow()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Closed += OnClosed;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        var camera = new CameraPreviewSession(Dispatcher, OnPreviewFrame, 20);
        _camera = camera;
        // If the window closed during StartAsync, OnClosed has already disposed and cleared
        // _camera, so the mismatch check skips the failure handling below.
        if (await camera.StartAsync(0, 1280, 720) || _camera != camera)
            return;

        UnavailablePanel.Visibility = Visibility.Visible;
        CaptureButton.IsEnabled = false;
        await _camera.DisposeAsync();
        _camera = null;
    }

    private async void OnClosed(object? sender, EventArgs e)
    {
        if (_camera == null)
            return;

        await _camera.DisposeAsync();
        _camera = null;
    }

    private void OnPreviewFrame(BitmapSource bitmapSource)
    {
        Preview.Source = bitmapSource;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        JpegBytes = null;
        DialogResult = false;
        Close();
    }

    private void Capture_Click(object sender, RoutedEventArgs e)
    {
        // The cloned frame is disposed by the using declaration when the method ends.
        using var frame = _camera?.TryCloneLatestFrame();
        if (frame == null || frame.Empty())
            return;

        // A failed encode leaves the window open with no result set.
        if (!Cv2.ImEncode(".jpg", frame, out var jpeg, [(int)ImwriteFlags.JpegQuality, ProfilePhotoJpeg.Quality]))
            return;

        // Large native frames are re-encoded down to a profile-photo size.
        JpegBytes = Math.Max(frame.Width, frame.Height) <= ProfilePhotoJpeg.MaxLongEdge
            ? jpeg
            : ProfilePhotoJpeg.Encode(jpeg);

        DialogResult = true;
        Close();
    }
}

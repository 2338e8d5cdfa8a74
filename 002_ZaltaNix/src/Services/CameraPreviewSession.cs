using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using OpenCvSharp;
using OpenCvSharp.WpfExtensions;

using Mat = OpenCvSharp.Mat;

namespace ZaltaNix.Services;

/// <summary>
/// Live-stream counterpart to <c>IWebcamService.CaptureFrame()</c>. Owns a background read loop
/// that runs entirely off the UI thread (per project TPL policy), pushes each frame to the
/// UI via a <c>BitmapSource</c> through <see cref="Dispatcher.InvokeAsync(Action)"/>, and keeps a
/// thread-safe clone of the latest native <see cref="Mat"/> for the existing decode path.
/// </summary>
/// <remarks>
/// While a preview frame is still being marshalled to the UI, further frames only refresh the
/// latest native frame and are not pushed to the UI.
/// </remarks>
public sealed class CameraPreviewSession : IAsyncDisposable
{
    /// <summary>Default UI preview rate (conservative vs. 30fps native).</summary>
    public const int DefaultTargetFps = 20;

    private readonly Dispatcher _dispatcher;
    private readonly Action<BitmapSource> _onPreviewFrame;
    private readonly int _frameIntervalMs;
    private VideoCapture? _capture;
    private CancellationTokenSource? _previewCts;
    private Task? _previewTask;
    private Mat? _latestFrame;
    private readonly object _frameLock = new();
    private bool _disposed;
    /// <summary>
    /// 1 while a frame is queued on the dispatcher, 0 otherwise; swapped with Interlocked because
    /// the loop thread and UI thread both write it.
    /// </summary>
    private int _previewUiBusy;

    /// <summary>
    /// True while the background read loop is alive — i.e. <see cref="StartAsync"/> succeeded
    /// and <see cref="StopAsync"/> hasn't been called. Use this to short-circuit redundant
    /// start calls when the caller (page OnNavigatedTo / Unloaded) re-enters before prior teardown
    /// has fully unwound.
    /// </summary>
    public bool IsOpen
    {
        get
        {
            // Both conditions are needed: StopAsync cancels before it disposes the capture, so the
            // device can still report open while shutting down.
            return _capture?.IsOpened() == true && _previewCts is { IsCancellationRequested: false };
        }
    }

    /// <param name="dispatcher">Must be the WPF UI thread dispatcher; the read loop marshals
    /// each composed BitmapSource through this.
    /// </param>
    /// <param name="onPreviewFrame">Invoked on the UI thread with the latest preview source.</param>
    /// <param name="targetFps">Requested UI marshal rate; clamped to 1–60.</param>
    public CameraPreviewSession(Dispatcher dispatcher, Action<BitmapSource> onPreviewFrame, int targetFps = DefaultTargetFps)
    {
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        _onPreviewFrame = onPreviewFrame ?? throw new ArgumentNullException(nameof(onPreviewFrame));
        var clamped = Math.Clamp(targetFps, 1, 60);
        // Clamping to 1–60 keeps the interval between 16 ms and 1000 ms; the default 20 fps gives
        // 50 ms. Max guards against an interval of zero.
        _frameIntervalMs = Math.Max(1, 1000 / clamped);
    }

    /// <summary>Open device <paramref name="deviceIndex"/> + start the background UI sync loop.</summary>
    /// <param name="deviceIndex">0-based camera index (default 0).</param>
    /// <param name="width">Desired capture width; under-delivery is fine — frames downsample for UI.</param>
    /// <param name="height">Desired capture height; under-delivery is fine.</param>
    /// <returns><c>true</c> if the device opened and the loop is spinning; <c>false</c> if the device is busy/unsupported.</returns>
    public async Task<bool> StartAsync(int deviceIndex = 0, int width = 1280, int height = 720)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Idempotent restart — defends against the Unloaded/OnNavigatedTo race on the page where
        // the previous session may not have been torn down yet.
        await StopAsync().ConfigureAwait(true);

        try
        {
            _capture = new VideoCapture(deviceIndex, VideoCaptureAPIs.ANY);
            if (!_capture.IsOpened())
            {
                _capture.Dispose();
                _capture = null;
                return false;
            }

            // Prefer a modest preview resolution on the device itself to reduce per-frame clone cost.
            _capture.Set(VideoCaptureProperties.FrameWidth, width);
            _capture.Set(VideoCaptureProperties.FrameHeight, height);

            _previewCts = new CancellationTokenSource();
            var ct = _previewCts.Token;
            // The token is captured in a local so the loop keeps observing this session's token
            // even after _previewCts is replaced or nulled.
            _previewTask = Task.Run(() => PreviewLoopAsync(ct), ct);
            return true;
        }
        catch
        {
            // Best-effort cleanup if initialisation partially failed.
            await StopAsync().ConfigureAwait(true);
            return false;
        }
    }

    /// <summary>
    /// Stop the loop and release the capture handle. Safe to call multiple times — the second call
    /// is a no-op since the CTS and the device are already null.
    /// </summary>
    public async Task StopAsync()
    {
        _previewCts?.Cancel();
        var loop = _previewTask;
        _previewTask = null;
        if (loop is not null)
        {
            try
            {
                // Bounded wait so a blocked native Read cannot hang shutdown; after the timeout
                // the capture is disposed once the abandoned loop has exited.
                await loop.WaitAsync(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
            }
            catch
            {
                // Loop is wedged inside a long native Read() — give up cleanly so the caller
                // can still release the camera later. The abandoned loop will exit on its next
                // IsCancellationRequested check or when Read() returns.
                var abandonedCapture = _capture;
                _capture = null;
                _ = loop.ContinueWith(_ => abandonedCapture?.Dispose(), TaskScheduler.Default);
            }
        }

        _previewCts?.Dispose();
        _previewCts = null;
        _capture?.Dispose();
        _capture = null;
        // Reset so a UI callback lost during shutdown cannot leave the next session permanently
        // skipping frames.
        Interlocked.Exchange(ref _previewUiBusy, 0);

        DisposeLatestFrame();
    }

    /// <summary>
    /// Called from the capture page's decode tick — returns a thread-safe <c>Mat</c>
    /// clone of the latest frame, or <c>null</c> if none has been captured yet.
    /// Caller owns the returned <c>Mat</c> and MUST <see cref="IDisposable.Dispose"/>.
    /// </summary>
    public Mat? TryCloneLatestFrame()
    {
        lock (_frameLock)
        {
            // An allocated but never-filled Mat is reported the same as no frame.
            if (_latestFrame is null || _latestFrame.Empty())
            {
                return null;
            }

            // Mat.Clone is the sanctioned memcpy path for OpenCvSharp; explicit so reviewers
            // can spot the per-decode-tick frame copy without digging.
            try
            {
                return _latestFrame.Clone();
            }
            catch
            {
                // Return null, matching the existing "no frame available" contract.
                return null;
            }
        }
    }

    private async Task PreviewLoopAsync(CancellationToken ct)
    {
        using var frame = new Mat();

        while (!ct.IsCancellationRequested)
        {
            // Read into a local because StopAsync may null the field concurrently.
            var cap = _capture;
            if (cap is null || !cap.IsOpened())
                break;

            if (!cap.Read(frame) || frame.Empty())
            {
                try
                {
                    // Back off on a failed or empty read instead of spinning the CPU.
                    await Task.Delay(_frameIntervalMs, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                continue;
            }

            lock (_frameLock)
            {
                // The latest frame is refreshed under the lock on every read, even when the UI
                // push is skipped, so decoding sees the newest image.
                _latestFrame ??= new Mat();
                // CopyTo reuses the same buffer; the loop's frame Mat is overwritten by the next
                // Read.
                frame.CopyTo(_latestFrame);
            }

            // Claims the UI slot only if free, so at most one frame is queued on the dispatcher at
            // a time.
            if (Interlocked.CompareExchange(ref _previewUiBusy, 1, 0) != 0)
            {
                // The previous preview frame is still being handed to the UI; skip this one.
                try
                {
                    await Task.Delay(_frameIntervalMs, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                continue;
            }

            try
            {
                // Awaiting the dispatcher call means frame is not overwritten by the next Read
                // while the UI converts it.
                await _dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        var source = frame.ToBitmapSource();
                        // Freezing makes the bitmap usable from threads other than the one that
                        // created it.
                        source.Freeze();
                        _onPreviewFrame(source);
                    }
                    catch
                    {
                        // Defensive only — Mat conversion should not fail in practice.
                    }
                    finally
                    {
                        // Released in finally so a failing conversion or callback does not block
                        // later frames.
                        Interlocked.Exchange(ref _previewUiBusy, 0);
                    }
                });
            }
            catch (OperationCanceledException)
            {
                Interlocked.Exchange(ref _previewUiBusy, 0);
                return;
            }
            catch
            {
                // Dispatcher shutting down — continue until StopAsync cancels us.
                Interlocked.Exchange(ref _previewUiBusy, 0);
            }

            try
            {
                await Task.Delay(_frameIntervalMs, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    private void DisposeLatestFrame()
    {
        lock (_frameLock)
        {
            _latestFrame?.Dispose();
            _latestFrame = null;
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed)
            return;

        // Set before stopping so a concurrent StartAsync throws instead of reopening the device.
        _disposed = true;
        await StopAsync().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }
}

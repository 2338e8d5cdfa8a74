using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ZaltaNix.Helpers;

/// <summary>
/// Pixel-scaled, eased mouse-wheel scrolling for the presentation library list.
///
/// A wheel delta is scaled to <see cref="NotchPixels"/> per <see cref="NotchDelta"/> and
/// capped per step. Whole notches animate with a cubic ease over <see cref="DurationMs"/>;
/// finer input (trackpads) scrolls immediately.
/// </summary>
public static class LibraryPixelScroll
{
    public const double NotchPixels = 48d;

    public const double NotchDelta = 120d;

    /// <summary>Length of the eased scroll animation for one notch.</summary>
    public const int DurationMs = 150;

    /// <summary>
    /// Scales one wheel notch into a pixel delta, capped at <paramref name="maxPx"/>
    /// so a coalesced or high-resolution wheel cannot launch a distance animation.
    /// Pure and order-preserving: a larger magnitude always yields a larger step.
    /// </summary>
    public static double ScaleWheelDelta(int delta, double notchPx, double maxPx)
    {
        // Non-positive limits disable scrolling instead of inverting or clamping with a reversed
        // range.
        if (delta == 0 || notchPx <= 0 || maxPx <= 0)
        {
            return 0;
        }

        // Example: delta 240 at 48 px per notch gives 96 px, then clamped to maxPx; a trackpad
        // delta of 30 gives 12 px.
        var scaled = notchPx * (delta / NotchDelta);
        return Math.Clamp(scaled, -maxPx, maxPx);
    }

    /// <summary>Whether <paramref name="delta"/> is a real notch rather than fine input.</summary>
    public static bool IsNotchDelta(int delta) => Math.Abs(delta) >= NotchDelta;

    /// <summary>
    /// Attaches pixel-scaled, eased wheel scrolling to a virtualizing list.
    /// Dispose to detach. The host panel is re-resolved lazily because
    /// virtualization may realize and recycle it after attach.
    /// </summary>
    public static IDisposable Attach(ListBox list, double maxStep)
    {
        ArgumentNullException.ThrowIfNull(list);
        return new Session(list, maxStep);
    }

    private sealed class Session : IDisposable
    {
        private readonly ListBox _list;
        private readonly double _maxStep;

        private IScrollInfo? _host;
        private double _from;
        private double _to;
        private long _startTicks;
        private bool _hooked;
        private bool _disposed;

        public Session(ListBox list, double maxStep)
        {
            _list = list;
            _maxStep = maxStep;
            // Preview is used so this handler runs before the ListBox's own ScrollViewer handles
            // the wheel.
            _list.PreviewMouseWheel += OnWheel;
            _list.Loaded += OnListLoaded;
            // The panel may not exist yet; OnListLoaded and OnWheel retry the lookup.
            CacheHostAndReturn();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _list.PreviewMouseWheel -= OnWheel;
            _list.Loaded -= OnListLoaded;
            Unhook();
            _host = null;
        }

        private void OnListLoaded(object sender, RoutedEventArgs e)
        {
            CacheHostAndReturn();
        }

        private IScrollInfo? CacheHostAndReturn()
            => _host = VisualTreeHelpers.FindVisualChild<VirtualizingPanel>(_list) as IScrollInfo;

        private void OnWheel(object sender, MouseWheelEventArgs e)
        {
            if ((_host ?? CacheHostAndReturn()) is not { } host)
            {
                return;
            }

            var step = ScaleWheelDelta(e.Delta, NotchPixels, _maxStep);
            if (step == 0)
            {
                return;
            }

            // Marking handled stops the default line-based scroll from also moving the list.
            e.Handled = true;

            // Positive wheel delta means scrolling up, which lowers the vertical offset.
            var dir = -step;
            var @base = host.VerticalOffset;
            var notch = IsNotchDelta(e.Delta);
            // While an animation runs, a new notch adds onto the pending target rather than the
            // current offset, so quick notches accumulate.
            var target = notch && _hooked ? _to + dir : @base + dir;
            target = ClampOffset(host, target);

            // Fine (non-notch) input scrolls immediately and cancels any running animation;
            // whole notches take the eased animation below.
            if (!notch)
            {
                Unhook();
                host.SetVerticalOffset(target);
                return;
            }

            // A new animation always starts from the live offset, so retargeting mid-flight does
            // not jump back.
            _from = @base;
            _to = target;
            // TickCount64 keeps counting monotonically and does not wrap like the 32-bit
            // TickCount.
            _startTicks = Environment.TickCount64;
            Hook();
        }

        private void Hook()
        {
            if (_hooked)
            {
                return;
            }

            CompositionTarget.Rendering += OnRendering;
            _hooked = true;
        }

        private void Unhook()
        {
            if (!_hooked)
            {
                return;
            }

            CompositionTarget.Rendering -= OnRendering;
            _hooked = false;
        }

        private void OnRendering(object? sender, EventArgs e)
        {
            if (_host is null || _disposed)
            {
                Unhook();
                return;
            }

            var elapsedMs = Environment.TickCount64 - _startTicks;
            // Example: 75 ms into 150 ms gives t = 0.5, u = 0.5, ease = 0.875, so the list is
            // already 87.5% of the way.
            var t = Math.Clamp(elapsedMs / (double)DurationMs, 0d, 1d);
            var u = 1d - t;
            var ease = 1d - (u * u * u);

            _host.SetVerticalOffset(_from + ((_to - _from) * ease));

            // Unhooking at the end stops per-frame work once the list is at its target.
            if (t >= 1d)
            {
                Unhook();
            }
        }

        private static double ClampOffset(IScrollInfo info, double offset)
        {
            // If the content is shorter than the viewport the maximum offset is 0, not negative.
            var max = Math.Max(0d, info.ExtentHeight - info.ViewportHeight);

            if (offset < 0d)
            {
                return 0d;
            }

            return offset > max ? max : offset;
        }
    }
}

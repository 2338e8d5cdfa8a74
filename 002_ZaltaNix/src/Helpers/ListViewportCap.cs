using System;
using System.Windows;

namespace ZaltaNix.Helpers;

/// <summary>
/// Keeps a card-row <c>ListBox</c> inside the window instead of letting its rows
/// spill off the bottom, by capping the list's <c>MaxHeight</c> at its host's
/// current height.
/// </summary>
public static class ListViewportCap
{
    /// <summary>
    /// Host heights at or below this are treated as layout churn, not the viewport.
    /// </summary>
    public const double MinSaneHostHeight = 80d;

    /// <summary>
    /// Host heights at or above this are treated as "not yet measured".
    /// </summary>
    public const double MaxSaneHostHeight = 4000d;

    /// <summary>
    /// The smallest fallback cap, used only while there is no sane height to read.
    /// </summary>
    public const double FallbackMinHeight = 200d;

    /// <summary>
    /// Height subtracted from the window's height when computing the fallback cap.
    /// </summary>
    public const double FallbackChrome = 220d;

    /// <summary>
    /// The single authority for the cap's value: the host's height when sane, else the
    /// previously applied cap, else the window height minus <see cref="FallbackChrome"/>
    /// (at least <see cref="FallbackMinHeight"/>).
    /// </summary>
    /// <param name="hostHeight">The host's own <c>ActualHeight</c>.</param>
    /// <param name="windowHeight">The window's <c>ActualHeight</c>, used for the fallback.</param>
    /// <param name="priorCap">The cap last applied, so a bad measurement can repeat the last good one rather than guess.</param>
    public static double ResolveCap(double hostHeight, double windowHeight, double priorCap)
    {
        // Both bounds exclusive: a host of exactly 80 or 4000 falls back.
        if (hostHeight > MinSaneHostHeight && hostHeight < MaxSaneHostHeight)
        {
            return hostHeight;
        }

        // A bad reading repeats the last cap instead of snapping to a guess.
        if (priorCap > 0)
        {
            return priorCap;
        }

        // Example: a 900 px window gives 680; a 300 px or unmeasured window gives the 200 floor.
        return Math.Max(FallbackMinHeight, windowHeight - FallbackChrome);
    }

    /// <summary>
    /// Sets <paramref name="list"/>'s <c>MaxHeight</c> to the resolved cap when it differs
    /// by more than half a pixel, and records the cap in <paramref name="priorCap"/>.
    /// </summary>
    public static void Apply(FrameworkElement list, double hostHeight, double windowHeight, ref double priorCap)
    {
        ArgumentNullException.ThrowIfNull(list);

        var cap = ResolveCap(hostHeight, windowHeight, priorCap);
        if (cap <= 0)
        {
            return;
        }

        // Recorded before the change check, so the prior cap always reflects the latest resolved
        // value.
        priorCap = cap;
        // MaxHeight defaults to infinity, not NaN; the half-pixel tolerance avoids relayout from
        // sub-pixel jitter.
        if (double.IsNaN(list.MaxHeight) || Math.Abs(list.MaxHeight - cap) > 0.5)
        {
            list.MaxHeight = cap;
        }
    }

    /// <summary>
    /// Caps the list once on attach and again on every host <c>SizeChanged</c>, and reports
    /// the host's width to <paramref name="onWidthChanged"/>.
    /// </summary>
    /// <returns>A session; dispose it to stop listening.</returns>
    public static IDisposable Attach(FrameworkElement owner, FrameworkElement host, FrameworkElement list, Action<double>? onWidthChanged = null)
    {
        ArgumentNullException.ThrowIfNull(owner);
        ArgumentNullException.ThrowIfNull(host);
        ArgumentNullException.ThrowIfNull(list);
        return new Session(owner, host, list, onWidthChanged);
    }

    /// <summary>
    /// Caps the list at its host's height as the host's height changes, and forwards
    /// width changes to the optional callback.
    /// </summary>
    private sealed class Session : IDisposable
    {
        private readonly FrameworkElement _owner;
        private readonly FrameworkElement _host;
        private readonly FrameworkElement _list;
        private readonly Action<double>? _onWidthChanged;
        private double _priorCap;
        private bool _disposed;

        public Session(FrameworkElement owner, FrameworkElement host, FrameworkElement list, Action<double>? onWidthChanged)
        {
            _owner = owner;
            _host = host;
            _list = list;
            _onWidthChanged = onWidthChanged;
            _host.SizeChanged += OnHostSizeChanged;
            Cap();
            // Width is reported on attach because SizeChanged will not fire until the host
            // resizes.
            var width = _host.ActualWidth;
            if (width > 0)
            {
                _onWidthChanged?.Invoke(width);
            }
        }

        private void OnHostSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            // Also re-caps on a width-only change while no cap has been applied yet.
            if (e.HeightChanged || _priorCap <= 0d)
            {
                Cap();
            }

            if (e.WidthChanged && e.NewSize.Width > 0d)
            {
                _onWidthChanged?.Invoke(e.NewSize.Width);
            }
        }

        private void Cap()
        {
            // Window is 0 when the owner is not in a window yet, which yields the 200 floor.
            var windowHeight = Window.GetWindow(_owner)?.ActualHeight ?? 0;
            Apply(_list, _host.ActualHeight, windowHeight, ref _priorCap);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _host.SizeChanged -= OnHostSizeChanged;
        }
    }
}

using System.Windows;

namespace ZaltaNix.Helpers;

/// <summary>
/// Native host (PDF/Office process) slot on the shell content frame.
/// - Maximized: flush to the frame so the document fills the screen edge-to-edge (no gap).
/// - Restored: inset from the left, right, and bottom edges so resize grips stay reachable.
/// </summary>
public static class NativeHostResizeInset
{
    /// <summary>6 device-independent pixels on left, right, and bottom only — not the top.</summary>
    public const double RestoredDip = 6;

    /// <summary>
    /// Restored-window size and minimum size, in device-independent pixels.
    /// </summary>
    public const double RestoreWidth = 1280;
    public const double RestoreHeight = 800;
    public const double RestoreMinWidth = 640;
    public const double RestoreMinHeight = 480;

    /// <summary>Maximized: no inset — host matches the shell content frame exactly.</summary>
    public static readonly Thickness Maximized = new(0);

    /// <summary>Restored/normal: 6 DIP inset (see type remarks).</summary>
    public static readonly Thickness Restored = new(RestoredDip, 0, RestoredDip, RestoredDip);

    /// <summary>
    /// Any state other than Maximized, including Minimized, gets the restored inset.
    /// </summary>
    public static Thickness ForWindowState(WindowState state) =>
        state == WindowState.Maximized ? Maximized : Restored;

    /// <summary>
    /// Applies the margin once now and on every state change; the handlers detach on Closed so the
    /// window does not keep host alive.
    /// </summary>
    public static void Bind(Window window, FrameworkElement host)
    {
        void Apply() => host.Margin = ForWindowState(window.WindowState);

        void OnStateChanged(object? sender, EventArgs e) => Apply();

        void OnClosed(object? sender, EventArgs e)
        {
            window.StateChanged -= OnStateChanged;
            window.Closed -= OnClosed;
        }

        window.StateChanged += OnStateChanged;
        window.Closed += OnClosed;
        Apply();
    }
}

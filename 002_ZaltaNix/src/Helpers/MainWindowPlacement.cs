using System;
using System.Windows;
using ZaltaNix.Contracts;

namespace ZaltaNix.Helpers;

/// <summary>
/// Persists the main window's size and position across launches, backed by the app's
/// settings service.
/// </summary>
/// <remarks>
/// Without a saved placement the window opens maximized. While maximized or minimized the
/// window's <c>RestoreBounds</c> are saved, and the maximized flag is persisted alongside
/// them, so a maximized window reopens maximized while the stored rectangle stays the
/// windowed one.
/// </remarks>
public static class MainWindowPlacement
{
    private const double MinVisibleEdge = 50d;

    /// <summary>
    /// Applies the saved placement to a window that has not yet been shown. Returns the
    /// effective window state so the caller can seed its restore-state tracking.
    /// </summary>
    public static WindowState Restore(Window window, ISettingsService settings)
    {
        // The flag is written last on save, so width and position values exist whenever this is
        // true.
        if (!settings.GetValue<bool>("main_window_has_placement", false))
        {
            // No saved placement yet: open maximized.
            window.WindowState = WindowState.Maximized;
            return WindowState.Maximized;
        }

        // Saved sizes below the window's minimum are raised to it, so a changed minimum cannot be
        // undercut.
        var width = Math.Max(window.MinWidth, settings.GetValue<double>("main_window_width", window.Width));
        var height = Math.Max(window.MinHeight, settings.GetValue<double>("main_window_height", window.Height));
        var left = settings.GetValue<double>("main_window_left", window.Left);
        var top = settings.GetValue<double>("main_window_top", window.Top);
        var maximized = settings.GetValue<bool>("main_window_maximized", false);

        (left, top) = ClampToVirtualScreen(left, top, width, height);
        // Manual is needed or WPF ignores Left and Top and uses the default start position.
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Width = width;
        window.Height = height;
        window.Left = left;
        window.Top = top;
        // Size and position are set before maximizing so RestoreBounds holds the saved windowed
        // rectangle.
        window.WindowState = maximized ? WindowState.Maximized : WindowState.Normal;
        return window.WindowState;
    }

    /// <summary>
    /// Persists the window's bounds: its own left/top/width/height while in the normal
    /// state, its <see cref="Window.RestoreBounds"/> otherwise. Bounds below the window's
    /// minimum size are not saved. The window counts as maximized when either the current
    /// state or <paramref name="lastNonMinimizedState"/> is maximized.
    /// </summary>
    public static void Save(Window window, ISettingsService settings, WindowState lastNonMinimizedState)
    {
        var geometry = window.WindowState == WindowState.Normal
            ? new Rect(window.Left, window.Top, window.Width, window.Height)
            : window.RestoreBounds;

        // A minimized window can report tiny or empty bounds; skipping keeps the last good
        // placement.
        if (geometry.Width < window.MinWidth || geometry.Height < window.MinHeight)
        {
            return;
        }

        // The last non-minimized state lets a window closed while minimized from maximized reopen
        // maximized.
        var maximized = lastNonMinimizedState == WindowState.Maximized || window.WindowState == WindowState.Maximized;
        settings.SetValueAsync("main_window_width", geometry.Width);
        settings.SetValueAsync("main_window_height", geometry.Height);
        settings.SetValueAsync("main_window_left", geometry.Left);
        settings.SetValueAsync("main_window_top", geometry.Top);
        settings.SetValueAsync("main_window_maximized", maximized);
        settings.SetValueAsync("main_window_has_placement", true);

        // Write the pending values out now.
        settings.FlushPending();
    }

    /// <summary>
    /// Re-centres the window on the virtual screen along any axis where less than
    /// <see cref="MinVisibleEdge"/> pixels of it would remain visible.
    /// </summary>
    private static (double Left, double Top) ClampToVirtualScreen(double left, double top, double width, double height)
    {
        double screenLeft = SystemParameters.VirtualScreenLeft;
        double screenTop = SystemParameters.VirtualScreenTop;
        double screenWidth = SystemParameters.VirtualScreenWidth;
        double screenHeight = SystemParameters.VirtualScreenHeight;
        double screenRight = screenLeft + screenWidth;
        double screenBottom = screenTop + screenHeight;

        // Example: on a 1920 px screen a window at left 1900 shows under 50 px, so it is centred
        // at (1920 - width) / 2.
        if (left + width < screenLeft + MinVisibleEdge || left > screenRight - MinVisibleEdge)
        {
            left = screenLeft + ((screenWidth - width) / 2d);
        }

        if (top + height < screenTop + MinVisibleEdge || top > screenBottom - MinVisibleEdge)
        {
            // A window taller than the screen centres to a negative top relative to the screen.
            top = screenTop + ((screenHeight - height) / 2d);
        }

        return (left, top);
    }
}

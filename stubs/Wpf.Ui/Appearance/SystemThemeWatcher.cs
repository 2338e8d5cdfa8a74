// Stand-in for WPF-UI (not served by NuGet here): follows Windows theme changes for watched windows by
// re-applying the system theme when Windows broadcasts a colour-setting change.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Appearance;

public static class SystemThemeWatcher
{
    private const int WmSettingChange = 0x001A;
    private const int WmThemeChanged = 0x031A;

    private static readonly Dictionary<Window, (HwndSource? Source, WindowBackdropType Backdrop, bool UpdateAccents)> Watched = new();

    /// <summary>Watches <paramref name="window"/>; watching it again only updates the backdrop and accent flag.</summary>
    public static void Watch(
        Window? window,
        WindowBackdropType backdrop = WindowBackdropType.Mica,
        bool updateAccent = true)
    {
        if (window is null)
            return;

        if (Watched.TryGetValue(window, out var entry))
        {
            Watched[window] = (entry.Source, backdrop, updateAccent);
            return;
        }

        Watched[window] = (null, backdrop, updateAccent);
        window.Closed += OnClosed;
        var handle = new WindowInteropHelper(window).Handle;
        if (handle == IntPtr.Zero)
            window.SourceInitialized += OnSourceInitialized;
        else
            Hook(window, handle);
    }

    /// <summary>Stops watching <paramref name="window"/>; throws when it is not watched.</summary>
    public static void UnWatch(Window? window)
    {
        if (window is null)
            return;
        if (!Watched.Remove(window, out var entry))
            throw new InvalidOperationException("The window is not being watched.");

        window.Closed -= OnClosed;
        window.SourceInitialized -= OnSourceInitialized;
        entry.Source?.RemoveHook(WndProc);
    }

    private static void OnSourceInitialized(object? sender, EventArgs e)
    {
        if (sender is not Window window)
            return;
        window.SourceInitialized -= OnSourceInitialized;
        Hook(window, new WindowInteropHelper(window).Handle);
    }

    private static void OnClosed(object? sender, EventArgs e)
    {
        if (sender is Window window && Watched.ContainsKey(window))
            UnWatch(window);
    }

    private static void Hook(Window window, IntPtr handle)
    {
        var source = HwndSource.FromHwnd(handle);
        source?.AddHook(WndProc);
        var entry = Watched[window];
        Watched[window] = (source, entry.Backdrop, entry.UpdateAccents);
    }

    private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // Windows names the changed setting "ImmersiveColorSet" when the app theme or accent changes.
        var themeChanged = msg == WmThemeChanged
            || (msg == WmSettingChange && lParam != IntPtr.Zero
                && Marshal.PtrToStringUni(lParam) == "ImmersiveColorSet");
        if (themeChanged)
        {
            var entry = Watched.FirstOrDefault(w => w.Value.Source?.Handle == hwnd).Value;
            var theme = ApplicationThemeManager.SystemAppTheme();
            if (theme != ApplicationThemeManager.GetAppTheme())
                ApplicationThemeManager.Apply(theme, entry.Backdrop, entry.UpdateAccents);
        }
        return IntPtr.Zero;
    }
}

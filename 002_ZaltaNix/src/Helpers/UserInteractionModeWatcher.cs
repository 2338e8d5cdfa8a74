/*
 * Keeps two application resources, the minimum hit height and the tool padding, in line with the
 * touch or mouse mode of one attached window. Attach drops any earlier window and subscribes to
 * Closed. It then hooks the window's message loop at once, or waits for SourceInitialized when the
 * handle does not exist yet. The hook calls Refresh when Windows announces a UserInteractionMode
 * setting change. Refresh reads the mode through UserInteractionModeReader and rewrites the
 * resources only on the first apply or when the mode changes. Closing the window detaches.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Extensions.Logging;
using Wpf.Ui.Appearance;

namespace ZaltaNix.Helpers;

/// <summary>
/// Propagates desktop vs touch input mode to WPF-UI application resources
/// <see cref="HitMinHeightKey"/> and <see cref="ToolPaddingKey"/>.
/// </summary>
public sealed class UserInteractionModeWatcher
{
    /// <summary>
    /// Mouse mode writes 32 and padding 8,6,8,6; touch mode writes 48 and padding 12,10,12,10.
    /// </summary>
    public const string HitMinHeightKey = "InteractionHitMinHeight";
    public const string ToolPaddingKey = "InteractionToolPadding";

    public const double MouseHitMinHeight = 32d;
    public const double TouchHitMinHeight = 48d;

    public static readonly Thickness MouseToolPadding = new(8, 6, 8, 6);
    public static readonly Thickness TouchToolPadding = new(12, 10, 12, 10);

    private const int WmSettingChange = 0x001A;

    private readonly ILogger<UserInteractionModeWatcher>? _log;
    private Window? _window;
    private HwndSource? _source;
    private bool _isTouch;
    private bool _applied;

    public UserInteractionModeWatcher(ILogger<UserInteractionModeWatcher>? log = null)
    {
        _log = log;
    }

    public bool IsTouchOptimized => _isTouch;

    public void Attach(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);

        // Detaching first removes the previous window's handlers and hook and clears _applied.
        // That way the new window always writes the resources once, even if its mode equals the
        // cached one.
        Detach();
        _window = window;
        window.Closed += OnClosed;

        var hwnd = new WindowInteropHelper(window).Handle;
        if (hwnd == IntPtr.Zero)
        {
            // The handle is still zero before the window is shown. SourceInitialized fires once
            // the window handle exists, and HookAndRefresh then runs.
            window.SourceInitialized += OnSourceInitialized;
            return;
        }

        HookAndRefresh(hwnd);
    }

    public void Detach()
    {
        if (_window is not null)
        {
            _window.Closed -= OnClosed;
            _window.SourceInitialized -= OnSourceInitialized;
        }

        if (_source is not null)
        {
            _source.RemoveHook(WndProc);
            _source = null;
        }

        _window = null;
        // Clearing _applied forces the next Refresh to write the resources whatever _isTouch
        // holds.
        _applied = false;
    }

    public void Refresh()
    {
        if (_window is null)
            return;

        var hwnd = new WindowInteropHelper(_window).Handle;
        var isTouch = UserInteractionModeReader.IsTouchOptimized(hwnd);

        // Example: the first Refresh reads mouse and writes 32. A later setting change that still
        // reads mouse writes nothing. A switch to touch writes 48.
        if (_applied && isTouch == _isTouch)
            return;

        _isTouch = isTouch;
        _applied = true;

        // Without a current Application, the mode is still recorded and logged, but no resources
        // are written.
        var resources = Application.Current?.Resources;
        if (resources is not null)
            ApplyHitTargetResources(resources, isTouch);

        _log?.LogInformation("UserInteractionMode TouchOptimized={Touch}", isTouch);
    }

    public static void ApplyHitTargetResources(ResourceDictionary resources, bool isTouch)
    {
        ArgumentNullException.ThrowIfNull(resources);

        resources[HitMinHeightKey] = isTouch ? TouchHitMinHeight : MouseHitMinHeight;
        resources[ToolPaddingKey] = isTouch ? TouchToolPadding : MouseToolPadding;
    }

    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        if (_window is null)
            return;

        HookAndRefresh(new WindowInteropHelper(_window).Handle);
    }

    private void OnClosed(object? sender, EventArgs e) => Detach();

    private void HookAndRefresh(IntPtr hwnd)
    {
        if (hwnd != IntPtr.Zero)
        {
            _source = HwndSource.FromHwnd(hwnd);
            _source?.AddHook(WndProc);
        }

        Refresh();
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // For this message lParam points to a Unicode string naming the changed setting; a zero
        // lParam is skipped. Returning zero and leaving handled false lets the window go on
        // processing the message.
        if (msg == WmSettingChange && lParam != IntPtr.Zero &&
            string.Equals(Marshal.PtrToStringUni(lParam), "UserInteractionMode", StringComparison.Ordinal))
        {
            Refresh();
        }

        return IntPtr.Zero;
    }
}

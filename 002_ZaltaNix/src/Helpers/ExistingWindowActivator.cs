using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ZaltaNix.Helpers;

/// <summary>
/// Brings an already open window to the front when another launch of the app hands over. Windows
/// refuses SetForegroundWindow to a process that is not in the foreground, so the taskbar button
/// flashes instead.
/// </summary>
public static class ExistingWindowActivator
{
    public static void ActivateOrFlash(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);
        if (!window.IsVisible)
            window.Show();

        var handle = new WindowInteropHelper(window).Handle;
        // Activate covers the case where this process already owns the foreground.
        if (window.Activate() || (handle != IntPtr.Zero && SetForegroundWindow(handle)))
            return;
        if (handle == IntPtr.Zero)
            return;

        var info = new FlashWInfo
        {
            cbSize = (uint)Marshal.SizeOf<FlashWInfo>(),
            hwnd = handle,
            // FLASHW_ALL | FLASHW_TIMERNOFG: flash caption and taskbar button until the window
            // comes to the foreground.
            dwFlags = 0x3 | 0xC,
            uCount = uint.MaxValue,
            dwTimeout = 0,
        };
        FlashWindowEx(ref info);
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct FlashWInfo
    {
        public uint cbSize;
        public IntPtr hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool FlashWindowEx(ref FlashWInfo pwfi);
}

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Windows.UI.ViewManagement;
using WinRT;

namespace ZaltaNix.Helpers;

/// <summary>
/// Reads <c>UIViewSettings.UserInteractionMode</c> for a window through the WinRT interop
/// activation factory.
/// </summary>
public static class UserInteractionModeReader
{
    /// <summary>
    /// Shared across all calls. Once activation fails, _interopFailed makes every later call return
    /// null without trying again, so a failure lasts for the life of the process.
    /// </summary>
    private static IUIViewSettingsInterop? _interop;
    private static bool _interopFailed;

    /// <summary>
    /// The interface id requested from GetForWindow, so the returned pointer can be wrapped as
    /// UIViewSettings.
    /// </summary>
    private static readonly Guid IidUiViewSettings = new("C63657F6-8850-470D-88F8-455E16EA2C26");

    [SuppressMessage("Interoperability", "CA1416:Validate platform compatibility", Justification =
        "Guarded by OperatingSystem.IsWindowsVersionAtLeast(10, 0, 20348); projection targets the win-x64 TFM which declares a lower minimum.")]
    public static bool IsTouchOptimized(nint hwnd)
    {
        // A zero handle, a Windows build below 20348, no interop object, a null pointer or any
        // exception all give false. Touch is reported only when the mode is actually read as
        // Touch.
        if (hwnd == IntPtr.Zero)
            return false;

        if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 20348, 0))
            return false;

        var settings = GetInterop();
        if (settings is null)
            return false;

        try
        {
            var iid = IidUiViewSettings;
            // GetForWindow hands back a raw COM pointer that holds a reference. The Release in
            // finally balances that reference whether reading the mode succeeds or throws.
            var ptr = settings.GetForWindow(hwnd, ref iid);
            if (ptr == IntPtr.Zero)
                return false;
            try
            {
                var viewSettings = UIViewSettings.FromAbi(ptr);
                return viewSettings is not null && viewSettings.UserInteractionMode == UserInteractionMode.Touch;
            }
            finally
            {
                Marshal.Release(ptr);
            }
        }
        catch
        {
            return false;
        }
    }

    private static IUIViewSettingsInterop? GetInterop()
    {
        if (_interopFailed)
            return null;

        if (_interop is not null)
            return _interop;

        try
        {
            // Created on first use and cached, so later calls skip the activation factory.
            var factory = WinRT.ActivationFactory.Get("Windows.UI.ViewManagement.UIViewSettings");
            _interop = factory.AsInterface<IUIViewSettingsInterop>();
            return _interop;
        }
        catch
        {
            _interopFailed = true;
            return null;
        }
    }

    [ComImport]
    [Guid("3694dbf9-8f68-44be-8ff5-195c98ede8a6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IUIViewSettingsInterop
    {
        // IInspectable slots; present only to keep the vtable layout.
        void GetIids();
        void GetRuntimeClassName();
        void GetTrustLevel();

        /// <summary>
        /// Must stay after the three placeholder methods, which sit after IUnknown. Reordering them
        /// would make calls land on the wrong vtable slot.
        /// </summary>
        nint GetForWindow(nint hwnd, [In] ref Guid iid);
    }
}

/*
 * Decides which backdrop WPF-UI shows on a window. Desired picks none in high-contrast mode and
 * Mica otherwise, and Apply sets that value on FluentWindow instances. Other windows whose type is
 * in the app's own namespace have any backdrop removed, while windows from elsewhere are left
 * untouched.
 */
using System;
using System.Windows;

using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace ZaltaNix.Helpers;

/// <summary>
/// Chooses the backdrop for app windows: Mica normally, none in high contrast.
/// Other app windows have their backdrop removed.
/// </summary>
public static class WindowBackdropPolicy
{
    public static WindowBackdropType Desired =>
        ApplicationThemeManager.IsHighContrast() ? WindowBackdropType.None : WindowBackdropType.Mica;

    public static bool IsAppWindow(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);
        if (window is FluentWindow)
            return true;
        var ns = window.GetType().Namespace;
        // Any window type declared in a namespace starting with "ZaltaNix" counts as the app's
        // own; the check is case-sensitive.
        return ns is not null && ns.StartsWith("ZaltaNix", StringComparison.Ordinal);
    }

    public static void Apply(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);
        if (window is FluentWindow fluentWindow)
        {
            var desired = Desired;
            if (fluentWindow.WindowBackdropType != desired)
                fluentWindow.WindowBackdropType = desired;
            return;
        }

        if (!IsAppWindow(window))
            return;

        WindowBackdrop.RemoveBackdrop(window);
    }
}

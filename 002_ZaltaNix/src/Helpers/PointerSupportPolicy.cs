namespace ZaltaNix.Helpers;

using Microsoft.Win32;
using System;
using System.Collections.Generic;

/// <summary>
/// Decides whether the process enables WPF's pointer support by inspecting the device's
/// reported system product name.
/// </summary>
/// <remarks>
/// <para>
/// Pointer support is enabled by default and disabled only on the device models listed in
/// <see cref="DisabledProductNames"/>, identified by the SMBIOS product name.
/// </para>
/// <para>
/// The switch must be set before the first window is created.
/// </para>
/// </remarks>
public static class PointerSupportPolicy
{
    /// <summary>The AppContext switch that turns WPF's pointer support on or off.</summary>
    public const string SwitchName = "Switch.System.Windows.Input.Stylus.EnablePointerSupport";

    /// <summary>Product name of a model that gets pointer support disabled.</summary>
    public const string SurfacePro13In12thEdSnapdragon = "Surface Pro 13in 12th Ed Snapdragon";

    /// <summary>Product name of a model that gets pointer support disabled.</summary>
    public const string SurfaceProForBusiness13In12thEdSnapdragon = "Surface Pro for Business 13in 12th Ed Snapdragon";

    /// <summary>
    /// The registry path (HKLM) holding the SMBIOS BIOS values.
    /// </summary>
    private const string BiosKeyPath = @"HARDWARE\DESCRIPTION\System\BIOS";
    /// <summary>
    /// Name of the registry value holding the system product name.
    /// </summary>
    private const string SystemProductNameValue = "SystemProductName";

    /// <summary>
    /// The system product names of devices on which pointer support is disabled.
    /// </summary>
    private static readonly HashSet<string> DisabledProductNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Surface Pro 13in 12th Ed Snapdragon",
        "Surface Pro for Business 13in 12th Ed Snapdragon"
    };

    /// <summary>
    /// Gets whether pointer support will be enabled for the process (applied by <see cref="Apply"/>).
    /// </summary>
    public static bool Enabled { get; private set; } = true;

    /// <summary>
    /// Gets the device product name detected by <see cref="Apply"/>, or null if
    /// detection found nothing.
    /// </summary>
    public static string? SystemProductName { get; private set; }

    /// <summary>
    /// Decides <see cref="Enabled"/> from the device and sets the pointer-support switch.
    /// Must run before the first window is created.
    /// </summary>
    public static void Apply()
    {
        // Apply reads the registry each time and overwrites both properties.
        SystemProductName = ReadSystemProductName();
        Enabled = EnableFor(SystemProductName);
        // WPF reads this switch when its input stack starts, which is why this must run before the
        // first window.
        AppContext.SetSwitch(SwitchName, Enabled);
    }

    /// <summary>
    /// Determines whether pointer support should be enabled for a given product name.
    /// </summary>
    /// <param name="systemProductName">
    /// The device's product name, or null/empty when unknown.
    /// </param>
    /// <returns>
    /// False when <paramref name="systemProductName"/> is in
    /// <see cref="DisabledProductNames"/>; otherwise true. When the product
    /// name is unknown, support stays enabled.
    /// </returns>
    public static bool EnableFor(string? systemProductName)
    {
        // An unknown name keeps pointer support on, so a registry read failure never turns it off.
        if (string.IsNullOrWhiteSpace(systemProductName))
        {
            return true;
        }

        // Trimming and the case-insensitive set let padded or differently cased names match.
        return !DisabledProductNames.Contains(systemProductName.Trim());
    }

    /// <summary>
    /// Reads the device product name from the registry.
    /// </summary>
    /// <returns>
    /// The product name, or null if the key/value is unreadable or absent.
    /// </returns>
    private static string? ReadSystemProductName()
    {
        try
        {
            using RegistryKey? key = Registry.LocalMachine.OpenSubKey(BiosKeyPath);
            // A missing key gives null through the null-conditional, and a value that is not a
            // string gives null through the cast.
            return key?.GetValue(SystemProductNameValue) as string;
        }
        catch (Exception)
        {
            // Every failure means unknown rather than a startup crash.
            return null;
        }
    }
}

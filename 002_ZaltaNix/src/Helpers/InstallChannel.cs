using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace ZaltaNix.Helpers;

/// <summary>
/// Resolves how this copy of the app is installed and whether it is allowed to run its
/// own background auto-update, so the auto-update path keys off this one class rather
/// than each call site re-deriving it.
/// </summary>
public static class InstallChannel
{
    /// <summary>
    /// Registry path (under HKLM and HKCU) of the policy switch that disables public
    /// auto-update.
    /// </summary>
    public const string ManagedUpdatesRegistryPath = @"SOFTWARE\ZaltaNix\Updates";

    /// <summary>
    /// Registry value name within <see cref="ManagedUpdatesRegistryPath"/>. A non-zero
    /// integer, "1" or "true" disables the public updater.
    /// </summary>
    public const string DisablePublicAutoUpdateValueName = "DisablePublicAutoUpdate";

    private const int ErrorSuccess = 0;
    private const int ErrorInsufficientBuffer = 122; // ERROR_INSUFFICIENT_BUFFER
    private const int AppModelErrorNoPackage = 15700; // APPMODEL_ERROR_NO_PACKAGE

    /// <summary>
    /// Returns a Win32 error code directly; SetLastError is not what this class reads.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder? packageFullName);

    /// <summary>
    /// True when the process runs under an MSIX package identity, as reported by
    /// <c>GetCurrentPackageFullName</c>.
    /// </summary>
    public static bool IsPackaged => GetPackageFullName() is not null;

    /// <summary>
    /// The full MSIX package name when packaged, else null.
    /// </summary>
    public static string? PackageFullName => GetPackageFullName();

    /// <summary>
    /// True when the policy switch has turned off the public auto-updater in either
    /// HKLM or HKCU.
    /// </summary>
    public static bool IsPublicAutoUpdateDisabledByPolicy
        => ReadDisablePublicAutoUpdate(Registry.LocalMachine)
           || ReadDisablePublicAutoUpdate(Registry.CurrentUser);

    /// <summary>
    /// True when this copy should run its own background auto-update.
    /// </summary>
    public static bool AllowsPublicAutoUpdates => !IsPublicAutoUpdateDisabledByPolicy;

    /// <summary>
    /// Same answer as <see cref="AllowsPublicAutoUpdates"/>.
    /// </summary>
    public static bool AllowsPublicAppInstallerUpdates
        => AllowsPublicAutoUpdates;

    private static bool ReadDisablePublicAutoUpdate(RegistryKey root)
    {
        try
        {
            using RegistryKey? key = root.OpenSubKey(ManagedUpdatesRegistryPath);
            if (key is null)
            {
                return false;
            }

            // Registry DWORD reads back as int and QWORD as long; a string value counts only as
            // "1" or "true" in any case, anything else leaves updates on.
            return key.GetValue(DisablePublicAutoUpdateValueName) is object value
                   && value switch
                   {
                       int intValue => intValue != 0,
                       long longValue => longValue != 0,
                       string stringValue => stringValue == "1" || stringValue.Equals("true", StringComparison.OrdinalIgnoreCase),
                       _ => false,
                   };
        }
        catch
        {
            // Any registry read failure counts as not disabled, so the updater stays allowed.
            return false;
        }
    }

    private static string? GetPackageFullName()
    {
        try
        {
            int length = 0;
            // The first call passes no buffer to learn the required length, which includes the
            // terminating null.
            int rc = GetCurrentPackageFullName(ref length, null);
            // This code means the process has no package identity, which is the unpackaged desktop
            // install.
            if (rc == AppModelErrorNoPackage)
            {
                return null;
            }

            if (rc != ErrorInsufficientBuffer && rc != ErrorSuccess)
            {
                return null;
            }

            // A length of 0 or 1 leaves room for no characters, only the terminator.
            if (length <= 1)
            {
                return null;
            }

            var sb = new StringBuilder(length);
            // The length is passed again because the name could not change in between, but any
            // non-success result still yields null.
            rc = GetCurrentPackageFullName(ref length, sb);
            return rc == ErrorSuccess ? sb.ToString() : null;
        }
        catch
        {
            // The API is missing on older Windows and throws EntryPointNotFoundException; that is
            // treated as unpackaged.
            return null;
        }
    }
}

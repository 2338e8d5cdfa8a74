/*
 * Registers the zaltanix URI scheme for the current user by writing its handler command under
 * Software\Classes. TryRegister first asks ShouldSkip whether the process is running as a Velopack
 * hook, then picks the executable with ResolveHandlerExe and writes the keys in WriteHkcu. Any
 * exception along that path is swallowed. ShouldSkip and ResolveHandlerExe are public and take all
 * their inputs as parameters, so they can be called on their own.
 */
namespace ZaltaNix.Helpers;

using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

/// <summary>
/// Registers the zaltanix: URI scheme under HKCU (no admin required).
/// </summary>
public static class ProtocolRegistration
{
    public const string ProtocolName = "zaltanix";
    public const string ClassesSubKey = @"Software\Classes\" + ProtocolName;
    public const string UrlProtocolValueName = "URL Protocol";

    /// <summary>
    /// Best-effort registration; never throws. Skips during Velopack hook invocations.
    /// </summary>
    public static void TryRegister(IEnumerable<string>? args = null, bool allowDuringVelopackHook = false)
    {
        try
        {
            var processPath = Environment.ProcessPath;
            // When ShouldSkip says so, the call returns before anything touches the registry.
            if (ShouldSkip(args, processPath, allowDuringVelopackHook))
                return;

            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var exePath = ResolveHandlerExe(processPath, localAppData);
            if (string.IsNullOrWhiteSpace(exePath))
                return;

            WriteHkcu(exePath);
        }
        catch (Exception)
        {
        }
    }

    public static bool ShouldSkip(
        IEnumerable<string>? args,
        string? processPath,
        bool allowDuringVelopackHook = false)
    {
        // The override flag wins over both checks below.
        if (allowDuringVelopackHook)
            return false;

        // A process named Update.exe (compared case-insensitively), or any argument starting with
        // --veloapp, counts as a Velopack hook run.
        if (!string.IsNullOrWhiteSpace(processPath) &&
            string.Equals(Path.GetFileName(processPath), "Update.exe", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (args is null)
            return false;

        foreach (var arg in args)
        {
            if (string.IsNullOrWhiteSpace(arg))
                continue;
            if (arg.StartsWith("--veloapp", StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Picks the best handler exe path for the zaltanix: scheme.
    /// Prefers the app root exe under local app data, then the Velopack app root,
    /// then falls back to the current process.
    /// </summary>
    public static string ResolveHandlerExe(
        string? processPath,
        string localAppData,
        Func<string, bool>? fileExists = null,
        Func<string, bool>? directoryExists = null)
    {
        fileExists ??= File.Exists;
        directoryExists ??= Directory.Exists;

        // First choice is LocalApplicationData\ZaltaNix\ZaltaNix.exe, returned whenever that file
        // exists, whatever processPath is.
        var shim = Path.Combine(localAppData, "ZaltaNix", "ZaltaNix.exe");
        if (fileExists(shim))
            return shim;

        // Without a process path there is nothing to fall back on, and the empty result makes
        // TryRegister skip writing.
        if (string.IsNullOrWhiteSpace(processPath))
            return string.Empty;

        // When running as Update.exe, a ZaltaNix.exe in the same folder is preferred.
        var processDir = Path.GetDirectoryName(processPath);
        if (!string.IsNullOrEmpty(processDir) &&
            string.Equals(Path.GetFileName(processPath), "Update.exe", StringComparison.OrdinalIgnoreCase))
        {
            var appRoot = Path.Combine(processDir, "ZaltaNix.exe");
            if (fileExists(appRoot))
                return appRoot;
        }

        // Example: processPath root\app-2\ZaltaNix.exe gives the parent root. If root\Update.exe
        // and root\ZaltaNix.exe both exist, the result is root\ZaltaNix.exe; otherwise processPath
        // itself is returned.
        if (!string.IsNullOrEmpty(processDir))
        {
            // For a process inside a versioned folder, the parent is taken as the app root; it is
            // used only if Update.exe and ZaltaNix.exe are both there.
            var velopackAppRoot = Directory.GetParent(processDir)?.FullName;
            if (!string.IsNullOrEmpty(velopackAppRoot))
            {
                var appRootExe = Path.Combine(velopackAppRoot, "ZaltaNix.exe");
                var updateExe = Path.Combine(velopackAppRoot, "Update.exe");
                var currentDir = Path.Combine(velopackAppRoot, "current");

                if (fileExists(updateExe) && (directoryExists(currentDir) || fileExists(appRootExe)))
                {
                    if (fileExists(appRootExe))
                        return appRootExe;
                }
            }
        }

        return processPath;
    }

    /// <summary>
    /// Quotes the path and appends a quoted %1 placeholder, which the Windows shell replaces with
    /// the full URI being opened.
    /// </summary>
    public static string BuildOpenCommand(string exePath) =>
        $"\"{exePath}\" \"%1\"";

    private static void WriteHkcu(string exePath)
    {
        // CreateSubKey opens the key if it already exists, so repeated registration overwrites the
        // same values.
        using var root = Registry.CurrentUser.CreateSubKey(ClassesSubKey);

        // The default value together with an empty URL Protocol value is what marks the key as a
        // URL scheme handler for Windows.
        root.SetValue(string.Empty, "URL:ZaltaNix Protocol");
        root.SetValue(UrlProtocolValueName, string.Empty);

        using (var icon = root.CreateSubKey("DefaultIcon"))
        {
            // The ,0 suffix selects the first icon resource in the executable.
            icon.SetValue(string.Empty, $"{exePath},0");
        }

        using var command = root.CreateSubKey(@"shell\open\command");
        command.SetValue(string.Empty, BuildOpenCommand(exePath));
    }
}

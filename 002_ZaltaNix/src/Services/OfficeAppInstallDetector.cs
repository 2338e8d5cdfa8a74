/*
 * Decides whether an Office app is present and where its executable is, working this out once per
 * app and keeping the result in a concurrent cache. Detection reads App Paths registry entries
 * across hives and views to find an executable file that exists, and separately checks whether the
 * app's protocol scheme key exists under HKEY_CLASSES_ROOT. Either finding marks the app as
 * installed, so IsInstalled can be true while TryGetExecutablePath returns null.
 */
using System.IO;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

/// <summary>Microsoft Office install detection via HKLM/HKCU <c>App Paths</c>, with a cached per-app probe.</summary>
public sealed class OfficeAppInstallDetector : IOfficeAppInstallDetector
{
    private static readonly RegistryHive[] Hives = [RegistryHive.LocalMachine, RegistryHive.CurrentUser];
    private static readonly RegistryView[] Views = [RegistryView.Registry64, RegistryView.Registry32];

    private readonly ILogger<OfficeAppInstallDetector> _logger;
    /// <summary>
    /// Entries are added through GetOrAdd and nothing here removes them, so an install or uninstall
    /// after the first probe is not seen by this instance.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<OfficeAppKind, InstallProbe> _cache = new();

    public OfficeAppInstallDetector(ILogger<OfficeAppInstallDetector> logger)
    {
        _logger = logger;
    }

    public bool IsInstalled(OfficeAppKind app) => Probe(app).IsInstalled;

    public string? TryGetExecutablePath(OfficeAppKind app) => Probe(app).ExePath;

    private InstallProbe Probe(OfficeAppKind app) => _cache.GetOrAdd(app, Detect);

    private InstallProbe Detect(OfficeAppKind app)
    {
        var exePath = FindExecutable(app);
        var protocol = IsProtocolRegistered(app);
        return new InstallProbe(exePath, protocol);
    }

    private string? FindExecutable(OfficeAppKind app)
    {
        var exe = OfficeApp.ExeFileName(app);
        var subKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exe;
        var subKeyWow64 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\" + exe;

        // The search goes local machine before current user and the 64-bit view before the 32-bit
        // one; for each pair it tries the plain App Paths key before the WOW6432Node one, and the
        // first file that exists wins.
        foreach (var hive in Hives)
        foreach (var view in Views)
        {
            var found = FirstExistingExe(hive, view, subKey) ?? FirstExistingExe(hive, view, subKeyWow64);
            if (found is not null)
                return found;
        }

        return null;
    }

    private string? FirstExistingExe(RegistryHive hive, RegistryView view, string subKey)
    {
        try
        {
            using var root = RegistryKey.OpenBaseKey(hive, view);
            using var key = root.OpenSubKey(subKey);
            if (key is null)
                return null;

            // The key's default value is tried first as a full executable path; the Path value is
            // used only as a folder, combined with the subkey's last segment, which is the
            // executable name.
            if (key.GetValue(null) is string value0)
            {
                var n = NormalizeExePath(value0);
                if (n is not null && File.Exists(n))
                    return n;
            }

            if (key.GetValue("Path") is string folder)
            {
                var name = Path.GetFileName(subKey);
                if (string.IsNullOrEmpty(name))
                    return null;

                var n = NormalizeExePath(Path.Combine(folder.Trim().Trim('"'), name));
                if (n is not null && File.Exists(n))
                    return n;
            }
        }
        catch (Exception ex)
        {
            // Registry or I/O errors are logged at debug level and treated as not found, so the
            // search moves on to the next location.
            _logger.LogDebug(ex, "Could not read App Paths {Hive} {View} {Key}", hive, view, subKey);
        }

        return null;
    }

    private bool IsProtocolRegistered(OfficeAppKind app)
    {
        var scheme = OfficeApp.ProtocolScheme(app);
        try
        {
            using var cr = Registry.ClassesRoot.OpenSubKey(scheme);
            return cr is not null;
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Could not read protocol handler {Scheme}", scheme);
            return false;
        }
    }

    private static string? NormalizeExePath(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        var t = raw.Trim().Trim('"');
        try
        {
            return Path.GetFullPath(Environment.ExpandEnvironmentVariables(t));
        }
        catch
        {
            return t;
        }
    }

    private readonly record struct InstallProbe(string? ExePath, bool ProtocolRegistered)
    {
        public bool IsInstalled => !string.IsNullOrEmpty(ExePath) || ProtocolRegistered;
    }
}

/*
 * Decides the data root once per process and builds every data, cache, log, database and settings
 * path from it. It also holds the E2E flag, which selects the token vault resource name.
 * ConfigureFromStartup reads the data root from --data-root or ML_DATA_ROOT and the E2E flag from
 * --e2e or ML_E2E, then calls Configure. Configure applies these under Gate only on the first
 * call, unless force is passed. Reading LocalFolder before any configuration falls back to the
 * default folder without marking the class configured. BeginNewSessionLog creates a timestamped
 * log file, records its path in app-latest.txt and prunes older sessions. The session and repo log
 * paths are read and written outside Gate.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Helpers;

/// <summary>
/// Single source of truth for all on-disk locations across Debug, Release, and E2E modes.
/// Call <see cref="ConfigureFromStartup"/> at process start (before DI, logging, or token vault).
/// </summary>
public static class ZaltaNixPaths
{
    /// <summary>
    /// Counts sessions, not files. An app-X.jsonl and an app-X.log with the same stem count as one
    /// session.
    /// </summary>
    public const int MaxRetainedSessionLogs = 20;

    public const string EnvDataRoot = "ML_DATA_ROOT";
    public const string EnvE2E = "ML_E2E";
    public const string CliDataRoot = "--data-root";
    public const string CliE2E = "--e2e";

    public const string ProductionApiTokenVaultResource = "ZaltaNix_ApiToken";
    public const string E2EApiTokenVaultResource = "ZaltaNix_ApiToken_E2E";
    public const string ApiTokenVaultUsername = "CurrentUser";

    /// <summary>
    /// Guards _configured, _localFolder and _isE2E. Callers read these through the locked
    /// properties.
    /// </summary>
    private static readonly object Gate = new();
    private static bool _configured;
    private static string? _localFolder;
    private static bool _isE2E;
    private static string? _sessionLogPath;

    /// <summary>Fixed log name at repo root — easiest file to open in Visual Studio.</summary>
    public const string VisualStudioLogFileName = "app-vs.log";

    /// <summary>
    /// Set only by PrepareVisualStudioRepoLog. It is null when no repo root was found or the write
    /// failed.
    /// </summary>
    private static string? _visualStudioRepoLogPath;

    public static bool IsConfigured
    {
        get { lock (Gate) return _configured; }
    }

    public static bool IsE2E
    {
        get { lock (Gate) return _isE2E; }
    }

    /// <summary>
    /// Example: after Configure(root, e2e: true) this returns "ZaltaNix_ApiToken_E2E"; otherwise it
    /// returns the production resource name.
    /// </summary>
    public static string ApiTokenVaultResource
    {
        get
        {
            lock (Gate)
                return _isE2E ? E2EApiTokenVaultResource : ProductionApiTokenVaultResource;
        }
    }

    /// <summary>Root data folder (Local application data by default, or --data-root / ML_DATA_ROOT).</summary>
    public static string LocalFolder
    {
        get
        {
            lock (Gate)
            {
                // Fills in the default folder but leaves _configured false. A later Configure call
                // still takes effect, and paths handed out before it keep pointing at the default
                // folder.
                EnsureDefaultUnlocked();
                return _localFolder!;
            }
        }
    }

    /// <summary>
    /// Each of these properties re-reads LocalFolder on every access, so they follow a forced
    /// reconfiguration.
    /// </summary>
    public static string CacheFolder => Path.Combine(LocalFolder, "Cache");
    public static string LogsFolder => Path.Combine(LocalFolder, "logs");
    public static string DatabasePath => Path.Combine(LocalFolder, "zaltanix.db");
    public static string SettingsPath => Path.Combine(LocalFolder, "local_settings.json");
    /// <summary>Current session log file, or a pending placeholder before a session has started.</summary>
    public static string LogPath =>
        _sessionLogPath ?? Path.Combine(LogsFolder, "app-pending.jsonl");

    /// <summary>Repo-root log file for the current Visual Studio session, if prepared.</summary>
    public static string? VisualStudioRepoLogPath => _visualStudioRepoLogPath;

    /// <summary>
    /// Resolve paths from CLI args and environment. Safe to call multiple times.
    /// </summary>
    public static void ConfigureFromStartup(IReadOnlyList<string>? args = null)
    {
        args ??= Array.Empty<string>();
        // The CLI argument takes precedence over the environment variable. E2E mode is on if
        // either source says so.
        var root = TryParseDataRootArg(args) ?? Environment.GetEnvironmentVariable(EnvDataRoot);
        var e2e = HasE2EArg(args) || IsTruthyEnv(Environment.GetEnvironmentVariable(EnvE2E));
        Configure(root, e2e);
    }

    /// <summary>
    /// Configure paths explicitly (tests, E2E harness). Pass null <paramref name="dataRoot"/> for defaults.
    /// </summary>
    public static void Configure(string? dataRoot, bool e2e = false, bool force = false)
    {
        lock (Gate)
        {
            // The first configuration wins. Later calls without force are ignored, even when they
            // pass a different root or E2E flag.
            if (_configured && !force)
                return;

            _isE2E = e2e;

            if (!string.IsNullOrWhiteSpace(dataRoot))
            {
                // Example: "  \"%TEMP%\\zn\" " is trimmed, stripped of its quotes, has %TEMP%
                // expanded and is made absolute. The folder is created at once. If this throws,
                // the exception propagates and _configured stays as it was, but _isE2E has already
                // been updated.
                var full = Path.GetFullPath(Environment.ExpandEnvironmentVariables(dataRoot.Trim().Trim('"')));
                Directory.CreateDirectory(full);
                _localFolder = full;
            }
            else
            {
                // The default folder is not created here. EnsureDirectoriesExist creates it.
                _localFolder = GetDefaultLocalFolder();
            }

            _configured = true;
        }
    }

    /// <summary>Test hook: reset singleton state.</summary>
    public static void ResetForTests()
    {
        lock (Gate)
        {
            _configured = false;
            _localFolder = null;
            _isE2E = false;
            _sessionLogPath = null;
            _visualStudioRepoLogPath = null;
        }
    }

    public static void EnsureDirectoriesExist()
    {
        Directory.CreateDirectory(LocalFolder);
        Directory.CreateDirectory(CacheFolder);
        Directory.CreateDirectory(LogsFolder);
    }

    /// <summary>
    /// Starts a new timestamped session log. Older <c>app-*.jsonl</c> / <c>app-*.log</c> files are pruned to the
    /// last <see cref="MaxRetainedSessionLogs"/> sessions and the legacy <c>app.log</c> is deleted.
    /// </summary>
    public static string BeginNewSessionLog()
    {
        EnsureDirectoriesExist();
        // The stamp is local time to the second, giving names of the form
        // app-yyyyMMdd-HHmmss.jsonl. Two sessions started in the same second share one name, and
        // the second write empties the first session's file.
        var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        _sessionLogPath = Path.Combine(LogsFolder, $"app-{stamp}.jsonl");
        try
        {
            // Creates or empties the file right away, so it exists as the newest session before
            // pruning runs. A failed write is ignored and the path is still returned.
            File.WriteAllText(_sessionLogPath, "");
        }
        catch
        {
            /* ignore */
        }

        try
        {
            // Writes a pointer file in the data root holding the full session log path plus a
            // newline. Failures are ignored.
            File.WriteAllText(Path.Combine(LocalFolder, "app-latest.txt"), _sessionLogPath + Environment.NewLine);
        }
        catch
        {
            /* ignore */
        }

        // Pruning runs after the new file exists, so the current session counts toward the
        // sessions that are kept.
        PruneOldSessionLogs();
        return _sessionLogPath;
    }

    /// <summary>Walk up from <paramref name="startDirectory"/> to find repo root (ZaltaNix.sln or .git).</summary>
    public static string? TryFindRepoRoot(string? startDirectory = null)
    {
        var dir = string.IsNullOrWhiteSpace(startDirectory)
            ? AppContext.BaseDirectory
            : Path.GetFullPath(startDirectory);

        // Walks toward the drive root and returns the first folder that contains a ZaltaNix.sln
        // file or a .git directory. The loop ends when GetDirectoryName gives null, empty or the
        // same folder.
        while (!string.IsNullOrEmpty(dir))
        {
            if (File.Exists(Path.Combine(dir, "ZaltaNix.sln"))
                || Directory.Exists(Path.Combine(dir, ".git")))
                return dir;

            var parent = Path.GetDirectoryName(dir);
            if (string.IsNullOrEmpty(parent) || parent == dir)
                break;
            dir = parent;
        }

        return null;
    }

    /// <summary>
    /// Create empty <c>app-vs.log</c> at repo root for this run (File Explorer / VS open target).
    /// Clears previous session content on each launch.
    /// </summary>
    public static string? PrepareVisualStudioRepoLog(string? startDirectory = null)
    {
        try
        {
            var repoRoot = TryFindRepoRoot(startDirectory);
            if (repoRoot == null)
            {
                _visualStudioRepoLogPath = null;
                return null;
            }

            var path = Path.Combine(repoRoot, VisualStudioLogFileName);
            // Replaces any earlier content with one header line stamped in round-trip ("O")
            // format. Any failure, including finding no repo root, clears the stored path and
            // returns null.
            File.WriteAllText(path, $"=== Visual Studio session {DateTime.Now:O} ==={Environment.NewLine}");
            _visualStudioRepoLogPath = path;
            return path;
        }
        catch
        {
            _visualStudioRepoLogPath = null;
            return null;
        }
    }

    public static string? GetMostRecentLogPath()
    {
        try
        {
            // Prefers the current session file if it exists. Otherwise it takes the newest
            // app-*.jsonl by last write time, and only if there is none, the newest app-*.log. Any
            // I/O error returns null.
            if (!string.IsNullOrEmpty(_sessionLogPath) && File.Exists(_sessionLogPath))
                return _sessionLogPath;
            if (!Directory.Exists(LogsFolder))
                return null;
            var jsonl = Directory.EnumerateFiles(LogsFolder, "app-*.jsonl")
                .Select(p => new FileInfo(p))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Select(f => f.FullName)
                .FirstOrDefault();
            return jsonl ?? Directory.EnumerateFiles(LogsFolder, "app-*.log")
                .Select(p => new FileInfo(p))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Select(f => f.FullName)
                .FirstOrDefault();
        }
        catch
        {
            return null;
        }
    }

    public static string? TryParseDataRootArg(IReadOnlyList<string> args)
    {
        for (var i = 0; i < args.Count; i++)
        {
            var arg = args[i];
            // The slice skips CliDataRoot.Length + 1 characters, the extra one being '='. Example:
            // "--data-root=D:\zn" gives "D:\zn", and "--data-root=" gives "", which Configure
            // treats as the default. The space-separated form takes the next argument unless it
            // starts with '-'. The first match wins.
            if (arg.StartsWith("--data-root=", StringComparison.OrdinalIgnoreCase))
                return arg[(CliDataRoot.Length + 1)..];
            if (string.Equals(arg, CliDataRoot, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Count && !args[i + 1].StartsWith('-'))
                return args[i + 1];
        }

        return null;
    }

    public static bool HasE2EArg(IReadOnlyList<string> args)
    {
        foreach (var arg in args)
        {
            if (string.Equals(arg, CliE2E, StringComparison.OrdinalIgnoreCase))
                return true;
            // The first E2E argument found decides the result. "--e2e=0" returns false right away,
            // even if a bare --e2e appears later.
            if (arg.StartsWith("--e2e=", StringComparison.OrdinalIgnoreCase))
                return IsTruthyEnv(arg[(CliE2E.Length + 1)..]);
        }

        return false;
    }

    public static bool IsTruthyEnv(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return false;
        // Matching ignores case but not padding: "1", "TRUE", "yes" and "On" are true, while " 1",
        // "2" or "y" are false.
        return value.Equals("1", StringComparison.OrdinalIgnoreCase)
            || value.Equals("true", StringComparison.OrdinalIgnoreCase)
            || value.Equals("yes", StringComparison.OrdinalIgnoreCase)
            || value.Equals("on", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Example: the ZaltaNix folder under the user's Local application data folder.
    /// </summary>
    public static string GetDefaultLocalFolder() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZaltaNix");

    private static void EnsureDefaultUnlocked()
    {
        if (_localFolder != null)
            return;
        _localFolder = GetDefaultLocalFolder();
    }

    private static void PruneOldSessionLogs()
    {
        try
        {
            if (!Directory.Exists(LogsFolder))
                return;

            // Files are grouped by name without extension, so one session's .jsonl and .log are
            // kept or deleted together. Groups are ordered by the newest write time in each group.
            // Any app-*.jsonl file in the logs folder counts, including app-pending.jsonl.
            var sessions = Directory.EnumerateFiles(LogsFolder, "app-*.*")
                .Where(p => p.EndsWith(".jsonl", StringComparison.OrdinalIgnoreCase)
                            || p.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
                .Select(p => new FileInfo(p))
                .GroupBy(f => Path.GetFileNameWithoutExtension(f.Name), StringComparer.OrdinalIgnoreCase)
                .Select(g => new
                {
                    Files = g.ToList(),
                    NewestWrite = g.Max(f => f.LastWriteTimeUtc),
                })
                .OrderByDescending(s => s.NewestWrite)
                .ToList();

            // Every file past the newest MaxRetainedSessionLogs groups is deleted. A failure to
            // delete one file is ignored and the rest are still tried.
            var stale = sessions.Skip(MaxRetainedSessionLogs).SelectMany(s => s.Files);
            foreach (var file in stale)
            {
                try
                {
                    file.Delete();
                }
                catch
                {
                    /* ignore */
                }
            }

            // app.log sits in the data root, not the logs folder, and is deleted separately from
            // the session logs.
            var legacyPath = Path.Combine(LocalFolder, "app.log");
            if (File.Exists(legacyPath))
            {
                try
                {
                    File.Delete(legacyPath);
                }
                catch
                {
                    /* ignore */
                }
            }
        }
        catch
        {
            /* ignore */
        }
    }
}

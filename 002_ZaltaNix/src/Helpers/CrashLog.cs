namespace ZaltaNix.Helpers;

using System.IO;
using System.Text;
using Microsoft.Extensions.Logging;

/// <summary>
/// Plain-text crash lines for startup failures when Bugsnag is unavailable.
/// </summary>
public static class CrashLog
{
    /// <summary>
    /// A single process-wide lock serializes appends to both files so that concurrent crash reports
    /// never interleave their lines.
    /// </summary>
    private static readonly object Gate = new();

    /// <summary>
    /// This path is recomputed on each access from ZaltaNixPaths.LocalFolder.
    /// </summary>
    public static string CrashLogPath => Path.Combine(ZaltaNixPaths.LocalFolder, "crashes.log");

    public static void Write(string source, Exception? exception, string? extra = null)
    {
        try
        {
            // The directory is created before the first append, because File.AppendAllText creates
            // a missing file but not a missing folder.
            ZaltaNixPaths.EnsureDirectoriesExist();
            var sb = new StringBuilder();
            sb.AppendLine("============================================================");
            // The round-trip "O" format keeps the UTC timestamp sortable and unambiguous across
            // machines.
            sb.AppendLine($"UTC: {DateTime.UtcNow:O}");
            sb.AppendLine($"Source: {source}");
            if (!string.IsNullOrWhiteSpace(extra))
                sb.AppendLine(extra);
            if (exception != null)
            {
                sb.AppendLine(exception.GetType().FullName);
                sb.AppendLine(exception.Message);
                sb.AppendLine(exception.StackTrace);
                var inner = exception.InnerException;
                // Walking the inner-exception chain stops after at most 8 levels, which keeps the
                // report finite even if the chain were cyclic or very deep.
                var guard = 0;
                while (inner != null && guard++ < 8)
                {
                    sb.AppendLine($"--- Inner ({guard}) ---");
                    sb.AppendLine(inner.GetType().FullName);
                    sb.AppendLine(inner.Message);
                    sb.AppendLine(inner.StackTrace);
                    inner = inner.InnerException;
                }
            }

            sb.AppendLine();
            lock (Gate)
            {
                // The crash file is written first; a failure here skips the mirror write and falls
                // through to the outer catch.
                File.AppendAllText(CrashLogPath, sb.ToString());
                // Also mirror to the app log file (same directory, .log extension)
                try
                {
                    // The crash text is mirrored to LogPath with its extension replaced by ".log".
                    // If LogPath has no value, the empty-string check skips the mirror.
                    var logPath = Path.ChangeExtension(ZaltaNixPaths.LogPath, ".log");
                    if (!string.IsNullOrEmpty(logPath))
                        File.AppendAllText(logPath, sb.ToString());
                }
                catch { /* best effort */ }
            }
        }
        catch
        {
            // Last resort.
        }
    }

    /// <summary>As <see cref="Write(string, Exception, string?)"/> but also LogCritical via ILogger.</summary>
    public static void Write(ILogger? logger, string source, Exception? exception, string? extra = null)
    {
        // The local file is written before the logger, so a logger that throws can never cost the
        // on-disk record.
        Write(source, exception, extra);
        try
        {
            logger?.LogCritical(exception, "Unhandled exception ({Source}) {Extra}", source, extra);
        }
        catch { }
    }

    /// <summary>Writes a local crash line (Write hook + ILogger) then forwards to Bugsnag.</summary>
    public static void WriteUnhandled(ILogger? logger, string source, Exception? exception, string? extra = null)
    {
        Write(logger, source, exception, extra);
        // Bugsnag is notified only after both local writes are attempted, and it sits outside any
        // try block here, so a throw from it reaches the caller.
        Bugsnag.BugsnagReporter.NotifyUnhandled(source, exception);
    }
}

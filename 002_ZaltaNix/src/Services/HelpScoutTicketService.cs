/*
 * Builds and sends a support ticket. SubmitAsync trims the subject and message, Base64-encodes any
 * screenshot, attaches device details and a Base64 CSV of recent log rows read from the database,
 * then hands the request to the API. The log export opens its own short-lived context from the
 * factory and catches its own errors, so a ticket can still be sent without logs.
 */
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace ZaltaNix.Services;

public sealed class HelpScoutTicketService
{
    /// <summary>
    /// Caps the exported log rows; only the newest 100 by timestamp are read.
    /// </summary>
    private const int LogExportLimit = 100;
    private readonly IZaltaNixApi _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ISettingsService _settings;
    private readonly ILogger<HelpScoutTicketService> _logger;

    public HelpScoutTicketService(
        IZaltaNixApi api,
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        ISettingsService settings,
        ILogger<HelpScoutTicketService> logger)
    {
        _api = api;
        _dbFactory = dbFactory;
        _settings = settings;
        _logger = logger;
    }

    public async Task<HelpScoutConversationResponse?> SubmitAsync(
        string subject,
        string message,
        byte[]? screenshotPng,
        CancellationToken ct = default)
    {
        // A null or empty screenshot array becomes null rather than an empty Base64 string. The
        // log query is the only step here that takes ct, and a cancellation there is caught inside
        // BuildLogCsvBase64Async, so the ticket still goes out without logs.
        var request = new HelpScoutConversationRequest
        {
            Subject = subject.Trim(),
            Message = message.Trim(),
            Screenshot = screenshotPng?.Length > 0 ? Convert.ToBase64String(screenshotPng) : null,
            DeviceInfo = BuildDeviceInfo(),
            LogCsv = await BuildLogCsvBase64Async(ct),
        };

        return await _api.CreateHelpScoutConversationAsync(request);
    }

    public Dictionary<string, string> BuildDeviceInfo()
    {
        // Falls back to "0.0.0" when the assembly carries no version.
        var buildVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "0.0.0";

        // Region is upper-cased with invariant culture and becomes GLOBAL when unset; for example,
        // eu becomes EU.
        return new Dictionary<string, string>
        {
            ["app_version"] = DatabaseLoggerProvider.AppVersion,
            ["build"] = buildVersion,
            ["os"] = $"Windows {DatabaseLoggerProvider.OsVersion}",
            ["device"] = Environment.OSVersion.VersionString,
            ["device_name"] = Environment.MachineName,
            ["current_screen"] = ScreenTracker.CurrentScreen,
            ["environment"] = _settings.Environment,
            ["region"] = (_settings.Region ?? "global").ToUpperInvariant(),
        };
    }

    private async Task<string?> BuildLogCsvBase64Async(CancellationToken ct)
    {
        try
        {
            await using var db = await _dbFactory.CreateDbContextAsync(ct);
            var entries = await db.LogEntries
                .OrderByDescending(e => e.TimestampMs)
                .Take(LogExportLimit)
                .ToListAsync(ct);

            // An empty log table yields null, so the request carries no CSV rather than a
            // header-only file.
            if (entries.Count == 0)
                return null;

            var csv = BuildLogCsv(entries);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(csv));
        }
        catch (Exception ex)
        {
            // A failed log export should not block the support ticket itself.
            _logger.LogDebug(ex, "Could not export log CSV for help ticket");
            return null;
        }
    }

    /// <summary>
    /// Rows stay newest first, as queried. The header is fixed and rows are joined with \n, with no
    /// trailing newline. Null AppVersion, OsVersion, UserId and TeamId become empty cells.
    /// </summary>
    private static string BuildLogCsv(IReadOnlyList<LogEntryEntity> entries)
    {
        var rows = entries.Select(e =>
        {
            // Epoch milliseconds are written as round-trip UTC text; for example, 0 becomes
            // 1970-01-01T00:00:00.0000000Z.
            var timestamp = DateTimeOffset.FromUnixTimeMilliseconds(e.TimestampMs)
                .UtcDateTime
                .ToString("O", CultureInfo.InvariantCulture);
            var cells = new[]
            {
                CsvEscape(timestamp),
                CsvEscape(e.Level),
                CsvEscape(e.Category),
                CsvEscape(e.Message),
                CsvEscape(e.AppVersion ?? ""),
                CsvEscape(e.OsVersion ?? ""),
                CsvEscape(e.Platform),
                CsvEscape(e.UserId?.ToString() ?? ""),
                CsvEscape(e.TeamId?.ToString() ?? ""),
            };
            return string.Join(",", cells);
        });

        return "timestamp,level,category,message,app_version,os_version,platform,user_id,team_id\n"
               + string.Join("\n", rows);
    }

    /// <summary>
    /// Quotes a cell only when it holds a comma, a double quote or a newline, and doubles the inner
    /// quotes: a,b"c becomes "a,b""c".
    /// </summary>
    private static string CsvEscape(string value)
    {
        if (!value.Contains(',') && !value.Contains('"') && !value.Contains('\n'))
            return value;

        return $"\"{value.Replace("\"", "\"\"")}\"";
    }
}

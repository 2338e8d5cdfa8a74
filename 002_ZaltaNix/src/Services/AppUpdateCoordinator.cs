/*
 * Runs the app's update flow from check through download to install and restart, behind two entry
 * points (automatic and manual) that share one routine. A manual run reports every outcome in a
 * dialog. An automatic run stays quiet on failed checks, blocks, up-to-date results and cancelled
 * downloads. Both kinds still prompt once an update is found, and show download and install
 * failures. An int flag claimed by compare-exchange lets only one run proceed at a time and is
 * released in a finally block. Exception messages are shortened into user-facing text.
 */
using System.Windows;
using ZaltaNix.Contracts;
using ZaltaNix.Views.Settings;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

public sealed class AppUpdateCoordinator : IAppUpdateCoordinator
{
    private readonly IAppUpdateService _updates;
    private readonly IAppDialogs _dialogs;
    private readonly ILogger<AppUpdateCoordinator> _logger;
    /// <summary>
    /// 0 means idle and 1 means a run is in progress; it is only touched through Interlocked and
    /// Volatile, so IsBusy can be read from any thread.
    /// </summary>
    private int _busy;

    public AppUpdateCoordinator(
        IAppUpdateService updates,
        IAppDialogs dialogs,
        ILogger<AppUpdateCoordinator> logger)
    {
        _updates = updates;
        _dialogs = dialogs;
        _logger = logger;
    }

    public bool IsBusy => Volatile.Read(ref _busy) != 0;

    public Task RunAutoCheckAsync(Window? owner = null)
        => RunAsync(isManual: false, owner);

    public Task RunManualCheckAsync(Window? owner = null)
        => RunAsync(isManual: true, owner);

    private async Task RunAsync(bool isManual, Window? owner)
    {
        // Atomically claims the flag; a caller that loses returns at once rather than waiting, and
        // only a manual caller is told why.
        if (Interlocked.CompareExchange(ref _busy, 1, 0) != 0)
        {
            if (isManual)
                await _dialogs.AlertAsync("Updates", "An update check is already in progress.").ConfigureAwait(true);
            return;
        }

        try
        {
            // With no owner passed, the active window is preferred, then the main window; owner
            // stays null when there is no current Application.
            owner ??= Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                      ?? Application.Current?.MainWindow;

            AppUpdateCheckResult check;
            try
            {
                // ConfigureAwait(true) resumes on the captured context, which the WPF dialogs and
                // window used below rely on.
                check = await _updates.CheckForUpdatesAsync(isManual).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Update check failed (manual={Manual})", isManual);
                await NotifyIfManualAsync(isManual, "Check for updates", FormatNetworkError(ex)).ConfigureAwait(true);
                return;
            }

            // A blocked manual check shows the reason text, while a blocked automatic check is
            // only logged at debug level.
            if (!check.Gate.Allowed)
            {
                if (isManual)
                    await _dialogs.AlertAsync("Check for updates", FormatBlockReason(check.Gate.Reason)).ConfigureAwait(true);
                else
                    _logger.LogDebug("Auto update check skipped: {Reason}", check.Gate.Reason);
                return;
            }

            if (!check.UpdateAvailable)
            {
                var cur = check.CurrentVersion ?? "this version";
                await NotifyIfManualAsync(
                        isManual,
                        "Check for updates",
                        $"You're up to date ({cur}).")
                    .ConfigureAwait(true);
                return;
            }

            // Fallback wording covers a missing version string.
            var newVer = check.AvailableVersion ?? "a newer version";
            var curVer = check.CurrentVersion ?? "current";
            var download = await _dialogs.ConfirmAsync(
                "Update available",
                $"Version {newVer} is available (you have {curVer}).\n\nDownload now?",
                "Download",
                destructive: false,
                closeText: "Not now").ConfigureAwait(true);
            if (!download)
                return;

            var downloaded = false;
            try
            {
                // The progress dialog drives the download with a progress reporter and a
                // cancellation token; a false result is treated as a cancellation.
                downloaded = await AppUpdateProgressDialog.RunDownloadAsync(
                        owner,
                        (progress, ct) => _updates.DownloadPendingUpdateAsync(progress, ct))
                    .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Update download failed");
                // Download failures are shown even for automatic runs, since by this point the
                // user has agreed to download.
                await _dialogs.AlertAsync("Download failed", FormatNetworkError(ex)).ConfigureAwait(true);
                return;
            }

            if (!downloaded)
            {
                await NotifyIfManualAsync(isManual, "Download cancelled", "The update was not installed. You can try again later.")
                    .ConfigureAwait(true);
                return;
            }

            var apply = await _dialogs.ConfirmAsync(
                "Install update",
                $"Version {newVer} is ready. Restart ZaltaNix to install it?",
                "Restart now",
                destructive: false,
                closeText: "Later").ConfigureAwait(true);
            // Declining the restart only logs the deferral; nothing further is done here.
            if (!apply)
            {
                _logger.LogInformation("User deferred apply/restart for {Version}", newVer);
                return;
            }

            try
            {
                // Called synchronously; if it throws, the error is logged and shown to the user.
                _updates.ApplyPendingUpdateAndRestart();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ApplyUpdatesAndRestart failed");
                await _dialogs.AlertAsync("Install failed", FormatNetworkError(ex)).ConfigureAwait(true);
            }
        }
        finally
        {
            // Clearing the flag in finally releases it on every return path and on exceptions
            // thrown by dialogs.
            Interlocked.Exchange(ref _busy, 0);
        }
    }

    private Task NotifyIfManualAsync(bool isManual, string title, string message) =>
        isManual ? _dialogs.AlertAsync(title, message) : Task.CompletedTask;

    /// <summary>
    /// Maps each block reason to its user message; any value not listed falls through to a generic
    /// message.
    /// </summary>
    public static string FormatBlockReason(AppUpdateBlockReason reason)
    {
        return reason switch
        {
            AppUpdateBlockReason.TeamDisabled => "In-app updates are disabled for your team.",
            AppUpdateBlockReason.MdmPolicy => "Updates are managed by your organization. Contact IT for new versions.",
            AppUpdateBlockReason.AutoPreferenceOff => "Automatic update checks are turned off.",
            AppUpdateBlockReason.Throttled => "An update was checked recently. Try again later.",
            AppUpdateBlockReason.NotInstalled => "This build is not installed from the ZaltaNix Setup (for example Visual Studio / bin). Install the app to receive updates.",
            _ => "Updates are not available right now."
        };
    }

    /// <summary>
    /// Empty or whitespace messages get generic network advice. Longer ones are capped, so a
    /// 500-character message becomes 277 characters plus an ellipsis. Messages mentioning a
    /// checksum or hash get an integrity-failure preface.
    /// </summary>
    private static string FormatNetworkError(Exception ex)
    {
        var m = ex.Message;
        if (string.IsNullOrWhiteSpace(m))
            return "Something went wrong. Check your network connection and try again.";
        if (m.Length > 280)
            m = m[..277] + "…";
        if (m.Contains("checksum", StringComparison.OrdinalIgnoreCase)
            || m.Contains("hash", StringComparison.OrdinalIgnoreCase))
        {
            return $"The download failed integrity verification.\n\n{m}";
        }

        return m;
    }
}

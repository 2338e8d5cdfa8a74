/*
 * Decides whether the desktop app may look for an update, then checks, downloads and applies it
 * through a Velopack UpdateManager. A check first clears any earlier pending result. It then
 * combines the team's database flag, the policy flag, the user's automatic-check setting and the
 * last successful check time into a gate. Only when that gate passes and the app runs from an
 * installed location is the feed queried. A found update is kept as pending, and the download and
 * apply calls require it. Install state, channel, manager and pending update are cached in fields
 * shared under one lock.
 */
using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using Velopack;
using Velopack.Exceptions;
using Velopack.Locators;

namespace ZaltaNix.Services;

/// <summary>Velopack feed check/download/stage with admin team policy and install-kind gating.</summary>
public sealed class AppUpdateService : IAppUpdateService
{
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ISettingsService _settings;
    private readonly TimeProvider _time;
    private readonly ILogger<AppUpdateService> _logger;
    /// <summary>
    /// Guards every lazily filled field below. IsInstalled, Channel, the pending update and manager
    /// creation all take it, so two threads never build two managers.
    /// </summary>
    private readonly object _gate = new();
    private UpdateManager? _manager;
    private string? _channel;
    /// <summary>
    /// Null until first probed. GetOrCreateManager and a NotInstalledException both overwrite it,
    /// so later reads follow the manager's view rather than the file probe.
    /// </summary>
    private bool? _isInstalled;
    private UpdateInfo? _pending;

    public AppUpdateService(
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        ISettingsService settings,
        TimeProvider time,
        ILogger<AppUpdateService> logger)
    {
        _dbFactory = dbFactory;
        _settings = settings;
        _time = time;
        _logger = logger;
    }

    /// <summary>
    /// Probed once on first read and cached; the probe runs inside the lock so concurrent first
    /// reads share one result.
    /// </summary>
    public bool IsInstalled
    {
        get
        {
            lock (_gate)
            {
                if (_isInstalled.HasValue)
                    return _isInstalled.Value;

                _isInstalled = ProbeIsInstalled();
                return _isInstalled.Value;
            }
        }
    }

    public string Channel
    {
        get
        {
            lock (_gate)
            {
                if (_channel is not null)
                    return _channel;

                _channel = ResolveChannel();
                return _channel;
            }
        }
    }

    /// <summary>
    /// Recomputed on each read, but from the cached channel, so it stays fixed once the channel is
    /// resolved.
    /// </summary>
    public string FeedBaseUri => VelopackFeed.BaseUriForChannel(Channel);

    public bool HasPendingUpdate
    {
        get
        {
            lock (_gate)
                return _pending is not null;
        }
    }

    public async Task<AppUpdateGateResult> EvaluateGatesAsync(
        bool isManual,
        CancellationToken cancellationToken = default)
    {
        // The team flag is read first because it needs the database; the remaining inputs are read
        // synchronously from settings, install policy and the clock.
        var teamAllows = await LoadTeamAllowsUpdatesAsync(cancellationToken).ConfigureAwait(false);

        return AppUpdateGateEvaluator.Evaluate(
            teamAllowsUpdates: teamAllows,
            mdmDisablesPublic: InstallChannel.IsPublicAutoUpdateDisabledByPolicy,
            autoPrefEnabled: _settings.CheckForUpdatesAutomatically,
            isManual: isManual,
            lastSuccessfulCheckUtc: ReadLastCheckUtc(),
            nowUtc: _time.GetUtcNow());
    }

    public async Task<AppUpdateCheckResult> CheckForUpdatesAsync(
        bool isManual,
        CancellationToken cancellationToken = default)
    {
        // Dropping the old pending update first means a blocked, skipped or failed check leaves
        // nothing for DownloadPendingUpdateAsync or ApplyPendingUpdateAndRestart to act on.
        ClearPending();

        var gate = await EvaluateGatesAsync(isManual, cancellationToken).ConfigureAwait(false);
        if (!gate.Allowed)
        {
            _logger.LogDebug("Update check blocked: {Reason} (manual={Manual})", gate.Reason, isManual);
            return AppUpdateCheckResult.Blocked(gate, IsInstalled);
        }

        // Checked after the gate, so a policy block is reported with its own reason even on a
        // development build.
        if (!IsInstalled)
        {
            _logger.LogDebug("Update check skipped: not a Velopack install (dev/bin)");
            return AppUpdateCheckResult.Blocked(AppUpdateGateResult.Blocked(AppUpdateBlockReason.NotInstalled), false);
        }

        UpdateManager mgr;
        try
        {
            mgr = GetOrCreateManager();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to create UpdateManager");
            // A manager that cannot be built is reported the same way as a non-installed app
            // rather than thrown.
            return AppUpdateCheckResult.Blocked(AppUpdateGateResult.Blocked(AppUpdateBlockReason.NotInstalled), false);
        }

        try
        {
            var update = await mgr.CheckForUpdatesAsync().ConfigureAwait(false);
            // The time is stored whether or not an update was found; ReadLastCheckUtc feeds it
            // back into the gate on the next evaluation.
            await RecordSuccessfulCheckAsync().ConfigureAwait(false);

            var current = mgr.CurrentVersion?.ToString();
            var available = update?.TargetFullRelease?.Version?.ToString();

            if (update is not null)
                SetPending(update);

            _logger.LogInformation(
                "Update check complete. Current={Current} Available={Available}",
                current,
                available ?? "(none)");

            return new AppUpdateCheckResult(
                Gate: AppUpdateGateResult.Ok,
                IsInstalled: true,
                UpdateAvailable: update is not null,
                CurrentVersion: current,
                AvailableVersion: available);
        }
        catch (NotInstalledException)
        {
            // Caching false here makes later IsInstalled reads skip the file probe and report the
            // app as not installed.
            lock (_gate)
                _isInstalled = false;
            return AppUpdateCheckResult.Blocked(AppUpdateGateResult.Blocked(AppUpdateBlockReason.NotInstalled), false);
        }
        catch (Exception ex)
        {
            // Any other failure, including a feed error, is logged and passed on to the caller.
            _logger.LogWarning(ex, "Update check failed");
            throw;
        }
    }

    public async Task DownloadPendingUpdateAsync(
        Action<int>? progressPercent = null,
        CancellationToken cancellationToken = default)
    {
        // Throws InvalidOperationException unless the last check found an update.
        var update = RequirePending();
        var mgr = GetOrCreateManager();
        await mgr.DownloadUpdatesAsync(update, progressPercent, cancellationToken).ConfigureAwait(false);
    }

    public void ApplyPendingUpdateAndRestart()
    {
        var update = RequirePending();
        // Velopack applies a concrete release, so an update without a full target release is
        // rejected before the manager is touched.
        var target = update.TargetFullRelease ?? throw new InvalidOperationException("Pending update has no target release.");
        var mgr = GetOrCreateManager();
        mgr.ApplyUpdatesAndRestart(target);
    }

    private UpdateInfo RequirePending()
    {
        lock (_gate)
        {
            return _pending ?? throw new InvalidOperationException(
                "No pending update. Call CheckForUpdatesAsync and ensure UpdateAvailable is true first.");
        }
    }

    private void SetPending(UpdateInfo update)
    {
        lock (_gate)
            _pending = update;
    }

    private void ClearPending()
    {
        lock (_gate)
            _pending = null;
    }

    private UpdateManager GetOrCreateManager()
    {
        lock (_gate)
        {
            if (_manager is not null)
                return _manager;

            // Fills the same channel cache as the Channel property, so the feed used here and the
            // reported channel agree.
            _channel ??= ResolveChannel();
            var baseUri = VelopackFeed.BaseUriForChannel(_channel);
            _logger.LogDebug("Creating UpdateManager feed={Feed} channel={Channel}", baseUri, _channel);
            _manager = new UpdateManager(baseUri);
            // Replaces whatever the file probe cached with the manager's own install check.
            _isInstalled = _manager.IsInstalled;
            return _manager;
        }
    }

    private static bool ProbeIsInstalled()
    {
        try
        {
            var locator = VelopackLocator.Current ?? VelopackLocator.CreateDefaultForPlatform();
            if (locator is null)
                return false;

            // An install counts only when the locator reports both a root folder and an update
            // executable path, and that executable exists on disk; any locator exception means not
            // installed.
            return !string.IsNullOrWhiteSpace(locator.RootAppDir)
                && !string.IsNullOrWhiteSpace(locator.UpdateExePath)
                && File.Exists(locator.UpdateExePath);
        }
        catch
        {
            return false;
        }
    }

    private static string ResolveChannel()
    {
        try
        {
            // A channel recorded by the install is normalised; when it is blank or the locator
            // throws, the fixed fallback channel is returned.
            var locator = VelopackLocator.Current ?? VelopackLocator.CreateDefaultForPlatform();
            var fromInstall = locator?.Channel;
            if (!string.IsNullOrWhiteSpace(fromInstall))
                return VelopackFeed.NormalizeChannel(fromInstall);
        }
        catch
        {
            // dev / unknown install
        }

        return "beta";
    }

    private async Task<bool> LoadTeamAllowsUpdatesAsync(CancellationToken cancellationToken)
    {
        try
        {
            var tid = _settings.TeamId;
            // No team selected (null, zero or negative id) leaves updates allowed.
            if (tid is null or <= 0)
                return true;

            var db = await _dbFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            await using (db.ConfigureAwait(false))
            {
                var flag = await db.Teams
                    .AsNoTracking()
                    .Where(t => t.Id == tid.Value)
                    .Select(t => (bool?)t.CheckForUpdatesDesktop)
                    .FirstOrDefaultAsync(cancellationToken)
                    .ConfigureAwait(false);

                return flag ?? true;
            }
        }
        catch (Exception ex)
        {
            // A database failure is also treated as allowing the check, so the gate is then
            // decided by the other inputs.
            _logger.LogWarning(ex, "Team update flag load failed; allowing check");
            return true;
        }
    }

    private DateTimeOffset? ReadLastCheckUtc()
    {
        var raw = _settings.GetValue("last_velopack_update_check_utc", (string?)null);
        if (string.IsNullOrWhiteSpace(raw))
            return null;
        // RoundtripKind parses the "o" text written by RecordSuccessfulCheckAsync back with its
        // offset; unparsable text counts as never checked, the same as a missing value.
        return DateTimeOffset.TryParse(raw, null, System.Globalization.DateTimeStyles.RoundtripKind, out var dt)
            ? dt
            : null;
    }

    private Task RecordSuccessfulCheckAsync()
    {
        // Round-trip format keeps full precision and the offset, so ReadLastCheckUtc can parse it
        // exactly.
        var now = _time.GetUtcNow().ToString("o");
        return _settings.SetValueAsync("last_velopack_update_check_utc", now);
    }
}

using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Refit;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Services;

/// <summary>
/// The CRM half of "Update contacts": when the signed-in user's team takes its contacts from
/// Salesforce, asks the server to sync them from the CRM and polls the job until it ends, so the
/// contact download that follows sees the synced rows.
/// </summary>
public sealed class UserContactCrmSyncService
{
    private readonly IUserContactCrmSyncApi _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ISettingsService _settings;
    private readonly ILogger<UserContactCrmSyncService> _logger;

    /// <summary>Pause between two status polls.</summary>
    internal TimeSpan PollInterval { get; init; } = TimeSpan.FromSeconds(2);

    /// <summary>How long a sync is waited for before the download goes ahead without it.</summary>
    internal TimeSpan MaxWait { get; init; } = TimeSpan.FromMinutes(5);

    public UserContactCrmSyncService(
        IUserContactCrmSyncApi api,
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        ISettingsService settings,
        ILogger<UserContactCrmSyncService> logger)
    {
        _api = api;
        _dbFactory = dbFactory;
        _settings = settings;
        _logger = logger;
    }

    /// <summary>
    /// The user to sync for and the CRM name to show, or null when there is no signed-in user or
    /// the team has no enabled Salesforce CRM (the download then runs straight away).
    /// </summary>
    public async Task<UserContactCrmTeam?> FindSalesforceTeamAsync(CancellationToken ct)
    {
        if (_settings.UserId is not { } userId || _settings.TeamId is not { } teamId)
            return null;

        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        var team = await db.Teams.AsNoTracking()
            .Where(t => t.Id == teamId)
            .Select(t => new { t.CrmEnabled, t.CrmProvider, t.CrmName, t.CrmProviderName })
            .FirstOrDefaultAsync(ct);

        if (team is null || !team.CrmEnabled
            || !string.Equals(team.CrmProvider?.Trim(), "salesforce", StringComparison.OrdinalIgnoreCase))
            return null;

        return new UserContactCrmTeam(
            userId,
            UserContactCreateAccess.CrmDisplayName(team.CrmName, team.CrmProviderName) ?? "Salesforce");
    }

    /// <summary>
    /// Starts the sync from the contacts watermark and waits for it to end. Failures become an
    /// alert and the download still follows; only a rejected sign-in stops the update.
    /// </summary>
    public async Task<UserContactCrmSyncResult> WaitAsync(UserContactCrmTeam team, CancellationToken ct)
    {
        try
        {
            await _api.StartAsync(team.UserId, _settings.GetUserContactsSyncedAt(), ct);
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
        {
            // A sync for this user is already running; waiting for it serves just as well.
            _logger.LogInformation("CRM contact sync already running for user {UserId}", team.UserId);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Could not start the CRM contact sync");
            return Failed(ex, $"Could not start syncing contacts from {team.DisplayName}.");
        }

        var deadline = DateTime.UtcNow + MaxWait;
        while (true)
        {
            await Task.Delay(PollInterval, ct);

            UserContactCrmSyncStatusResponse status;
            try
            {
                status = await _api.StatusAsync(team.UserId, ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogWarning(ex, "Could not read the CRM contact sync status");
                return Failed(ex, $"Could not check the sync from {team.DisplayName}.");
            }

            var state = ParseState(status.State);
            switch (state)
            {
                case UserContactCrmSyncState.Queued:
                case UserContactCrmSyncState.Running:
                    if (DateTime.UtcNow >= deadline)
                    {
                        _logger.LogWarning("CRM contact sync still {State} after {Wait}", state, MaxWait);
                        return new UserContactCrmSyncResult(
                            UserContactCrmSyncFollowUp.Download,
                            $"{team.DisplayName} is still syncing your contacts. Update again in a few minutes to get the rest.");
                    }
                    continue;

                case UserContactCrmSyncState.Failed:
                    var detail = UserContactCrmSyncRules.Trimmed(status.Message) ?? UserContactCrmSyncRules.Trimmed(status.Reason);
                    _logger.LogWarning("CRM contact sync failed: {Detail}", detail);
                    return new UserContactCrmSyncResult(
                        UserContactCrmSyncFollowUp.Download,
                        detail is null
                            ? $"Syncing contacts from {team.DisplayName} failed."
                            : $"Syncing contacts from {team.DisplayName} failed: {detail}");

                case UserContactCrmSyncState.Unknown:
                    _logger.LogWarning("CRM contact sync reported unknown state {State}", status.State);
                    return new UserContactCrmSyncResult(UserContactCrmSyncFollowUp.Download, null);

                default:
                    // Idle or Succeeded: nothing is running any more.
                    return new UserContactCrmSyncResult(UserContactCrmSyncFollowUp.Download, null);
            }
        }
    }

    /// <summary>A rejected sign-in stops the update; any other failure still downloads.</summary>
    private static UserContactCrmSyncResult Failed(Exception ex, string alert) =>
        ex is ApiException { StatusCode: HttpStatusCode.Unauthorized }
            ? new UserContactCrmSyncResult(UserContactCrmSyncFollowUp.Stop, null)
            : new UserContactCrmSyncResult(UserContactCrmSyncFollowUp.Download, alert);

    internal static UserContactCrmSyncState ParseState(string? state) =>
        state?.Trim().ToLowerInvariant() switch
        {
            null or "" or "idle" or "none" => UserContactCrmSyncState.Idle,
            "queued" or "pending" or "waiting" => UserContactCrmSyncState.Queued,
            "running" or "processing" or "in_progress" or "syncing" or "started" => UserContactCrmSyncState.Running,
            "succeeded" or "success" or "completed" or "complete" or "done" or "finished" => UserContactCrmSyncState.Succeeded,
            "failed" or "failure" or "error" => UserContactCrmSyncState.Failed,
            _ => UserContactCrmSyncState.Unknown,
        };
}

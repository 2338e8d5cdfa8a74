/*
 * Builds the current user's team capability flags. It reads the user id from settings, loads that
 * user's team id, role and greeting, then loads the team's feature and contact-field switches and
 * packs them into a TeamCapabilities. A missing user id, user row or team row ends the call early
 * with TeamCapabilities.Defaults. Any exception inside is logged and also yields the defaults, so
 * GetAsync itself does not throw. Each call creates and disposes its own context from the factory,
 * so calls share no tracked state.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

/// <inheritdoc cref="ITeamCapabilitiesService"/>
public sealed class TeamCapabilitiesService : ITeamCapabilitiesService
{
    /// <summary>
    /// A factory rather than one context, so every GetAsync call works on a short-lived context of
    /// its own.
    /// </summary>
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    /// <summary>
    /// Supplies the current user id; a null id means no user is set and the defaults are returned.
    /// </summary>
    private readonly ISettingsService _settings;
    private readonly ILogger<TeamCapabilitiesService> _logger;

    public TeamCapabilitiesService(
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        ISettingsService settings,
        ILogger<TeamCapabilitiesService> logger)
    {
        _dbFactory = dbFactory;
        _settings = settings;
        _logger = logger;
    }

    public async Task<TeamCapabilities> GetAsync(CancellationToken cancellationToken = default)
    {
        // The try covers context creation and both queries, so a cancelled token's
        // OperationCanceledException also lands in the catch and returns defaults instead of
        // propagating.
        try
        {
            await using var dbContext = await _dbFactory.CreateDbContextAsync(cancellationToken);

            // Resolve the current user up front so the capabilities mirror "my role in my team".
            var userId = _settings.UserId;
            if (userId is null)
            {
                return TeamCapabilities.Defaults;
            }

            // Project to an anonymous type so only the columns we need are materialised.
            var user = await dbContext.Users.AsNoTracking()
                .Where(u => u.Id == userId.Value)
                .Select(u => new { u.TeamId, u.CurrentTeamRole, u.DefaultGreetingType })
                .FirstOrDefaultAsync(cancellationToken);

            // No user row exists for the stored id.
            if (user is null)
            {
                return TeamCapabilities.Defaults;
            }

            // Project to an anonymous type so only the columns we need are materialised.
            var team = await dbContext.Teams.AsNoTracking()
                .Where(t => t.Id == user.TeamId)
                .Select(t => new
                {
                    t.MembersCanCreateContacts,
                    t.AdminsCanCreateContacts,
                    t.CrmName,
                    t.CrmProviderName,
                    t.UserContactAddressEnabled,
                    t.UserContactUsStateRequired,
                    t.UserContactCompanyNameEnabled,
                    t.UserContactMedicalFieldsEnabled,
                    t.UserContactLeadSourceEnabled,
                    t.UserContactLevelEnabled,
                    t.UserContactTierEnabled,
                    t.UserContactSegmentEnabled,
                    t.UserContactTypeEnabled,
                    t.UserContactRoleEnabled,
                    t.UserContactTerritoryEnabled,
                    t.UserContactExternalIdEnabled,
                    t.BookmarksEnabled,
                    t.PlaylistsEnabled,
                    t.PresentationAnnotationsEnabled,
                    t.ScheduleEmailsEnabled,
                    t.CampaignsEnabled,
                    t.EngagementScoreEnabled,
                    t.PowerpointEnabled,
                    t.ExcelEnabled,
                    t.WordEnabled
                })
                .FirstOrDefaultAsync(cancellationToken);

            // The user's TeamId matched no team row, so there are no team switches to report.
            if (team is null)
            {
                return TeamCapabilities.Defaults;
            }

            // Membership comes from the user's own role, not from the team row, while the CRM
            // display name is derived from both CrmName and CrmProviderName.
            var isMember = UserContactCreateAccess.IsTeamMember(user.CurrentTeamRole);
            var crmName = UserContactCreateAccess.CrmDisplayName(team.CrmName, team.CrmProviderName);
            // A blank or whitespace-only greeting such as "  " becomes null, so consumers only
            // need a null check.
            var greeting = string.IsNullOrWhiteSpace(user.DefaultGreetingType) ? null : user.DefaultGreetingType;

            // Arguments are positional and their order differs from the projection:
            // UserContactUsStateRequired and PlaylistsEnabled come last. When adding a flag,
            // follow the TeamCapabilities constructor order, not the query order.
            return new TeamCapabilities(
                team.MembersCanCreateContacts,
                team.AdminsCanCreateContacts,
                isMember,
                crmName,
                greeting,
                team.UserContactAddressEnabled,
                team.UserContactCompanyNameEnabled,
                team.UserContactMedicalFieldsEnabled,
                team.UserContactLeadSourceEnabled,
                team.UserContactLevelEnabled,
                team.UserContactTierEnabled,
                team.UserContactSegmentEnabled,
                team.UserContactTypeEnabled,
                team.UserContactRoleEnabled,
                team.UserContactTerritoryEnabled,
                team.UserContactExternalIdEnabled,
                team.BookmarksEnabled,
                team.PresentationAnnotationsEnabled,
                team.ScheduleEmailsEnabled,
                team.CampaignsEnabled,
                team.EngagementScoreEnabled,
                team.PowerpointEnabled,
                team.ExcelEnabled,
                team.WordEnabled,
                team.UserContactUsStateRequired,
                team.PlaylistsEnabled);
        }
        catch (Exception ex)
        {
            // Swallowing the error keeps the UI on default capabilities; the warning is the only
            // trace of the failure.
            _logger.LogWarning(ex, "Failed to load team capabilities; using defaults");
            return TeamCapabilities.Defaults;
        }
    }
}

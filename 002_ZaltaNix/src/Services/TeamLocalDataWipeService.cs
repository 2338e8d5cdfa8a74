using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Data;
using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

/// <summary>
/// Removes the data that belongs to the current team once the user has switched to another team
/// (in Settings or on the server): the catalog, contacts and lists, templates and fragments,
/// events, CRM records, scanned cards, SMS conversations and the downloaded presentation files.
/// The user and team rows, device sessions and events, logs, search analytics, PDF bookmarks and
/// storage entries are kept; the next sync fills the new team's data in.
/// </summary>
public sealed class TeamLocalDataWipeService
{
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ILogger<TeamLocalDataWipeService> _logger;

    public TeamLocalDataWipeService(
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        ILogger<TeamLocalDataWipeService> logger)
    {
        _dbFactory = dbFactory;
        _logger = logger;
    }

    public async Task WipeTeamScopedDataAsync(CancellationToken ct = default)
    {
        await using (var db = await _dbFactory.CreateDbContextAsync(ct).ConfigureAwait(false))
        {
            // One transaction, so a failure leaves the old team's data whole rather than half gone.
            await using var tx = await db.Database.BeginTransactionAsync(ct).ConfigureAwait(false);

            // Presentations and contacts leave their FTS tables through the delete triggers.
            await db.PresentationFiles.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.PresentationBookmarks.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.PresentationLabels.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.FolderPresentations.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.Presentations.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.Folders.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.Labels.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.Products.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.PlaylistPresentations.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.PlaylistPendingEdits.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.Playlists.ExecuteDeleteAsync(ct).ConfigureAwait(false);

            await db.UserContactEmailListMemberships.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.UserContactSearchFilters.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.UserContacts.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.ContactSalutations.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.MailcoachSubscribers.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.EmailLists.ExecuteDeleteAsync(ct).ConfigureAwait(false);

            await db.ShareTemplateSubjectLines.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.ShareTemplateCustomTags.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.ShareTemplateRecent.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.ShareTemplates.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.EmailFragmentTemplates.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.EmailFragments.ExecuteDeleteAsync(ct).ConfigureAwait(false);

            await db.FormResponses.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.EventForms.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.Attendees.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.Events.ExecuteDeleteAsync(ct).ConfigureAwait(false);

            await db.CustomerDeviceSessions.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.Customers.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.CrmUsers.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.CrmAddresses.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.CrmSyncState.ExecuteDeleteAsync(ct).ConfigureAwait(false);

            await db.ScannedContacts.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.SinchMessages.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.SinchConversations.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.SinchContacts.ExecuteDeleteAsync(ct).ConfigureAwait(false);
            await db.SinchTemplates.ExecuteDeleteAsync(ct).ConfigureAwait(false);

            // These two index tables hold their own copy of the rows and have no triggers.
            await db.Database.ExecuteSqlRawAsync("DELETE FROM attendees_fts", ct).ConfigureAwait(false);
            await db.Database.ExecuteSqlRawAsync("DELETE FROM customers_fts", ct).ConfigureAwait(false);

            await tx.CommitAsync(ct).ConfigureAwait(false);
        }

        // The files belong to the old team's presentations, whose rows are gone; a file still open
        // in a viewer is left for the next wipe rather than failing the switch.
        var presentationsFolder = Path.Combine(ZaltaNixPaths.LocalFolder, "presentations");
        try
        {
            if (Directory.Exists(presentationsFolder))
                Directory.Delete(presentationsFolder, recursive: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Could not delete all presentation files after the team switch");
        }

        _logger.LogInformation("Team-scoped local data wiped");
    }
}

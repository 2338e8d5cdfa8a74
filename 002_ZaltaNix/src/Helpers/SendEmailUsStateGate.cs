using Microsoft.Extensions.Logging;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Services;

namespace ZaltaNix.Helpers;

/// <summary>
/// When USPS tagging is on, returns list/contact recipients that are missing a US state
/// (so the user can fix them before send).
/// </summary>
public static class SendEmailUsStateGate
{
    public static async Task<IReadOnlyList<string>> EvaluateAsync(
        SendEmailComposeSession session,
        UserContactDataService contacts,
        ILogger logger,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(contacts);
        ArgumentNullException.ThrowIfNull(logger);

        // With the USPS requirement off no lookup is made and nobody is reported.
        if (!session.RequiresUsState)
        {
            return [];
        }

        var listIds = session.Draft.EmailListIds;

        try
        {
            // Attached lists take precedence; individual contact ids are checked only when no list
            // is attached.
            if (listIds.Count > 0)
            {
                return await contacts.EmailsMissingUsStateOnListsAsync(listIds, cancellationToken)
                    .ConfigureAwait(false);
            }

            return await contacts.EmailsMissingUsStateAsync(
                    session.Draft.RecipientContactIds,
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Fail open on gate errors so a flaky validate call does not strand the user.
            logger.LogError(ex, "US state send gate failed");
            return [];
        }
    }
}

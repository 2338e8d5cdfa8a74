/*
 * Decides whether contacts can join a Quick Share audience when a US state is required, checking
 * each contact's Country and AdministrativeArea through UserContactUsState. DecideAdd picks the UI
 * action for a single contact, ShouldCommitSave judges the result of a save, and BlockMessageAsync
 * builds a blocking message for a batch of emails.
 */
namespace ZaltaNix.Helpers;

using ZaltaNix.Data.Entities;
using ZaltaNix.Services;
using Microsoft.Extensions.Logging;

public static class QuickShareAudience
{
    public readonly record struct AddDecision(AddKind Kind, string? Notice);

    public enum AddKind
    {
        Add,
        OpenCreate,
        OpenEdit,
        DenyCreate,
    }

    /// <summary>
    /// With no requirement, every contact is added. An unknown contact opens a create form only
    /// when creation is allowed, and a known contact without a valid state opens an edit form with
    /// a notice.
    /// </summary>
    public static AddDecision DecideAdd(
        bool requiresUsState,
        bool canCreateContacts,
        UserContactEntity? contact)
    {
        if (!requiresUsState)
            return new AddDecision(AddKind.Add, null);

        if (contact is null)
        {
            if (!canCreateContacts)
                return new AddDecision(AddKind.DenyCreate, null);

            return new AddDecision(
                AddKind.OpenCreate,
                "Enter a US state before adding this contact.");
        }

        if (UserContactUsState.IsSatisfied(contact.Country, contact.AdministrativeArea))
            return new AddDecision(AddKind.Add, null);

        return new AddDecision(
            AddKind.OpenEdit,
            "Enter a US state before adding this contact.");
    }

    /// <summary>
    /// A null result means nothing was saved, so it is never committed, even when no state is
    /// required.
    /// </summary>
    public static bool ShouldCommitSave(bool requiresUsState, UserContactEntity? saved)
    {
        if (saved is null)
            return false;

        if (!requiresUsState)
            return true;

        return UserContactUsState.IsSatisfied(saved.Country, saved.AdministrativeArea);
    }

    public static async Task<string?> BlockMessageAsync(
        UserContactDataService contacts,
        IReadOnlyCollection<string> emails,
        bool requiresUsState,
        ILogger logger,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(contacts);
        ArgumentNullException.ThrowIfNull(emails);
        ArgumentNullException.ThrowIfNull(logger);

        // Null means nothing blocks; this is returned when no state is required or there are no
        // emails.
        if (!requiresUsState || emails.Count == 0)
            return null;

        try
        {
            IReadOnlyList<string> missing =
                await contacts.EmailsMissingUsStateAmongAsync(emails, cancellationToken).ConfigureAwait(false);
            if (missing.Count == 0)
                return null;

            string message = UserContactUsState.AudienceMessage(missing);
            return message.Length == 0 ? null : message;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Cancellation is rethrown above. Any other failure is logged, and the message is
            // built from every email, treating the whole batch as missing a state.
            logger.LogError(ex, "Quick Share US state check failed");
            string message = UserContactUsState.AudienceMessage(emails);
            return message.Length == 0 ? null : message;
        }
    }
}

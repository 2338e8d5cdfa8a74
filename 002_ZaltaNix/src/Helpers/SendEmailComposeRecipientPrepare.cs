/*
 * Turns raw add-path inputs into committed compose recipients. The instance holds three delegates:
 * email verification, a last-message-bounce lookup and an online check. PrepareForAddAsync passes
 * these into the session's own preparation routine, and FromApi binds the first two to the API.
 * HydratePrefillContactsAsync looks up each id-only row seeded into the session. It removes rows
 * that cannot be found and adds prepared recipients for the ones it finds.
 */
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Helpers;

/// <summary>
/// Resolves ambiguous add-path inputs to committed EmailComposeRecipient.
/// </summary>
public sealed class SendEmailComposeRecipientPrepare
{
    /// <summary>Body when every startup id fails to hydrate (no committed contacts).</summary>
    public const string PrefillUnresolvedMessage =
        "A prefilled recipient couldn't be loaded. Add them from your contacts or try again when online.";

    private readonly Func<string, CancellationToken, Task<EmailVerificationVerifyResponse>> _verifyEmail;
    private readonly Func<string, CancellationToken, Task<bool>> _didLastMessageBounce;
    private readonly Func<bool> _isOnline;

    public SendEmailComposeRecipientPrepare(
        Func<string, CancellationToken, Task<EmailVerificationVerifyResponse>> verifyEmail,
        Func<string, CancellationToken, Task<bool>> didLastMessageBounce,
        Func<bool> isOnline)
    {
        // All three delegates are required, so a constructed instance always has every check
        // available.
        _verifyEmail = verifyEmail ?? throw new ArgumentNullException(nameof(verifyEmail));
        _didLastMessageBounce = didLastMessageBounce ?? throw new ArgumentNullException(nameof(didLastMessageBounce));
        _isOnline = isOnline ?? throw new ArgumentNullException(nameof(isOnline));
    }

    /// <summary>Wires the existing send-email verification and bounce endpoints.</summary>
    public static SendEmailComposeRecipientPrepare FromApi(IZaltaNixApi api, Func<bool> isOnline)
    {
        ArgumentNullException.ThrowIfNull(api);
        ArgumentNullException.ThrowIfNull(isOnline);
        return new SendEmailComposeRecipientPrepare(
            async (email, ct) =>
            {
                // The API calls take no token, so cancellation is checked only before and after
                // each request; a request already in flight runs to completion, and its result is
                // discarded by the throw.
                ct.ThrowIfCancellationRequested();
                var r = await api.VerifyEmailAsync(new EmailVerificationVerifyRequest { Email = email });
                ct.ThrowIfCancellationRequested();
                return r;
            },
            async (email, ct) =>
            {
                ct.ThrowIfCancellationRequested();
                var r = await api.DidLastMessageBounceAsync(email);
                ct.ThrowIfCancellationRequested();
                return r.DidLastMessageBounce;
            },
            isOnline);
    }

    /// <summary>Map a stored contact row to compose recipient (status from column or unknown).</summary>
    public static SendEmailComposeRecipient FromContact(UserContactEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        // Null name and email become empty strings, and the stored status text goes through
        // EmailDeliverabilityStatus.TryParse.
        return new SendEmailComposeRecipient(
            entity.Id,
            entity.Name ?? string.Empty,
            entity.Email ?? string.Empty,
            EmailDeliverabilityStatus.TryParse(entity.EmailDeliverabilityStatus),
            null);
    }

    /// <summary>Prepare a committed row for swallow/overlay add.</summary>
    public Task<SendEmailComposeRecipient> PrepareForAddAsync(
        SendEmailComposeSession session,
        SendEmailComposeRecipient recipient,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(session);
        // The online flag is sampled once per call, so a connectivity change during preparation is
        // not seen by that call.
        return session.PrepareRecipientForAddAsync(
            recipient,
            _verifyEmail,
            _didLastMessageBounce,
            _isOnline(),
            ct);
    }

    /// <summary>
    /// Replace id-only placeholders (deep-link contact_id) with prepared committed rows.
    /// Removes ids that cannot be loaded — never leaves silent broken state.
    /// </summary>
    /// <returns>Count of unresolved ids removed.</returns>
    public async Task<int> HydratePrefillContactsAsync(
        SendEmailComposeSession session,
        Func<int, CancellationToken, Task<UserContactEntity?>> getContactById,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(getContactById);

        // Placeholders are rows with neither a display name nor an email; the list is copied first
        // because the loop removes from and adds to session.Recipients.
        var placeholders = session.Recipients.Where(r => !r.HasDisplayName && string.IsNullOrWhiteSpace(r.Email)).ToList();
        if (placeholders.Count == 0)
        {
            return 0;
        }

        var unresolved = 0;
        foreach (var placeholder in placeholders)
        {
            ct.ThrowIfCancellationRequested();
            // A null entity means the id could not be loaded; its row is removed and counted in
            // the returned total.
            var entity = await getContactById(placeholder.Id, ct).ConfigureAwait(false);
            if (entity == null)
            {
                session.RemoveRecipient(placeholder.Id);
                unresolved++;
                continue;
            }

            var prepared = await PrepareForAddAsync(session, FromContact(entity), ct).ConfigureAwait(false);

            // The count returned on cancel covers only the removals made before this point.
            if (ct.IsCancellationRequested)
            {
                // Leave placeholder for retry rather than removing on cancel.
                return unresolved;
            }

            // Adding comes after the cancel check, so a result prepared under a cancelled token is
            // not committed.
            session.AddRecipient(prepared);
        }

        return unresolved;
    }
}

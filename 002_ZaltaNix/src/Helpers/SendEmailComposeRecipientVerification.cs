/*
 * Turns verify and bounce-check responses into a gate result, applies that result to a compose
 * recipient, and sorts recipients into blocked and caution groups. EvaluateGate produces the
 * result, and Applying copies the recipient with the new deliverability and hard-block reason. The
 * gate fails open: a failed call, a missing response, verification not being allowed, or an
 * unknown bounce state all allow sending. Only an invalid verify result or a confirmed prior
 * bounce blocks. StrippingVerificationState clears both fields, so ShouldAutoVerify is true again
 * for the returned recipient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Helpers;

/// <summary>
/// Classifies verify/lookup results for Send Email compose.
/// </summary>
public static class SendEmailComposeRecipientVerification
{
    /// <summary>
    /// Verification should run when no status is known or it is still Tbd.
    /// </summary>
    public static bool ShouldAutoVerify(EmailDeliverabilityKind? deliverability) =>
        deliverability is null or EmailDeliverabilityKind.Tbd;

    public static string NormalizedEmail(string? email) =>
        (email ?? string.Empty).Trim().ToLowerInvariant();

    public static bool IsBlockedForSend(EmailDeliverabilityKind? kind) =>
        kind is EmailDeliverabilityKind.Invalid or EmailDeliverabilityKind.RejectedAtSend;

    /// <summary>
    /// Accepted is grouped with Tbd and Unknown as not confirmed deliverable, while a null kind is
    /// not uncertain.
    /// </summary>
    public static bool IsUncertainDeliverability(EmailDeliverabilityKind? kind) =>
        kind is EmailDeliverabilityKind.Tbd or EmailDeliverabilityKind.Unknown or EmailDeliverabilityKind.Accepted;

    /// <summary>
    /// Check order matters: failures and a null verify are handled before any field is read.
    /// Invalid is checked before the bounce flag, so an invalid address is blocked as WillBounce
    /// even when didBounce is true or null.
    /// </summary>
    public static SendEmailComposeVerifyGateResult EvaluateGate(
        EmailVerificationVerifyResponse? verify,
        bool? didBounce,
        bool anyCallFailed)
    {
        if (anyCallFailed)
        {
            return new SendEmailComposeVerifyGateResult.FailOpenAllow(EmailDeliverabilityKind.Tbd);
        }

        if (verify is null)
        {
            return new SendEmailComposeVerifyGateResult.FailOpenAllow(EmailDeliverabilityKind.Tbd);
        }

        if (!verify.AllowsVerification)
        {
            return new SendEmailComposeVerifyGateResult.FailOpenAllow(
                verify.DeliverabilityStatus ?? EmailDeliverabilityKind.Tbd);
        }

        if (verify.IsInvalid)
        {
            // If the service flags the address invalid but reports a non-blocking kind such as
            // Valid, Invalid is substituted. The stored kind then agrees with the block, and
            // IsBlockedForSend stays true for it.
            var deliverability = verify.DeliverabilityStatus ?? EmailDeliverabilityKind.Invalid;
            if (!IsBlockedForSend(deliverability))
            {
                deliverability = EmailDeliverabilityKind.Invalid;
            }

            return new SendEmailComposeVerifyGateResult.HardBlockWillBounce(deliverability);
        }

        // The bounce check gave no answer, so sending is allowed with whatever kind verify
        // reported.
        if (didBounce is null)
        {
            return new SendEmailComposeVerifyGateResult.FailOpenAllow(
                verify.DeliverabilityStatus ?? EmailDeliverabilityKind.Tbd);
        }

        if (didBounce.Value)
        {
            return SendEmailComposeVerifyGateResult.HardBlockPriorBounce.Instance;
        }

        // Verify passed and no prior bounce was found; a missing status defaults to Valid.
        return new SendEmailComposeVerifyGateResult.Accept(
            verify.DeliverabilityStatus ?? EmailDeliverabilityKind.Valid);
    }

    public static SendEmailComposeRecipient Applying(
        SendEmailComposeVerifyGateResult result,
        SendEmailComposeRecipient recipient)
    {
        ArgumentNullException.ThrowIfNull(result);
        ArgumentNullException.ThrowIfNull(recipient);

        // Each branch builds a new recipient with the same Id, Name and Email. Accept and
        // FailOpenAllow clear the block reason, and the two hard-block cases set it. PriorBounce
        // keeps the recipient's existing kind. FailOpenAllow prefers the gate's kind, then the
        // existing one, then Tbd. Any other result subtype returns the recipient unchanged.
        return result switch
        {
            SendEmailComposeVerifyGateResult.Accept accept => new SendEmailComposeRecipient(
                recipient.Id,
                recipient.Name,
                recipient.Email,
                accept.Deliverability,
                null),
            SendEmailComposeVerifyGateResult.HardBlockWillBounce block => new SendEmailComposeRecipient(
                recipient.Id,
                recipient.Name,
                recipient.Email,
                block.Deliverability,
                SendEmailComposeHardBlockReason.WillBounce),
            SendEmailComposeVerifyGateResult.HardBlockPriorBounce => new SendEmailComposeRecipient(
                recipient.Id,
                recipient.Name,
                recipient.Email,
                recipient.Deliverability ?? EmailDeliverabilityKind.Tbd,
                SendEmailComposeHardBlockReason.PriorBounce),
            SendEmailComposeVerifyGateResult.FailOpenAllow open => new SendEmailComposeRecipient(
                recipient.Id,
                recipient.Name,
                recipient.Email,
                open.Deliverability ?? recipient.Deliverability ?? EmailDeliverabilityKind.Tbd,
                null),
            _ => recipient
        };
    }

    public static SendEmailComposeRecipient StrippingVerificationState(SendEmailComposeRecipient recipient)
    {
        ArgumentNullException.ThrowIfNull(recipient);

        return new SendEmailComposeRecipient(
            recipient.Id,
            recipient.Name,
            recipient.Email,
            null,
            null);
    }

    public static IReadOnlyList<SendEmailComposeRecipient> HardBlocked(
        IEnumerable<SendEmailComposeRecipient> recipients) =>
        recipients.Where(r => r.IsHardBlockedForSend).ToList();

    /// <summary>
    /// Everything hard-blocked except PriorBounce, so this list and PriorBounceBlocked split
    /// HardBlocked between them.
    /// </summary>
    public static IReadOnlyList<SendEmailComposeRecipient> WillBounceBlocked(
        IEnumerable<SendEmailComposeRecipient> recipients) =>
        HardBlocked(recipients)
            .Where(r => r.HardBlockReason != SendEmailComposeHardBlockReason.PriorBounce)
            .ToList();

    public static IReadOnlyList<SendEmailComposeRecipient> PriorBounceBlocked(
        IEnumerable<SendEmailComposeRecipient> recipients) =>
        HardBlocked(recipients)
            .Where(r => r.HardBlockReason == SendEmailComposeHardBlockReason.PriorBounce)
            .ToList();

    /// <summary>
    /// Hard-blocked recipients are excluded, so a recipient shows up in the blocked lists or the
    /// caution list, never both.
    /// </summary>
    public static IReadOnlyList<SendEmailComposeRecipient> CautionDeliverability(
        IEnumerable<SendEmailComposeRecipient> recipients) =>
        recipients
            .Where(r => !r.IsHardBlockedForSend && IsUncertainDeliverability(r.Deliverability))
            .ToList();
}

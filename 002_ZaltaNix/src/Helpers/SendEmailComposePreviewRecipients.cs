/*
 * Projects compose recipients and stored subscribers into one preview addressee type, then uses
 * those rows to drive the preview recipient switcher. EffectiveUserContactId and ToSummary each
 * walk a fixed fallback chain, so the control has an id to request and a line to show before the
 * user picks anyone. Equality compares id, label and email together, so rows built separately from
 * the same data compare equal.
 */
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.EmailCompose;

namespace ZaltaNix.Helpers;

/// <summary>Outside-of-send preview addressee projection (no network, no overlay mutation).</summary>
public sealed class SendEmailComposePreviewRecipient : IEquatable<SendEmailComposePreviewRecipient>
{
    public int? UserContactId { get; }

    public string Label { get; }

    public string Email { get; }

    public SendEmailComposePreviewRecipient(int? userContactId, string label, string email)
    {
        UserContactId = userContactId;
        // Label is normalized to empty, but Email is kept as given; AddressedLabel falls back to
        // the label alone when the email is blank.
        Label = label ?? string.Empty;
        Email = email;
    }

    /// <summary>Single-value dropdown line matching compose chip style(display name + address).</summary>
    public string AddressedLabel
    {
        get
        {
            if (string.IsNullOrWhiteSpace(Email) || string.Equals(Email, Label, StringComparison.Ordinal))
            {
                return Label;
            }

            return Label + " <" + Email + ">";
        }
    }

    public bool Equals(SendEmailComposePreviewRecipient? other)
    {
        if (other == null)
        {
            return false;
        }

        // Two rows with null ids are equal when their label and email also match.
        return UserContactId == other.UserContactId
               && Label == other.Label
               && Email == other.Email;
    }

    public override bool Equals(object? obj) => Equals(obj as SendEmailComposePreviewRecipient);

    /// <summary>
    /// Hashes the same three fields Equals compares, so equal rows always hash alike.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(UserContactId, Label, Email);
}

/// <summary>Pure helpers for Present/Distribute preview recipient control.</summary>
public static class SendEmailComposePreviewRecipients
{
    /// <summary>Max cached/server subscribers listed in the switcher dropdown.</summary>
    public const int SwitcherLimit = 100;

    /// <summary>Resting summary when there is no selection and no usable fallback source.</summary>
    public const string NoRecipientsYet = "No recipients yet";

    public static SendEmailComposePreviewRecipient FromContact(SendEmailComposeRecipient recipient)
    {
        ArgumentNullException.ThrowIfNull(recipient);
        return new SendEmailComposePreviewRecipient(
            recipient.Id,
            recipient.ChipLabel,
            recipient.Email);
    }

    public static SendEmailComposePreviewRecipient FromSubscriber(MailcoachSubscriberEntity subscriber)
    {
        ArgumentNullException.ThrowIfNull(subscriber);
        // With one name part missing, Trim leaves only the other; FirstName "Ana" with LastName
        // null gives "Ana". If both are empty, the email becomes the label.
        var name = (subscriber.FirstName + " " + subscriber.LastName).Trim();
        var label = string.IsNullOrEmpty(name) ? subscriber.Email : name;
        return new SendEmailComposePreviewRecipient(subscriber.UserContactId, label, subscriber.Email);
    }

    public static IReadOnlyList<SendEmailComposePreviewRecipient> FromContacts(
        IReadOnlyList<SendEmailComposeRecipient> recipients)
    {
        ArgumentNullException.ThrowIfNull(recipients);
        var rows = new List<SendEmailComposePreviewRecipient>(recipients.Count);
        foreach (var recipient in recipients)
        {
            rows.Add(FromContact(recipient));
        }

        return rows;
    }

    public static IReadOnlyList<SendEmailComposePreviewRecipient> FromSubscribers(
        IReadOnlyList<MailcoachSubscriberEntity> subscribers)
    {
        ArgumentNullException.ThrowIfNull(subscribers);
        var rows = new List<SendEmailComposePreviewRecipient>(subscribers.Count);
        foreach (var subscriber in subscribers)
        {
            rows.Add(FromSubscriber(subscriber));
        }

        return rows;
    }

    /// <summary>User-contact id for subscriber-preview request (selection → draft → first option).</summary>
    public static int? EffectiveUserContactId(
        SendEmailComposePreviewRecipient? selected,
        IReadOnlyList<int> draftRecipientIds,
        IReadOnlyList<SendEmailComposePreviewRecipient> options)
    {
        // A selected row without an id does not end the chain; the lookup moves on to the draft
        // ids.
        if (selected?.UserContactId is { } id)
        {
            return id;
        }

        if (draftRecipientIds.Count > 0)
        {
            // The first draft id wins over every option, even options that have ids.
            return draftRecipientIds[0];
        }

        // Options without an id are skipped; the result is null only when no source supplies an
        // id.
        foreach (var option in options)
        {
            if (option.UserContactId is { } optionId)
            {
                return optionId;
            }
        }

        return null;
    }

    /// <summary>Collapsed switcher line (sent-card summary when there is no concrete subscriber id).</summary>
    public static string ToSummary(
        SendEmailComposePreviewRecipient? selected,
        IReadOnlyList<SendEmailComposePreviewRecipient> options,
        string? attachedListName)
    {
        if (selected != null)
        {
            return selected.AddressedLabel;
        }

        // Draft ids are not consulted here, and the first option is shown even if it has no id.
        if (options.Count > 0)
        {
            return options[0].AddressedLabel;
        }

        if (!string.IsNullOrWhiteSpace(attachedListName))
        {
            return attachedListName;
        }

        return NoRecipientsYet;
    }

    public static string FormatFrom(string? fromName, string? fromAddress)
    {
        // No address means no From line, even when a name is present.
        if (string.IsNullOrWhiteSpace(fromAddress))
        {
            return string.Empty;
        }

        if (!string.IsNullOrWhiteSpace(fromName))
        {
            return fromName + " <" + fromAddress + ">";
        }

        return fromAddress;
    }
}

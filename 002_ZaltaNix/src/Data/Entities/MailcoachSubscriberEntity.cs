using System.ComponentModel.DataAnnotations.Schema;
using ZaltaNix.Helpers;

namespace ZaltaNix.Data.Entities;

/// <summary>Mailcoach email list subscriber row from ZaltaNix API.</summary>
public sealed class MailcoachSubscriberEntity
{
    /// <summary>
    /// The properties marked NotMapped below are not stored. RefreshDisplayFields fills them, so
    /// call it after loading rows.
    /// </summary>
    public int Id { get; set; }
    public int TeamId { get; set; }
    public int UserId { get; set; }
    public string Uuid { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    /// <summary>Server-built full name from first + last + optional title (extra spaces collapsed).</summary>
    public string? ContactName { get; set; }
    public string? ContactTitle { get; set; }
    public string? ContactCompanyName { get; set; }
    public string? ContactStatus { get; set; }
    /// <summary>Aligned with <c>user_contact.email_deliverability_status</c> text.</summary>
    public string? EmailDeliverabilityStatus { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public int EmailListId { get; set; }
    public int? UserContactId { get; set; }
    public DateTime? UnsubscribedAt { get; set; }
    public DateTime? SubscribedAt { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }

    /// <summary>Title line (override <c>DisplayName</c> from API). Empty name falls back like mobile: first + last → email.</summary>
    [NotMapped]
    public string DisplayName { get; set; } = string.Empty;

    [NotMapped]
    public bool ShowEmailSecondary { get; set; }

    /// <summary>Secondary line: title · company (only when title and/or company exist).</summary>
    [NotMapped]
    public string? JobLine { get; set; }

    [NotMapped]
    public bool ShowJobLine => !string.IsNullOrWhiteSpace(JobLine);
    [NotMapped]
    public bool ShowTitle => !string.IsNullOrWhiteSpace(ContactTitle);

    [NotMapped]
    public bool ShowCompany => !string.IsNullOrWhiteSpace(ContactCompanyName);

    [NotMapped]
    public string? DeliverabilityLabel { get; set; }

    [NotMapped]
    public string DeliverabilityColorKey { get; set; } = "secondary";

    [NotMapped]
    public EmailDeliverabilityTier DeliverabilityTier { get; set; } = EmailDeliverabilityTier.Neutral;

    [NotMapped]
    public bool HasDeliverability => !string.IsNullOrWhiteSpace(DeliverabilityLabel);

    /// <summary>
    /// Small caption under tier label; unsubscribed overrides non-active CRM <see cref="ContactStatus"/>.
    /// </summary>
    [NotMapped]
    public string? ContactStatusCaption { get; set; }

    [NotMapped]
    public bool ShowContactStatusCaption => !string.IsNullOrWhiteSpace(ContactStatusCaption);

    /// <summary>
    /// Recomputes contact name line, email secondary, job line, deliverability, and status caption
    /// from loaded fields. Safe after search/LINQ materialization.
    /// </summary>
    public void RefreshDisplayFields()
    {
        if (!string.IsNullOrWhiteSpace(ContactName))
        {
            // ContactName wins over the name parts. It is trimmed but its inner spacing is kept as
            // given.
            DisplayName = ContactName.Trim();
        }
        else
        {
            // Example: an empty first name and last name "Berg" give "Berg". If both are empty,
            // the email is used.
            var composed = (FirstName + " " + LastName).Trim();
            DisplayName = !string.IsNullOrEmpty(composed) ? composed : Email ?? string.Empty;
        }

        // Hides the second email line when the title already is that email, ignoring case, so it
        // is not shown twice.
        ShowEmailSecondary = !string.IsNullOrWhiteSpace(Email)
            && !string.Equals(DisplayName, Email.Trim(), StringComparison.OrdinalIgnoreCase);

        var t = ContactTitle?.Trim();
        var c = ContactCompanyName?.Trim();
        // Example: title "CMO" and company "Acme" give "CMO · Acme". One part alone is used as is,
        // and neither gives null.
        if (!string.IsNullOrEmpty(t) && !string.IsNullOrEmpty(c))
            JobLine = $"{t} · {c}";
        else if (!string.IsNullOrEmpty(t))
            JobLine = t;
        else if (!string.IsNullOrEmpty(c))
            JobLine = c;
        else
            JobLine = null;

        // The helper turns the raw status into a label, a color key and a tier together, so the
        // three always match.
        ZaltaNix.Helpers.EmailDeliverabilityStatus.ApplyDisplayFields(EmailDeliverabilityStatus,
            out var deliverHuman,
            out var deliverColor,
            out var tier);
        DeliverabilityLabel = deliverHuman;
        DeliverabilityColorKey = deliverColor;
        DeliverabilityTier = tier;

        // Unsubscribed always wins. Otherwise only a CRM status other than "Active" (any case) is
        // shown as a caption.
        if (UnsubscribedAt.HasValue)
        {
            ContactStatusCaption = "Unsubscribed";
        }
        else if (!string.IsNullOrWhiteSpace(ContactStatus)
                 && !string.Equals(ContactStatus.Trim(), "Active", StringComparison.OrdinalIgnoreCase))
        {
            ContactStatusCaption = ContactStatus.Trim();
        }
        else
        {
            ContactStatusCaption = null;
        }
    }
}

/// <summary>
/// Membership join — links a local <see cref="UserContactEntity"/> to an
/// <see cref="EmailListEntity"/> and, once resolved, to a
/// <see cref="MailcoachSubscriberEntity"/>. Populated from the
/// <c>user_contact.email_lists</c> aggregate on /get-updates / full sync.
/// The presence of a row = "this contact has at least one active
/// subscription in this list".
/// </summary>
public sealed class UserContactEmailListMembershipEntity
{
    /// <summary>
    /// One row per contact and list pair. SubscriberCount and ListName are copies kept from the
    /// last sync.
    /// </summary>
    public int UserContactId { get; set; }
    public int EmailListId { get; set; }
    public int SubscriberId { get; set; }
    public int SubscriberCount { get; set; }
    public string ListName { get; set; } = string.Empty;
    public DateTime SyncedAt { get; set; }
}

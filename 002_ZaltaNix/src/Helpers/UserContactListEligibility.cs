using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>
/// Whether a contact may be added to an email list: it needs an email address, an Active status
/// and no unsubscribe, the same conditions the list and compose queries filter on.
/// </summary>
public static class UserContactListEligibility
{
    public static bool IsEligible(string? email, string? status, DateTime? unsubscribedAt) =>
        Reason(email, status, unsubscribedAt) is null;

    public static bool IsEligible(UserContactEntity contact)
    {
        ArgumentNullException.ThrowIfNull(contact);
        return IsEligible(contact.Email, contact.Status, contact.UnsubscribedAt);
    }

    /// <summary>Why the contact cannot be added, or null when it can.</summary>
    public static string? IneligibilityReason(UserContactEntity contact)
    {
        ArgumentNullException.ThrowIfNull(contact);
        return Reason(contact.Email, contact.Status, contact.UnsubscribedAt);
    }

    private static string? Reason(string? email, string? status, DateTime? unsubscribedAt)
    {
        if (string.IsNullOrWhiteSpace(email))
            return "This contact has no email address.";
        if (unsubscribedAt is not null)
            return "This contact has unsubscribed from emails.";
        // A missing status reads as Active, the entity's own default.
        if (!string.Equals(status ?? "Active", "Active", StringComparison.Ordinal))
            return "Only active contacts can be added to email lists.";
        return null;
    }
}

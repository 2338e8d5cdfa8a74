using ZaltaNix.Helpers;

namespace ZaltaNix.Models.EmailCompose;

/// <summary>
/// A mail recipient on the Send email compose page.
/// <see cref="Deliverability"/> is stamped from site verification and may be replaced
/// when the user re-verifies the row.
/// </summary>
public sealed class SendEmailComposeRecipient : IEquatable<SendEmailComposeRecipient>
{
    public int Id { get; }
    public string Name { get; set; }
    public string Email { get; set; }
    public EmailDeliverabilityKind? Deliverability { get; set; }
    public SendEmailComposeHardBlockReason? HardBlockReason { get; set; }

    public SendEmailComposeRecipient(
        int id,
        string name,
        string email,
        EmailDeliverabilityKind? deliverability = null,
        SendEmailComposeHardBlockReason? hardBlockReason = null)
    {
        Id = id;
        Name = name ?? string.Empty;
        Email = email ?? string.Empty;
        Deliverability = deliverability;
        // An explicit block reason wins; otherwise a deliverability that already blocks sending is
        // stamped as WillBounce, so a blocked row never has a null reason at construction.
        HardBlockReason = hardBlockReason ?? (SendEmailComposeRecipientVerification.IsBlockedForSend(deliverability)
            ? SendEmailComposeHardBlockReason.WillBounce
            : null);
    }

    public bool HasDisplayName => !string.IsNullOrWhiteSpace(Name);

    /// <summary>
    /// A row is send-ready when it has a display name.
    /// </summary>
    public bool IsCompleteForSend => HasDisplayName;

    /// <summary>
    /// Also checks Deliverability directly because it is settable after construction and may turn
    /// blocking without HardBlockReason being updated.
    /// </summary>
    public bool IsHardBlockedForSend =>
        HardBlockReason is not null
        || SendEmailComposeRecipientVerification.IsBlockedForSend(Deliverability);

    /// <summary>
    /// Display label for chip accessibility and overflow aggregation — name when present, else email.
    /// </summary>
    public string ChipLabel => HasDisplayName ? Name : Email;

    /// <summary>
    /// Primary label for expanded rows: name when present, else email as the main label.
    /// </summary>
    public string ExpandedPrimaryLabel => SendEmailComposeToSummary.LabelFor(this);

    /// <summary>
    /// Only shows a second email line when the name took the primary label; a row without a name
    /// already shows its email there.
    /// </summary>
    public bool HasExpandedEmail => HasDisplayName && !string.IsNullOrWhiteSpace(Email);

    public EmailDeliverabilityTier DeliverabilityTier => EmailDeliverabilityStatus.GetTier(Deliverability);

    /// <summary>Resource key for verification tier color; neutral when unverified.</summary>
    public string DeliverabilityColorKey => EmailDeliverabilityStatus.GetColorKey(DeliverabilityTier);

    /// <summary>
    /// Unverified rows get an empty label rather than a tier name.
    /// </summary>
    public string DeliverabilityA11yLabel =>
        Deliverability is null
            ? string.Empty
            : EmailDeliverabilityStatus.GetDisplayLabel(Deliverability.Value);

    /// <summary>
    /// Compares mutable fields, so the hash changes after Name, Email or verification edits; avoid
    /// keeping these as keys in hashed collections while they are edited.
    /// </summary>
    public bool Equals(SendEmailComposeRecipient? other) =>
        other is not null
        && Id == other.Id
        && Name == other.Name
        && Email == other.Email
        && Deliverability == other.Deliverability
        && HardBlockReason == other.HardBlockReason;

    public override bool Equals(object? obj) =>
        Equals(obj as SendEmailComposeRecipient);

    public override int GetHashCode() => HashCode.Combine(Id, Name, Email, Deliverability, HardBlockReason);
}

/*
 * Immutable value object for one presentation picked for share links. It can be built directly or
 * from a PresentationEntity. Equality compares all six properties field by field, and eligibility
 * against a chosen template is delegated to SendEmailShareLinkFiltering using the stored sharing
 * fields.
 */
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Models.EmailCompose;

/// <summary>
/// A presentation chosen for share-link generation on the Send email compose page.
/// Server resolves presentation and space expansion from <c>Sharing.Presentation</c>
/// constraints — the client does not traverse the asset tree.
/// </summary>
public sealed class SendEmailComposePresentationSelection : IEquatable<SendEmailComposePresentationSelection>
{
    public int Id { get; }
    public string Name { get; }
    public string? ThumbnailUrl { get; }

    /// <summary>0 when the presentation has no <c>Template:</c> constraint (wildcard).</summary>
    public int ShareTemplateId { get; }

    public bool IsTemplateRequired { get; }
    public bool CanBeSharedViaEmail { get; }

    public SendEmailComposePresentationSelection(
        int id,
        string name,
        string? thumbnailUrl = null,
        int shareTemplateId = 0,
        bool isTemplateRequired = false,
        bool canBeSharedViaEmail = true)
    {
        Id = id;
        // A null name is stored as an empty string, so Name is never null for display or equality.
        Name = name ?? string.Empty;
        ThumbnailUrl = thumbnailUrl;
        ShareTemplateId = shareTemplateId;
        IsTemplateRequired = isTemplateRequired;
        CanBeSharedViaEmail = canBeSharedViaEmail;
    }

    public static SendEmailComposePresentationSelection FromEntity(PresentationEntity presentation)
    {
        ArgumentNullException.ThrowIfNull(presentation);

        // A null ShareTemplateId on the entity becomes 0, the wildcard value described on
        // ShareTemplateId; the other values are copied as they are.
        return new SendEmailComposePresentationSelection(
            presentation.Id,
            presentation.Name,
            presentation.ThumbnailUrl,
            presentation.ShareTemplateId ?? 0,
            presentation.IsTemplateRequired,
            presentation.CanBeSharedViaEmail);
    }

    /// <summary>
    /// The eligibility rule itself lives in SendEmailShareLinkFiltering; this passes it the three
    /// stored sharing fields plus the caller's template id, which may be null.
    /// </summary>
    public bool IsEligible(int? templateId) =>
        SendEmailShareLinkFiltering.IsPresentationEligible(
            CanBeSharedViaEmail, ShareTemplateId, IsTemplateRequired, templateId);

    public bool Equals(SendEmailComposePresentationSelection? other)
    {
        if (other is null)
        {
            return false;
        }

        return Id == other.Id
               && Name == other.Name
               && ThumbnailUrl == other.ThumbnailUrl
               && ShareTemplateId == other.ShareTemplateId
               && IsTemplateRequired == other.IsTemplateRequired
               && CanBeSharedViaEmail == other.CanBeSharedViaEmail;
    }

    public override bool Equals(object? obj) =>
        Equals(obj as SendEmailComposePresentationSelection);

    /// <summary>
    /// Hashes the same six fields that Equals compares, so equal selections land in the same bucket
    /// of a set or dictionary.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(
        Id, Name, ThumbnailUrl, ShareTemplateId, IsTemplateRequired, CanBeSharedViaEmail);
}

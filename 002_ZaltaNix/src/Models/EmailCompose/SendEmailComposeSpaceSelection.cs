using ZaltaNix.Helpers;

namespace ZaltaNix.Models.EmailCompose;

/// <summary>
/// A space chosen for share-link generation on the Send email compose page.
/// </summary>
public sealed class SendEmailComposeSpaceSelection : IEquatable<SendEmailComposeSpaceSelection>
{
    public int Id { get; }
    public string Name { get; }
    public string? ImageUrl { get; }

    /// <summary>Share template assigned to this space; match against the presentation's template.</summary>
    public int? ShareTemplateId { get; }

    /// <summary>Secondary line shown beneath the name when a populate flow wants more context.</summary>
    public string? Subtitle { get; }

    public SendEmailComposeSpaceSelection(
        int id,
        string name,
        string? imageUrl = null,
        int? shareTemplateId = null,
        string? subtitle = null)
    {
        Id = id;
        // A null name becomes empty; image, template and subtitle stay nullable.
        Name = name ?? string.Empty;
        ImageUrl = imageUrl;
        ShareTemplateId = shareTemplateId;
        Subtitle = subtitle;
    }

    /// <summary>
    /// Eligibility depends on the chosen template, so it is re-evaluated when the template changes.
    /// </summary>
    public bool IsEligible(int? templateId) =>
        SendEmailShareLinkFiltering.IsSpaceEligible(ShareTemplateId, templateId);

    /// <summary>
    /// Value equality over all fields, including subtitle, so two selections for the same id with
    /// different display data are not equal.
    /// </summary>
    public bool Equals(SendEmailComposeSpaceSelection? other)
    {
        if (other is null)
        {
            return false;
        }

        return Id == other.Id
               && Name == other.Name
               && ImageUrl == other.ImageUrl
               && ShareTemplateId == other.ShareTemplateId
               && Subtitle == other.Subtitle;
    }

    public override bool Equals(object? obj) =>
        Equals(obj as SendEmailComposeSpaceSelection);

    public override int GetHashCode() => HashCode.Combine(Id, Name, ImageUrl, ShareTemplateId, Subtitle);
}

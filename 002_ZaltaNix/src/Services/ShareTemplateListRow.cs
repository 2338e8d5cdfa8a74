using System;

namespace ZaltaNix.Services;

/// <summary>
/// Slim SQLite row shape for share-template list queries.
/// Unlike <see cref="ZaltaNix.Data.Entities.ShareTemplateEntity"/> this omits the HTML/text body columns,
/// so the query doesn't have to materialise large MIME strings per row.
/// </summary>
public sealed class ShareTemplateListRow
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public bool IsApp { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public bool IsEditable { get; set; }
    public bool IsDefault { get; set; }
    public bool CanBeSelected { get; set; }
    public bool IsActive { get; set; }
    public bool IsFeatured { get; set; }
    public string? BrandName { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public string? ImageUrl { get; set; }
    public string? Instructions { get; set; }
    public bool IsSubjectEditable { get; set; }
    public int SubjectLinesCount { get; set; }
    public bool HasShareLinkTag { get; set; }
    public bool HasSharedLinksTag { get; set; }
    public bool HasCustomTags { get; set; }
    public bool IsCustomMessageAllowed { get; set; }
    public bool IsCustomMessageRequired { get; set; }
    public bool HasCustomMessageTag { get; set; }
    public bool HasEmailFragmentTag { get; set; }
    public bool HasEmailFragmentsTag { get; set; }
    public int MinEmailFragments { get; set; }
    public int MaxEmailFragments { get; set; }
    /// <summary>
    /// Defaults to "[]" to match what EncodeStringArray writes for no recipients.
    /// </summary>
    public string CcRecipientsJson { get; set; } = "[]";
    public string BccRecipientsJson { get; set; } = "[]";
}

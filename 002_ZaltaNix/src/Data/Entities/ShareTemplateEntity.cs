namespace ZaltaNix.Data.Entities;

/// <summary>
/// Share email template mirrored locally. Recipient lists are stored as JSON array strings.
/// </summary>
public sealed class ShareTemplateEntity
{
    /// <summary>
    /// Template id; also referenced by the recent list and the fragment link table.
    /// </summary>
    public int    Id           { get; set; }
    /// <summary>
    /// User the template is mirrored for.
    /// </summary>
    public int    UserId       { get; set; }
    /// <summary>
    /// Starts true for new rows unless the server says otherwise.
    /// </summary>
    public bool   IsApp        { get; set; } = true;
    /// <summary>
    /// Display name in the template picker.
    /// </summary>
    public string Name         { get; set; } = string.Empty;
    /// <summary>
    /// Default subject line; whether it can be changed is governed by IsSubjectEditable.
    /// </summary>
    public string Subject      { get; set; } = string.Empty;
    /// <summary>
    /// HTML body sent with the share.
    /// </summary>
    public string HtmlBody     { get; set; } = string.Empty;
    /// <summary>
    /// Plain-text body sent alongside the HTML.
    /// </summary>
    public string TextBody     { get; set; } = string.Empty;
    /// <summary>
    /// Selectable, active and subject-editable all default to true, so a template missing these
    /// fields stays usable.
    /// </summary>
    public bool CanBeSelected  { get; set; } = true;
    public bool IsActive       { get; set; } = true;
    /// <summary>
    /// Edit, default and featured flags default to false.
    /// </summary>
    public bool IsEditable     { get; set; }
    public bool IsDefault      { get; set; }
    public bool IsSubjectEditable { get; set; } = true;
    public bool IsFeatured     { get; set; }

    /// <summary>Brand name.</summary>
    public string? BrandName   { get; set; }

    /// <summary>Expiry. Null when no expiry.</summary>
    public DateTime? ExpiresAt { get; set; }

    /// <summary>Banner image URL.</summary>
    public string? ImageUrl    { get; set; }

    /// <summary>Helper text for the template.</summary>
    public string? Instructions { get; set; }

    /// <summary>CC recipients — JSON array.</summary>
    public string CcRecipientsJson { get; set; } = "[]";

    /// <summary>BCC recipients — JSON array.</summary>
    public string BccRecipientsJson { get; set; } = "[]";

    /// <summary>Number of subject lines.</summary>
    public int SubjectLinesCount { get; set; }

    /// <summary>Whether a custom message is allowed.</summary>
    public bool IsCustomMessageAllowed { get; set; }

    /// <summary>Whether a custom message is required.</summary>
    public bool IsCustomMessageRequired { get; set; }

    /// <summary>Whether the template contains the share link tag.</summary>
    public bool HasShareLinkTag { get; set; }

    /// <summary>Whether the template contains the shared links tag.</summary>
    public bool HasSharedLinksTag { get; set; }

    /// <summary>Whether the template contains custom tags.</summary>
    public bool HasCustomTags { get; set; }

    /// <summary>Whether the template contains the custom message tag.</summary>
    public bool HasCustomMessageTag { get; set; }

    /// <summary>Whether the template contains the single email fragment tag.</summary>
    public bool HasEmailFragmentTag { get; set; }

    /// <summary>Whether the template contains the multi-select email fragments tag.</summary>
    public bool HasEmailFragmentsTag { get; set; }
    /// <summary>Minimum number of email fragments.</summary>
    public int  MinEmailFragments { get; set; }
    /// <summary>Maximum number of email fragments.</summary>
    public int  MaxEmailFragments { get; set; }

    /// <summary>Extra markup for the HTML <c>&lt;head&gt;</c>.</summary>
    public string? HtmlHead    { get; set; }
}

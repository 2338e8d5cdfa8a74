using System.Text.Json;
using System.Text.Json.Serialization;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Models.Responses;

/// <summary>
/// A share (email) template. The list and detail endpoints send the same shape; the body, head and
/// recipient lists may be missing on list rows.
/// </summary>
public sealed class ShareTemplateResponse
{
    private string? _screenshotUrl;

    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("user_id")]
    public int? UserId { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("subject")]
    public string? Subject { get; set; }

    [JsonPropertyName("html_body")]
    public string? HtmlBody { get; set; }

    [JsonPropertyName("text_body")]
    public string? TextBody { get; set; }

    [JsonPropertyName("html_head")]
    public string? HtmlHead { get; set; }

    [JsonPropertyName("is_app")]
    public bool IsApp { get; set; }

    [JsonPropertyName("is_editable")]
    public bool IsEditable { get; set; }

    [JsonPropertyName("is_default")]
    public bool IsDefault { get; set; }

    [JsonPropertyName("can_be_selected")]
    public bool CanBeSelected { get; set; }

    [JsonPropertyName("is_active")]
    public bool IsActive { get; set; }

    [JsonPropertyName("is_featured")]
    public bool IsFeatured { get; set; }

    [JsonPropertyName("brand_name")]
    public string? BrandName { get; set; }

    [JsonPropertyName("expires_at")]
    public DateTime? ExpiresAt { get; set; }

    [JsonPropertyName("image_url")]
    public string? ImageUrl { get; set; }

    /// <summary>
    /// The preview image; a template rebuilt from the local store only has ImageUrl, which is used
    /// then.
    /// </summary>
    [JsonPropertyName("screenshot_url")]
    public string? ScreenshotUrl
    {
        get => string.IsNullOrWhiteSpace(_screenshotUrl) ? ImageUrl : _screenshotUrl;
        set => _screenshotUrl = value;
    }

    [JsonPropertyName("instructions")]
    public string? Instructions { get; set; }

    [JsonPropertyName("is_subject_editable")]
    public bool IsSubjectEditable { get; set; }

    [JsonPropertyName("subject_lines_count")]
    public int SubjectLinesCount { get; set; }

    [JsonPropertyName("has_share_link_tag")]
    public bool HasShareLinkTag { get; set; }

    [JsonPropertyName("has_shared_links_tag")]
    public bool HasSharedLinksTag { get; set; }

    [JsonPropertyName("has_either_link_tag")]
    public bool HasEitherLinkTag { get; set; }

    [JsonPropertyName("has_custom_tags")]
    public bool HasCustomTags { get; set; }

    [JsonPropertyName("is_custom_message_allowed")]
    public bool IsCustomMessageAllowed { get; set; }

    [JsonPropertyName("is_custom_message_required")]
    public bool IsCustomMessageRequired { get; set; }

    [JsonPropertyName("has_custom_message_tag")]
    public bool HasCustomMessageTag { get; set; }

    [JsonPropertyName("has_email_fragment_tag")]
    public bool HasEmailFragmentTag { get; set; }

    [JsonPropertyName("has_email_fragments_tag")]
    public bool HasEmailFragmentsTag { get; set; }

    [JsonPropertyName("min_email_fragments")]
    public int MinEmailFragments { get; set; }

    [JsonPropertyName("max_email_fragments")]
    public int MaxEmailFragments { get; set; }

    [JsonPropertyName("cc_recipients")]
    public List<string>? CcRecipients { get; set; }

    [JsonPropertyName("bcc_recipients")]
    public List<string>? BccRecipients { get; set; }

    /// <summary>The brand to show, with a blank name read as none.</summary>
    [JsonIgnore]
    public string? EffectiveBrandName => string.IsNullOrWhiteSpace(BrandName) ? null : BrandName;
}

/// <summary>One of the subject lines a template offers, in Position order.</summary>
public sealed class ShareTemplateSubjectLineResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("template_id")]
    public int TemplateId { get; set; }

    [JsonPropertyName("position")]
    public int Position { get; set; }

    [JsonPropertyName("subject")]
    public string? Subject { get; set; }
}

/// <summary>Reply of a template render: the message as the recipient would get it.</summary>
public sealed class ShareTemplateRenderResponse
{
    [JsonPropertyName("subject")]
    public string? Subject { get; set; }

    [JsonPropertyName("html")]
    public string? Html { get; set; }

    [JsonPropertyName("content")]
    public string? Content { get; set; }

    [JsonPropertyName("from_name")]
    public string? FromName { get; set; }

    [JsonPropertyName("from_address")]
    public string? FromAddress { get; set; }
}

/// <summary>A reusable email fragment and the templates it may be used in.</summary>
public sealed class EmailFragmentResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("team_id")]
    public int TeamId { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("display_name")]
    public string? DisplayName { get; set; }

    [JsonPropertyName("slug")]
    public string? Slug { get; set; }

    [JsonPropertyName("asset_id")]
    public string? AssetId { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("is_active")]
    public bool IsActive { get; set; }

    [JsonPropertyName("is_inactive")]
    public bool IsInactive { get; set; }

    [JsonPropertyName("is_expired")]
    public bool IsExpired { get; set; }

    [JsonPropertyName("expires_at")]
    public DateTime? ExpiresAt { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    [JsonPropertyName("content")]
    public string? Content { get; set; }

    [JsonPropertyName("template_ids")]
    public List<int> TemplateIds { get; set; } = new();

    /// <summary>The label to show: the display name, or the name when that is blank.</summary>
    [JsonIgnore]
    public string DisplayLabel => !string.IsNullOrWhiteSpace(DisplayName) ? DisplayName! : Name ?? string.Empty;
}

/// <summary>A Mailcoach email list.</summary>
public sealed class EmailListResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("team_id")]
    public int TeamId { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("slug")]
    public string? Slug { get; set; }

    [JsonPropertyName("email_list_description")]
    public string? EmailListDescription { get; set; }

    [JsonPropertyName("is_automatic")]
    public bool IsAutomatic { get; set; }

    [JsonPropertyName("subscriber_count")]
    public int SubscriberCount { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    /// <summary>A stored list; missing text becomes empty and the picker label is "Name (count)".</summary>
    public EmailListEntity ToEntity() => new()
    {
        Id = Id,
        TeamId = TeamId,
        UserId = UserId,
        Uuid = Uuid ?? string.Empty,
        Name = Name ?? string.Empty,
        Slug = Slug ?? string.Empty,
        EmailListDescription = EmailListDescription,
        IsAutomatic = IsAutomatic,
        SubscriberCount = SubscriberCount,
        CreatedAt = CreatedAt,
        UpdatedAt = UpdatedAt,
        NameAndSubscriberCount = $"{Name} ({SubscriberCount})",
    };
}

/// <summary>A subscriber of a Mailcoach email list.</summary>
public sealed class MailcoachSubscriberResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("team_id")]
    public int TeamId { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("contact_name")]
    public string? ContactName { get; set; }

    [JsonPropertyName("contact_title")]
    public string? ContactTitle { get; set; }

    [JsonPropertyName("contact_company_name")]
    public string? ContactCompanyName { get; set; }

    [JsonPropertyName("contact_status")]
    public string? ContactStatus { get; set; }

    [JsonPropertyName("email_deliverability_status")]
    public string? EmailDeliverabilityStatus { get; set; }

    [JsonPropertyName("first_name")]
    public string? FirstName { get; set; }

    [JsonPropertyName("last_name")]
    public string? LastName { get; set; }

    [JsonPropertyName("email_list_id")]
    public int EmailListId { get; set; }

    [JsonPropertyName("user_contact_id")]
    public int? UserContactId { get; set; }

    [JsonPropertyName("unsubscribed_at")]
    public DateTime? UnsubscribedAt { get; set; }

    [JsonPropertyName("subscribed_at")]
    public DateTime? SubscribedAt { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    /// <summary>A stored subscriber with its display fields worked out; missing text becomes empty.</summary>
    public MailcoachSubscriberEntity ToEntity()
    {
        var entity = new MailcoachSubscriberEntity
        {
            Id = Id,
            TeamId = TeamId,
            UserId = UserId,
            Uuid = Uuid ?? string.Empty,
            Email = Email ?? string.Empty,
            ContactName = ContactName,
            ContactTitle = ContactTitle,
            ContactCompanyName = ContactCompanyName,
            ContactStatus = ContactStatus,
            EmailDeliverabilityStatus = EmailDeliverabilityStatus,
            FirstName = FirstName ?? string.Empty,
            LastName = LastName ?? string.Empty,
            EmailListId = EmailListId,
            UserContactId = UserContactId,
            UnsubscribedAt = UnsubscribedAt,
            SubscribedAt = SubscribedAt,
            CreatedAt = CreatedAt,
            UpdatedAt = UpdatedAt,
        };
        entity.RefreshDisplayFields();
        return entity;
    }
}

/// <summary>Body for creating or updating an email list.</summary>
public sealed class EmailListWriteRequest
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("description")]
    public string Description { get; set; } = string.Empty;
}

/// <summary>Body for copying an email list under a new name.</summary>
public sealed class EmailListCopyRequest
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;
}

/// <summary>Body for adding contacts (by user-contact id) to an email list.</summary>
public sealed class AddContactsToListRequest
{
    [JsonPropertyName("contacts")]
    public List<int> Contacts { get; set; } = new();
}

/// <summary>Outcome of adding contacts to an email list.</summary>
public sealed class AddContactsToListResult
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }

    [JsonPropertyName("new_subscribers")]
    public int NewSubscribers { get; set; }

    [JsonPropertyName("existing_subscribers")]
    public int ExistingSubscribers { get; set; }
}

/// <summary>Body naming the subscribers (by id) to remove from an email list.</summary>
public sealed class DeleteSubscribersRequest
{
    [JsonPropertyName("subscribers")]
    public List<int> Subscribers { get; set; } = new();
}

/// <summary>
/// Preview of merging email lists: the number of unique contacts and the contacts themselves, kept
/// as raw JSON for the compose preview to read.
/// </summary>
public sealed class EmailListMergePreviewResponse
{
    [JsonPropertyName("unique_count")]
    public int UniqueCount { get; set; }

    [JsonPropertyName("contacts")]
    public JsonElement Contacts { get; set; }
}

/// <summary>The email lists a contact belongs to.</summary>
public sealed class ContactEmailListsPage
{
    [JsonPropertyName("data")]
    public List<ContactEmailListRow>? Data { get; set; }
}

/// <summary>One email list a contact belongs to, with the contact's subscriber id in it.</summary>
public sealed class ContactEmailListRow
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("email_list_id")]
    public int? EmailListId { get; set; }

    [JsonPropertyName("subscriber_id")]
    public int SubscriberId { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("subscriber_count")]
    public int SubscriberCount { get; set; }

    /// <summary>The list id: email_list_id when the server sends one, else the row's id.</summary>
    [JsonIgnore]
    public int ResolvedListId => EmailListId is > 0 ? EmailListId.Value : Id;

    public UserContactEmailListMembershipEntity ToEntity(int userContactId) => new()
    {
        UserContactId = userContactId,
        EmailListId = ResolvedListId,
        SubscriberId = SubscriberId,
        SubscriberCount = SubscriberCount,
        ListName = Name ?? string.Empty,
        SyncedAt = DateTime.UtcNow,
    };
}

/// <summary>Body for verifying an email address before sending.</summary>
public sealed class EmailVerificationVerifyRequest
{
    [JsonPropertyName("email")]
    public string Email { get; set; } = string.Empty;
}

/// <summary>
/// Verdict on an address. DeliverabilityStatus is read from the raw status text and is null when
/// that is missing or unknown.
/// </summary>
public sealed class EmailVerificationVerifyResponse
{
    [JsonPropertyName("is_invalid")]
    public bool IsInvalid { get; set; }

    [JsonPropertyName("allows_verification")]
    public bool AllowsVerification { get; set; }

    [JsonPropertyName("email_deliverability_status")]
    public string? EmailDeliverabilityStatusRaw { get; set; }

    [JsonIgnore]
    public EmailDeliverabilityKind? DeliverabilityStatus => EmailDeliverabilityStatus.TryParse(EmailDeliverabilityStatusRaw);
}

/// <summary>Whether the last message sent to an address bounced.</summary>
public sealed class EmailVerificationBounceResponse
{
    [JsonPropertyName("did_last_message_bounce")]
    public bool DidLastMessageBounce { get; set; }
}

/*
 * Builds a new PresentationEntity from a catalog presentation in one pass. ToEntity copies the
 * server fields, replaces missing text with fixed defaults, and derives a lowercase copy and a
 * first letter from the name. Every call yields a fresh row; nothing here updates a stored one in
 * place.
 */
using System.Text.Json.Serialization;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Models.Responses;

/// <summary>
/// A presentation of the catalog as the server sends it. Settings is kept as raw JSON text whether
/// it arrives as an object or as encoded text.
/// </summary>
public sealed class PresentationResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("brand_id")]
    public int? BrandId { get; set; }

    [JsonPropertyName("code")]
    public string? Code { get; set; }

    [JsonPropertyName("locale")]
    public string? Locale { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("settings")]
    [JsonConverter(typeof(FlexibleRawJsonStringConverter))]
    public string? Settings { get; set; }

    /// <summary>
    /// Defaults to true, so a presentation whose JSON omits this member still shows in the main
    /// list, while the other boolean flags default to false.
    /// </summary>
    [JsonPropertyName("show_in_main_list")]
    public bool ShowInMainList { get; set; } = true;

    [JsonPropertyName("slug")]
    public string? Slug { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    [JsonPropertyName("can_be_exported")]
    public bool CanBeExported { get; set; }

    [JsonPropertyName("can_be_shared_via_email")]
    public bool CanBeSharedViaEmail { get; set; }

    [JsonPropertyName("can_be_shared_via_link")]
    public bool CanBeSharedViaLink { get; set; }

    [JsonPropertyName("can_be_shared_via_space")]
    public bool CanBeSharedViaSpace { get; set; }

    [JsonPropertyName("can_be_shared_via_text")]
    public bool CanBeSharedViaText { get; set; }

    [JsonPropertyName("team_id")]
    public int? TeamId { get; set; }

    [JsonPropertyName("thumbnail_hash")]
    public string? ThumbnailHash { get; set; }

    [JsonPropertyName("thumbnail_url")]
    public string? ThumbnailUrl { get; set; }

    /// <summary>
    /// Not nullable, unlike TeamId and OwnerId, so an absent user_id reads 0 and is copied as 0.
    /// </summary>
    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("owner_id")]
    public int? OwnerId { get; set; }

    [JsonPropertyName("content_updated_at")]
    public DateTime? ContentUpdatedAt { get; set; }

    [JsonPropertyName("size")]
    public long Size { get; set; }

    [JsonPropertyName("has_transcript")]
    public bool HasTranscript { get; set; }

    [JsonPropertyName("is_internal_use_only")]
    public bool IsInternalUseOnly { get; set; }

    [JsonPropertyName("can_be_used_in_haystack")]
    public bool CanBeUsedInHaystack { get; set; }

    [JsonPropertyName("is_ceros_experience")]
    public bool IsCerosExperience { get; set; }

    [JsonPropertyName("is_featured")]
    public bool IsFeatured { get; set; }

    [JsonPropertyName("is_rateable")]
    public bool IsRateable { get; set; }

    [JsonPropertyName("is_pdf_form")]
    public bool IsPdfForm { get; set; }

    [JsonPropertyName("is_private")]
    public bool IsPrivate { get; set; }

    [JsonPropertyName("is_ispring")]
    public bool IsIspring { get; set; }

    [JsonPropertyName("is_slide_deck")]
    public bool IsSlideDeck { get; set; }

    [JsonPropertyName("comment_count")]
    public int CommentCount { get; set; }

    [JsonPropertyName("num_pages")]
    public int NumPages { get; set; }

    [JsonPropertyName("subscriber_count")]
    public int SubscriberCount { get; set; }

    /// <summary>
    /// The server's "files_hash" goes to RemoteFilesHash, not to the entity's FilesHash, which
    /// ToEntity leaves at its default, so the two stay separate values on the row.
    /// </summary>
    [JsonPropertyName("files_hash")]
    public string? RemoteFilesHash { get; set; }

    [JsonPropertyName("send_activity_to_crm")]
    public bool SendActivityToCrm { get; set; }

    [JsonPropertyName("can_be_printed_by_user")]
    public bool CanBePrintedByUser { get; set; }

    [JsonPropertyName("external_url")]
    public string? ExternalUrl { get; set; }

    [JsonPropertyName("external_id")]
    public string? ExternalId { get; set; }

    [JsonPropertyName("share_template_id")]
    public int? ShareTemplateId { get; set; }

    [JsonPropertyName("is_template_required")]
    public bool IsTemplateRequired { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("marked_as_new_until")]
    public DateTime? MarkedAsNewUntil { get; set; }

    [JsonPropertyName("open_instructions")]
    public string? OpenInstructions { get; set; }

    [JsonPropertyName("open_instructions_frequency")]
    public string? OpenInstructionsFrequency { get; set; }

    [JsonPropertyName("main_path")]
    public string? MainPath { get; set; }

    [JsonPropertyName("expires_at")]
    public DateTime? ExpiresAt { get; set; }

    /// <summary>
    /// A stored presentation built from the server fields. Local state (Installed, IsBookmarked,
    /// FilesHash, RecentlyUpdated) keeps its defaults; the sort key and A–Z letter come from the
    /// name, and a timestamp the server leaves out stays at its default.
    /// </summary>
    public PresentationEntity ToEntity()
    {
        // The entity is fresh, so every fallback to an entity value below picks up what the entity
        // starts with, not a previously stored value.
        var entity = new PresentationEntity();
        entity.Id = Id;
        entity.BrandId = BrandId;
        entity.Code = Code ?? string.Empty;
        // Takes the first UTF-16 character of the name and upper-cases it without culture rules:
        // "apple" → "A" and "éclair" → "É". Digits and symbols pass through, so "3D tour" → "3",
        // and a null or empty name gives the empty string.
        entity.FirstCharacter = Name is { Length: > 0 } n ? n.Substring(0, 1).ToUpperInvariant() : string.Empty;
        // A missing locale reads "en".
        entity.Locale = Locale ?? "en";
        // Lowercases with invariant rules, so "Q3 Deck" → "q3 deck", and a null name gives the
        // empty string here as well as on Name.
        entity.LowercaseName = (Name ?? string.Empty).ToLowerInvariant();
        entity.Name = Name ?? string.Empty;
        // A missing settings member becomes the empty JSON object "{}", so Settings is never null
        // on the row.
        entity.Settings = Settings ?? "{}";
        entity.ShowInMainList = ShowInMainList;
        entity.Slug = Slug ?? string.Empty;
        // A missing status reads "Available". The event mapping in this namespace uses "Active"
        // for the same case, so the two defaults differ.
        entity.Status = Status ?? "Available";
        entity.Type = Type ?? string.Empty;
        // Like ContentUpdatedAt further down, a null timestamp keeps what the new entity holds.
        // ExpiresAt and MarkedAsNewUntil are copied as they come, so null stays null for them.
        entity.CreatedAt = CreatedAt ?? entity.CreatedAt;
        entity.UpdatedAt = UpdatedAt ?? entity.UpdatedAt;
        entity.CanBeExported = CanBeExported;
        entity.CanBeSharedViaEmail = CanBeSharedViaEmail;
        entity.CanBeSharedViaLink = CanBeSharedViaLink;
        entity.CanBeSharedViaSpace = CanBeSharedViaSpace;
        entity.CanBeSharedViaText = CanBeSharedViaText;
        entity.TeamId = TeamId;
        entity.ThumbnailHash = ThumbnailHash;
        entity.ThumbnailUrl = ThumbnailUrl;
        entity.UserId = UserId;
        entity.OwnerId = OwnerId;
        entity.ContentUpdatedAt = ContentUpdatedAt ?? entity.ContentUpdatedAt;
        // Copied as a 64-bit count, so an absent size reads 0.
        entity.Size = Size;
        entity.HasTranscript = HasTranscript;
        entity.IsInternalUseOnly = IsInternalUseOnly;
        entity.CanBeUsedInHaystack = CanBeUsedInHaystack;
        entity.IsCerosExperience = IsCerosExperience;
        entity.IsFeatured = IsFeatured;
        entity.IsRateable = IsRateable;
        entity.IsPdfForm = IsPdfForm;
        entity.IsPrivate = IsPrivate;
        entity.IsIspring = IsIspring;
        entity.IsSlideDeck = IsSlideDeck;
        entity.CommentCount = CommentCount;
        entity.NumPages = NumPages;
        entity.SubscriberCount = SubscriberCount;
        entity.RemoteFilesHash = RemoteFilesHash;
        entity.SendActivityToCrm = SendActivityToCrm;
        entity.CanBePrintedByUser = CanBePrintedByUser;
        entity.ExternalUrl = ExternalUrl;
        entity.ExternalId = ExternalId;
        entity.ShareTemplateId = ShareTemplateId;
        entity.IsTemplateRequired = IsTemplateRequired;
        entity.Description = Description;
        entity.MarkedAsNewUntil = MarkedAsNewUntil;
        entity.OpenInstructions = OpenInstructions;
        entity.OpenInstructionsFrequency = OpenInstructionsFrequency;
        entity.MainPath = MainPath;
        entity.ExpiresAt = ExpiresAt;
        return entity;
    }
}

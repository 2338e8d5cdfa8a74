/*
 * Defines the JSON reply shapes for template custom tags and their options, for building and
 * sending a campaign, and for spaces that can become a compose selection. Each stored property
 * binds to a snake_case key through JsonPropertyName. The computed properties derive flags or
 * display text from the values that were read.
 */
using System.Text.Json.Serialization;
using ZaltaNix.Models.EmailCompose;

namespace ZaltaNix.Models.Responses;

public sealed class ShareTemplateCustomTagResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("template_id")]
    public int TemplateId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("slug")]
    public string Slug { get; set; } = string.Empty;

    [JsonPropertyName("position")]
    public int Position { get; set; }

    [JsonPropertyName("is_required")]
    public bool IsRequired { get; set; }

    [JsonPropertyName("tag_type")]
    public string? TagType { get; set; }

    [JsonPropertyName("tag_name")]
    public string TagName { get; set; } = string.Empty;

    [JsonPropertyName("is_crm_query")]
    public bool IsCrmQuery { get; set; }

    [JsonPropertyName("is_list")]
    public bool IsList { get; set; }

    [JsonPropertyName("is_html")]
    public bool IsHtml { get; set; }

    [JsonPropertyName("is_text")]
    public bool IsText { get; set; }

    [JsonPropertyName("is_date")]
    public bool IsDate { get; set; }

    [JsonPropertyName("is_time")]
    public bool IsTime { get; set; }

    [JsonPropertyName("has_options")]
    public bool HasOptions { get; set; }

    [JsonPropertyName("instructions")]
    public string? Instructions { get; set; }

    [JsonPropertyName("options")]
    public List<ShareTemplateCustomTagOption> Options { get; set; } = new();

    /// <summary>
    /// When the payload has no settings key, this stays an empty dictionary whose lookups ignore
    /// case, so "Color" and "color" find the same entry.
    /// </summary>
    [JsonPropertyName("settings")]
    public Dictionary<string, string> Settings { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public bool IsNativePersonalizeField => !IsCrmQuery;

    /// <summary>
    /// True when any of the three flags is set, so an HTML tag counts as an options field even when
    /// Options is empty.
    /// </summary>
    public bool IsOptionsField => HasOptions || IsList || IsHtml;
}

public sealed class ShareTemplateCustomTagOption
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("value")]
    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// Falls back to Value when Name is null, empty or whitespace: Name " " with Value "b" gives
    /// "b". JsonIgnore keeps it out of serialized output.
    /// </summary>
    [JsonIgnore]
    public string DisplayName => string.IsNullOrWhiteSpace(Name) ? Value : Name!;
}

public sealed class BuildAndSendCampaignResponse
{
    [JsonPropertyName("campaign_id")]
    public int CampaignId { get; set; }

    [JsonPropertyName("is_scheduled")]
    public bool IsScheduled { get; set; }

    [JsonPropertyName("is_queued")]
    public bool IsQueued { get; set; }

    [JsonPropertyName("is_sent")]
    public bool IsSent { get; set; }

    [JsonPropertyName("is_sending")]
    public bool IsSending { get; set; }

    [JsonPropertyName("is_canceled")]
    public bool IsCanceled { get; set; }

    /// <summary>
    /// Sending or canceled states alone do not count: IsSending true with the other three false
    /// gives false.
    /// </summary>
    public bool IsAccepted => IsQueued || IsScheduled || IsSent;
}

public sealed class SpaceResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("subtitle")]
    public string? Subtitle { get; set; }

    [JsonPropertyName("image_url")]
    public string? ImageUrl { get; set; }

    [JsonPropertyName("is_active")]
    public bool IsActive { get; set; } = true;

    [JsonPropertyName("share_template_id")]
    public int? ShareTemplateId { get; set; }

    [JsonPropertyName("expires_at")]
    public string? ExpiresAt { get; set; }

    [JsonPropertyName("is_expired")]
    public bool IsExpired { get; set; }

    public string DisplayName
    {
        get
        {
            var titleTrim = Title?.Trim();
            // Spaces around Title are dropped, and a title that trims to empty falls back to Name:
            // "  Q3  " gives "Q3", while "   " gives Name.
            return string.IsNullOrEmpty(titleTrim) ? Name : titleTrim;
        }
    }

    public SendEmailComposeSpaceSelection ToSelection()
    {
        // The arguments are positional, so their order must match the constructor. DisplayName is
        // passed as the name, while Subtitle is passed untrimmed.
        return new SendEmailComposeSpaceSelection(Id, DisplayName, ImageUrl, ShareTemplateId, Subtitle);
    }
}

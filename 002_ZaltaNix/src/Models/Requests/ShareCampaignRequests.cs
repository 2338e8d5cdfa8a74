/*
 * Request and response shapes for rendering a share template, taking an HTML screenshot and
 * building and sending an email campaign, each mapped to snake_case JSON keys. The render request
 * and the send request share ShareTemplateCustomTagValue for tag values, and both carry
 * presentation, space and fragment id lists. The screenshot request and response pair up, with the
 * image returned as a string.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Requests;

/// <summary>
/// Body for <c>/v1/templates/render</c>.
/// </summary>
public sealed class ShareTemplateRenderRequest
{
    [JsonPropertyName("subject")]
    public string? Subject { get; set; }

    [JsonPropertyName("html_body")]
    public string? HtmlBody { get; set; }

    [JsonPropertyName("user_contact_id")]
    public int? UserContactId { get; set; }

    [JsonPropertyName("custom_tags")]
    public List<ShareTemplateCustomTagValue>? CustomTags { get; set; }

    [JsonPropertyName("custom_message")]
    public string? CustomMessage { get; set; }

    [JsonPropertyName("presentations")]
    public List<int>? Presentations { get; set; }

    [JsonPropertyName("spaces")]
    public List<int>? Spaces { get; set; }

    [JsonPropertyName("email_fragments")]
    public List<int>? EmailFragments { get; set; }

    /// <summary>
    /// Nullable, so it can be left unset, while Render below is a plain bool.
    /// </summary>
    [JsonPropertyName("preview")]
    public bool? Preview { get; set; }

    /// <summary>
    /// Defaults to true, so a new request asks for rendering unless it is turned off.
    /// </summary>
    [JsonPropertyName("render")]
    public bool Render { get; set; } = true;
}

/// <summary>
/// Body for <c>/v1/assistant/browserless-screenshot</c>. Defaults to a 600×200
/// PNG.
/// </summary>
public sealed class BrowserlessScreenshotRequest
{
    [JsonPropertyName("html")]
    public string Html { get; set; } = string.Empty;

    [JsonPropertyName("type")]
    public string Type { get; set; } = "png";

    [JsonPropertyName("format")]
    public string Format { get; set; } = "json";

    [JsonPropertyName("width")]
    public int Width { get; set; } = 600;

    [JsonPropertyName("height")]
    public int Height { get; set; } = 200;
}

/// <summary>
/// Response from <c>/v1/assistant/browserless-screenshot</c>.
/// </summary>
public sealed class BrowserlessScreenshotResponse
{
    /// <summary>
    /// Nullable; the image comes back as a string, not raw bytes.
    /// </summary>
    [JsonPropertyName("image")]
    public string? Image { get; set; }
}

/// <summary>
/// Single custom-tag value passed in <see cref="ShareTemplateRenderRequest.CustomTags"/>.
/// </summary>
public sealed class ShareTemplateCustomTagValue
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("slug")]
    public string Slug { get; set; } = string.Empty;

    [JsonPropertyName("tag_name")]
    public string TagName { get; set; } = string.Empty;

    /// <summary>
    /// The only nullable member of a tag value; Id, Slug and TagName always have a value.
    /// </summary>
    [JsonPropertyName("value")]
    public string? Value { get; set; }
}

/// <summary>
/// Body for <c>/email-compose/sends/build-and-send</c>.
/// </summary>
public sealed class BuildAndSendCampaignRequest
{
    [JsonPropertyName("template_id")]
    public int TemplateId { get; set; }

    [JsonPropertyName("user_contacts")]
    public List<int>? UserContacts { get; set; }

    /// <summary>
    /// Both a single ListId and a ListIds list exist, and each can be set independently.
    /// </summary>
    [JsonPropertyName("list_id")]
    public int? ListId { get; set; }

    [JsonPropertyName("list_ids")]
    public List<int>? ListIds { get; set; }

    [JsonPropertyName("subject")]
    public string Subject { get; set; } = string.Empty;

    [JsonPropertyName("body")]
    public string Body { get; set; } = string.Empty;

    [JsonPropertyName("presentations")]
    public List<int>? Presentations { get; set; }

    [JsonPropertyName("spaces")]
    public List<int>? Spaces { get; set; }

    /// <summary>
    /// Non-nullable and starts empty, so it is always sent as an array, unlike the nullable lists
    /// around it.
    /// </summary>
    [JsonPropertyName("space_assets")]
    public List<int> SpaceAssets { get; set; } = new();

    [JsonPropertyName("custom_message")]
    public string? CustomMessage { get; set; }

    [JsonPropertyName("custom_tags")]
    public List<ShareTemplateCustomTagValue>? CustomTags { get; set; }

    [JsonPropertyName("email_fragments")]
    public List<int>? EmailFragments { get; set; }

    /// <summary>
    /// Defaults to false with ScheduledAt null, so a new request is not scheduled.
    /// </summary>
    [JsonPropertyName("is_scheduled")]
    public bool IsScheduled { get; set; }

    [JsonPropertyName("scheduled_at")]
    public string? ScheduledAt { get; set; }

    /// <summary>
    /// Defaults to "UTC" even when IsScheduled is false.
    /// </summary>
    [JsonPropertyName("scheduled_timezone")]
    public string? ScheduledTimezone { get; set; } = "UTC";

    [JsonPropertyName("send_failure_notifications")]
    public bool SendFailureNotifications { get; set; }
}

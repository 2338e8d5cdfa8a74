using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Requests;

/// <summary>
/// Body for creating or updating a lead-retrieval attendee. Fields left null are not sent.
/// </summary>
public sealed class AttendeeRequest
{
    [JsonPropertyName("salutation")]
    public string? Salutation { get; set; }

    [JsonPropertyName("first_name")]
    public string? FirstName { get; set; }

    [JsonPropertyName("last_name")]
    public string? LastName { get; set; }

    [JsonPropertyName("degree")]
    public string? Degree { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("mobile_phone")]
    public string? MobilePhone { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("designation")]
    public string? Designation { get; set; }

    [JsonPropertyName("specialty")]
    public string? Specialty { get; set; }

    [JsonPropertyName("npi")]
    public string? Npi { get; set; }

    [JsonPropertyName("company")]
    public string? Company { get; set; }

    [JsonPropertyName("industry")]
    public string? Industry { get; set; }

    [JsonPropertyName("linkedin_url")]
    public string? LinkedinUrl { get; set; }

    [JsonPropertyName("street1")]
    public string? Street1 { get; set; }

    [JsonPropertyName("street2")]
    public string? Street2 { get; set; }

    [JsonPropertyName("city")]
    public string? City { get; set; }

    [JsonPropertyName("state")]
    public string? State { get; set; }

    [JsonPropertyName("postal_code")]
    public string? PostalCode { get; set; }

    [JsonPropertyName("country")]
    public string? Country { get; set; }

    [JsonPropertyName("note")]
    public string? Note { get; set; }

    [JsonPropertyName("badge_id")]
    public string? BadgeId { get; set; }

    [JsonPropertyName("scanned_contact_id")]
    public int? ScannedContactId { get; set; }

    [JsonPropertyName("send_to_crm")]
    public bool? SendToCrm { get; set; }

    [JsonPropertyName("crm_object_type")]
    public string? CrmObjectType { get; set; }
}

/// <summary>
/// Body for <c>POST /api/leadretrieval/events/{eventId}/scan</c>.
/// </summary>
public sealed class BadgeScanRequest
{
    [JsonPropertyName("badge_data")]
    public string BadgeData { get; set; } = string.Empty;

    [JsonPropertyName("check")]
    public string? Check { get; set; }

    [JsonPropertyName("last_name")]
    public string? LastName { get; set; }
}

/// <summary>Body for creating or copying a playlist.</summary>
public sealed class PlaylistWriteRequest
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }
}

/// <summary>Body for renaming a playlist.</summary>
public sealed class PlaylistRenameRequest
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;
}

/// <summary>Body for adding a presentation to a playlist.</summary>
public sealed class PlaylistAddPresentationRequest
{
    [JsonPropertyName("presentation_id")]
    public int PresentationId { get; set; }
}

/// <summary>Body for moving a playlist item: the zero-based position it moves to.</summary>
public sealed class PlaylistMoveRequest
{
    [JsonPropertyName("new_index")]
    public int NewIndex { get; set; }
}

/// <summary>Body for <c>POST /api/haystack/ask</c>.</summary>
public sealed class HaystackAskRequest
{
    [JsonPropertyName("question")]
    public string Question { get; set; } = string.Empty;
}

/// <summary>Body for rating a Haystack answer.</summary>
public sealed class HaystackRatingRequest
{
    [JsonPropertyName("rating")]
    public int Rating { get; set; }
}

/// <summary>
/// Body for <c>POST /api/{crmProvider}/query</c>: a SOQL query and its optional named parameters,
/// passed through from the presentation bridge.
/// </summary>
public sealed class CrmQueryRequest
{
    [JsonPropertyName("soql")]
    public string Soql { get; set; } = string.Empty;

    [JsonPropertyName("parameters")]
    public JsonElement? Parameters { get; set; }
}

/// <summary>Body for starting a Sinch conversation with a contact.</summary>
public sealed class SinchCreateConversationRequest
{
    [JsonPropertyName("sinch_contact_id")]
    public int SinchContactId { get; set; }
}

/// <summary>Body for sending a Sinch message, optionally from a template.</summary>
public sealed class SinchSendMessageRequest
{
    [JsonPropertyName("content")]
    public string Content { get; set; } = string.Empty;

    [JsonPropertyName("sinch_template_id")]
    public int? SinchTemplateId { get; set; }
}

/// <summary>Body for rendering a Sinch template for a contact, optionally with a presentation.</summary>
public sealed class SinchRenderTemplateRequest
{
    [JsonPropertyName("sinch_contact_id")]
    public int SinchContactId { get; set; }

    [JsonPropertyName("presentation_id")]
    public int? PresentationId { get; set; }
}

/// <summary>
/// Body for <c>POST /api/helpscout/conversations</c>. Screenshot and log are base64 text and are
/// left out when null.
/// </summary>
public sealed class HelpScoutConversationRequest
{
    [JsonPropertyName("subject")]
    public string Subject { get; set; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;

    [JsonPropertyName("screenshot")]
    public string? Screenshot { get; set; }

    [JsonPropertyName("device_info")]
    public Dictionary<string, string>? DeviceInfo { get; set; }

    [JsonPropertyName("log_csv")]
    public string? LogCsv { get; set; }
}

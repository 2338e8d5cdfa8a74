using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Requests;

/// <summary>
/// Body for <c>POST /api/app/login</c>.
/// </summary>
public sealed class LoginRequest
{
    [JsonPropertyName("email")]
    public string Email { get; set; } = string.Empty;

    [JsonPropertyName("password")]
    public string Password { get; set; } = string.Empty;
}

/// <summary>
/// Body for <c>POST /api/app/login/{provider}/token</c>. No caller builds one yet, so it carries no
/// fields of its own.
/// </summary>
public sealed class OAuthLoginRequest
{
}

/// <summary>
/// Body for <c>PUT /api/app/user</c>. Optional fields left null are not sent.
/// </summary>
public sealed class UserUpdateRequest
{
    [JsonPropertyName("first_name")]
    public string FirstName { get; set; } = string.Empty;

    [JsonPropertyName("last_name")]
    public string LastName { get; set; } = string.Empty;

    [JsonPropertyName("email")]
    public string Email { get; set; } = string.Empty;

    [JsonPropertyName("country")]
    public string? Country { get; set; }

    [JsonPropertyName("timezone")]
    public string? Timezone { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("locale")]
    public string? Locale { get; set; }

    [JsonPropertyName("calendar_url")]
    public string? CalendarUrl { get; set; }

    [JsonPropertyName("region")]
    public string? Region { get; set; }

    [JsonPropertyName("district")]
    public string? District { get; set; }

    [JsonPropertyName("territory")]
    public string? Territory { get; set; }
}

/// <summary>
/// Body for <c>POST /api/presentation-files</c>. No caller builds one yet, so it carries no fields
/// of its own.
/// </summary>
public sealed class SyncFilesRequest
{
}

/// <summary>
/// Body for creating or renaming a folder.
/// </summary>
public sealed class FolderRequest
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("parent_id")]
    public int? ParentId { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }
}

/// <summary>
/// Body for <c>POST /api/presentations/search</c>: the trimmed query and how many hits to return.
/// </summary>
public sealed class SearchRequest
{
    [JsonPropertyName("query")]
    public string Query { get; set; } = string.Empty;

    [JsonPropertyName("limit")]
    public int Limit { get; set; }
}

/// <summary>
/// Body for <c>POST /api/shared-links</c>.
/// </summary>
public sealed class SharedLinkRequest
{
    [JsonPropertyName("presentation_id")]
    public int PresentationId { get; set; }

    [JsonPropertyName("user_contact_id")]
    public int UserContactId { get; set; }

    [JsonPropertyName("type")]
    public string Type { get; set; } = string.Empty;

    [JsonPropertyName("source")]
    public string Source { get; set; } = string.Empty;
}

/// <summary>
/// Body for <c>POST /api/presentations/quick-share</c>.
/// </summary>
public sealed class QuickShareRequest
{
    [JsonPropertyName("presentation_ids")]
    public List<int> PresentationIds { get; set; } = new();

    [JsonPropertyName("share_template_id")]
    public int? ShareTemplateId { get; set; }

    [JsonPropertyName("recipients")]
    public List<QuickShareRecipient> Recipients { get; set; } = new();
}

/// <summary>One addressee of a quick share.</summary>
public sealed class QuickShareRecipient
{
    [JsonPropertyName("email")]
    public string Email { get; set; } = string.Empty;
}

/// <summary>
/// Body for <c>POST /api/app/events</c>: one device event with its session context. Times are Unix
/// seconds as strings; the CRM fields are left null (and so not sent) unless all three are known.
/// </summary>
public sealed class DeviceEventRequest
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("event_at")]
    public string EventAt { get; set; } = string.Empty;

    [JsonPropertyName("category")]
    public string Category { get; set; } = string.Empty;

    [JsonPropertyName("action")]
    public string Action { get; set; } = string.Empty;

    [JsonPropertyName("uri")]
    public string Uri { get; set; } = string.Empty;

    [JsonPropertyName("session_id")]
    public string SessionId { get; set; } = string.Empty;

    [JsonPropertyName("session_started_at")]
    public string SessionStartedAt { get; set; } = string.Empty;

    [JsonPropertyName("presentation_id")]
    public string? PresentationId { get; set; }

    [JsonPropertyName("event_at_ms")]
    public long EventAtMs { get; set; }

    [JsonPropertyName("duration_ms")]
    public long DurationMs { get; set; }

    [JsonPropertyName("session_duration_ms")]
    public long SessionDurationMs { get; set; }

    [JsonPropertyName("session_ended_at")]
    public string? SessionEndedAt { get; set; }

    /// <summary>The event's own data as the stored text.</summary>
    [JsonPropertyName("data")]
    public string? Data { get; set; }

    [JsonPropertyName("session_entities")]
    public List<SessionEntityItem>? SessionEntities { get; set; }

    [JsonPropertyName("session_data")]
    public JsonNode? SessionData { get; set; }

    [JsonPropertyName("playlist")]
    public string? Playlist { get; set; }

    [JsonPropertyName("session_crm_provider")]
    public string? SessionCrmProvider { get; set; }

    [JsonPropertyName("session_crm_related_object")]
    public string? SessionCrmRelatedObject { get; set; }

    [JsonPropertyName("session_crm_related_id")]
    public string? SessionCrmRelatedId { get; set; }
}

/// <summary>A CRM record that was current while a presentation was shown.</summary>
public sealed class SessionEntityItem
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("object_id")]
    public string? ObjectId { get; set; }

    [JsonPropertyName("object")]
    public string? Object { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
}

/// <summary>
/// Body for <c>POST /api/user-contacts/get-or-create</c>.
/// </summary>
public sealed class UserContactGetOrCreateRequest
{
    [JsonPropertyName("email")]
    public string Email { get; set; } = string.Empty;

    [JsonPropertyName("first_name")]
    public string FirstName { get; set; } = string.Empty;

    [JsonPropertyName("last_name")]
    public string LastName { get; set; } = string.Empty;
}

/// <summary>
/// Body for creating or updating a contact. Optional fields left null are not sent.
/// </summary>
public sealed class UserContactRequest
{
    [JsonPropertyName("greeting_type")]
    public string GreetingType { get; set; } = "Formal";

    [JsonPropertyName("salutation")]
    public string? Salutation { get; set; }

    [JsonPropertyName("first_name")]
    public string FirstName { get; set; } = string.Empty;

    [JsonPropertyName("last_name")]
    public string LastName { get; set; } = string.Empty;

    [JsonPropertyName("suffix")]
    public string? Suffix { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("company_name")]
    public string? CompanyName { get; set; }

    [JsonPropertyName("email")]
    public string Email { get; set; } = string.Empty;

    [JsonPropertyName("address1")]
    public string? Address1 { get; set; }

    [JsonPropertyName("address2")]
    public string? Address2 { get; set; }

    [JsonPropertyName("locality")]
    public string? Locality { get; set; }

    [JsonPropertyName("administrative_area")]
    public string? AdministrativeArea { get; set; }

    [JsonPropertyName("postal_code")]
    public string? PostalCode { get; set; }

    [JsonPropertyName("country")]
    public string? Country { get; set; }
}

/// <summary>
/// Body for <c>POST /api/user-contacts/search</c>: a free-text query or a CRM record to match.
/// </summary>
public sealed class UserContactSearchRequest
{
    [JsonPropertyName("query")]
    public string? Query { get; set; }

    [JsonPropertyName("crm_object")]
    public string? CrmObject { get; set; }

    [JsonPropertyName("crm_object_id")]
    public string? CrmObjectId { get; set; }

    [JsonPropertyName("limit")]
    public int? Limit { get; set; }
}

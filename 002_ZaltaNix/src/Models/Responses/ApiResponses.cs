using System.Text.Json;
using System.Text.Json.Serialization;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Models.Responses;

/// <summary>
/// The signed-in user as returned by <c>/api/app/user</c>, with the teams they belong to when asked
/// for. The optional flags stay null when the server leaves them out.
/// </summary>
public class UserResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("current_team_id")]
    public int CurrentTeamId { get; set; }

    [JsonPropertyName("role")]
    public string? Role { get; set; }

    [JsonPropertyName("current_team_role")]
    public string? CurrentTeamRole { get; set; }

    [JsonPropertyName("email")]
    public string Email { get; set; } = string.Empty;

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("full_name")]
    public string? FullName { get; set; }

    [JsonPropertyName("first_name")]
    public string FirstName { get; set; } = string.Empty;

    [JsonPropertyName("last_name")]
    public string LastName { get; set; } = string.Empty;

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    /// <summary>
    /// Read as a string map (the CRM provider sits under "crm_provider"); a shape that is not an
    /// object reads as an empty map.
    /// </summary>
    [JsonPropertyName("country")]
    public Dictionary<string, string>? Country { get; set; }

    [JsonPropertyName("timezone")]
    public string? Timezone { get; set; }

    [JsonPropertyName("locale")]
    public string? Locale { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("photo_url")]
    public string? PhotoUrl { get; set; }

    [JsonPropertyName("region")]
    public string? Region { get; set; }

    [JsonPropertyName("district")]
    public string? District { get; set; }

    [JsonPropertyName("territory")]
    public string? Territory { get; set; }

    [JsonPropertyName("hmac")]
    public string? Hmac { get; set; }

    [JsonPropertyName("ask_for_review")]
    public bool? AskForReview { get; set; }

    [JsonPropertyName("calendar_url")]
    public string? CalendarUrl { get; set; }

    [JsonPropertyName("scanner_enabled")]
    public bool? ScannerEnabled { get; set; }

    [JsonPropertyName("salesforce_profile_id")]
    public string? SalesforceProfileId { get; set; }

    [JsonPropertyName("salesforce_profile_name")]
    public string? SalesforceProfileName { get; set; }

    [JsonPropertyName("default_greeting_type")]
    public string? DefaultGreetingType { get; set; }

    [JsonPropertyName("is_employee")]
    public bool? IsEmployee { get; set; }

    [JsonPropertyName("is_super_admin")]
    public bool? IsSuperAdmin { get; set; }

    [JsonPropertyName("is_debug_mode")]
    public bool? IsDebugMode { get; set; }

    [JsonPropertyName("max_records_from_crm")]
    public int? MaxRecordsFromCrm { get; set; }

    [JsonPropertyName("can_use_haystack")]
    public bool? CanUseHaystack { get; set; }

    [JsonPropertyName("can_verify_emails")]
    public bool? CanVerifyEmails { get; set; }

    [JsonPropertyName("can_use_metabase")]
    public bool? CanUseMetabase { get; set; }

    [JsonPropertyName("teams")]
    public List<TeamResponse>? Teams { get; set; }
}

/// <summary>Reply to a profile photo upload.</summary>
public sealed class UserPhotoUploadResponse
{
    [JsonPropertyName("url")]
    public string? Url { get; set; }
}

/// <summary>A content folder with its nested-set bounds; PresentationIds lists what it holds.</summary>
public sealed class FolderResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("slug")]
    public string? Slug { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("image_uri")]
    public string? ImageUri { get; set; }

    [JsonPropertyName("parent_id")]
    public int? ParentId { get; set; }

    [JsonPropertyName("position")]
    public int Position { get; set; }

    [JsonPropertyName("team_id")]
    public int TeamId { get; set; }

    [JsonPropertyName("user_id")]
    public int? UserId { get; set; }

    /// <summary>Nested-set bounds, named as the server's nested-set columns.</summary>
    [JsonPropertyName("_lft")]
    public int Lft { get; set; }

    [JsonPropertyName("_rgt")]
    public int Rgt { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    [JsonPropertyName("presentation_ids")]
    public List<int>? PresentationIds { get; set; }

    /// <summary>The stored folder; missing text becomes empty and missing times now.</summary>
    public FolderEntity ToEntity() => new()
    {
        Id = Id,
        Name = Name ?? string.Empty,
        Slug = Slug ?? string.Empty,
        Description = Description ?? string.Empty,
        ImageUri = ImageUri,
        ParentId = ParentId,
        Position = Position,
        TeamId = TeamId,
        UserId = UserId,
        Lft = Lft,
        Rgt = Rgt,
        CreatedAt = CreatedAt ?? DateTime.UtcNow,
        UpdatedAt = UpdatedAt ?? DateTime.UtcNow,
    };
}

/// <summary>A presentation label and the presentations carrying it.</summary>
public sealed class LabelResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("slug")]
    public string Slug { get; set; } = string.Empty;

    [JsonPropertyName("color")]
    public string Color { get; set; } = string.Empty;

    [JsonPropertyName("presentation_ids")]
    public List<int>? PresentationIds { get; set; }
}

/// <summary>Envelope of <c>GET /api/app/labels/{id}</c>.</summary>
public sealed class LabelShowEnvelope
{
    [JsonPropertyName("label")]
    public LabelResponse Label { get; set; } = new();
}

/// <summary>A bookmark of the current user on a presentation.</summary>
public sealed class PresentationBookmarkResponse
{
    [JsonPropertyName("presentation_id")]
    public int PresentationId { get; set; }
}

/// <summary>One downloadable file of a presentation package.</summary>
public sealed class PresentationFileResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>Null when the file carries no code of its own.</summary>
    [JsonPropertyName("presentation_code")]
    public string? PresentationCode { get; set; }

    [JsonPropertyName("path")]
    public string Path { get; set; } = string.Empty;

    [JsonPropertyName("url")]
    public string Url { get; set; } = string.Empty;

    [JsonPropertyName("size")]
    public long Size { get; set; }

    [JsonPropertyName("hash")]
    public string? Hash { get; set; }

    [JsonPropertyName("mime_type")]
    public string? MimeType { get; set; }

    /// <summary>The server hash, with a blank hash read as none.</summary>
    [JsonIgnore]
    public string? EffectiveHash => string.IsNullOrWhiteSpace(Hash) ? null : Hash;
}

/// <summary>
/// Reply of the remote presentation search: the hits in rank order and the uuid of the search event
/// the server recorded for them (null when it recorded none).
/// </summary>
public sealed class PresentationSearchPage
{
    [JsonPropertyName("hits")]
    public List<PresentationSearchHit> Hits { get; set; } = new();

    [JsonPropertyName("search_event_uuid")]
    public string? SearchEventUuid { get; set; }

    /// <summary>Presentation ids of the hits in rank order, each once.</summary>
    [JsonIgnore]
    public IReadOnlyList<int> HitPresentationIds => (Hits ?? []).Select(h => h.Id).Distinct().ToList();
}

/// <summary>One ranked hit of the remote presentation search.</summary>
public sealed class PresentationSearchHit
{
    [JsonPropertyName("id")]
    public int Id { get; set; }
}

/// <summary>Counts returned for a search-analytics batch upload.</summary>
public sealed class PresentationSearchBatchResponse
{
    [JsonPropertyName("created")]
    public int Created { get; set; }

    [JsonPropertyName("duplicates")]
    public int Duplicates { get; set; }

    [JsonPropertyName("rejected")]
    public int Rejected { get; set; }

    /// <summary>One outcome per sent row, when the server lists them.</summary>
    [JsonPropertyName("results")]
    public List<PresentationSearchBatchResult>? Results { get; set; }

    /// <summary>
    /// The outcome of the row at <paramref name="index"/> of a batch of <paramref name="batchCount"/>
    /// rows: the result carrying its uuid, else the result at the same place when the server
    /// answered one per row. Without either, a batch with nothing rejected counts as created, and
    /// otherwise the row's outcome is unknown (left for retry).
    /// </summary>
    public static PresentationSearchBatchResult ResultRow(int index, string uuid, int batchCount, PresentationSearchBatchResponse response)
    {
        var results = response.Results;
        var match = results?.FirstOrDefault(r => string.Equals(r.Uuid, uuid, StringComparison.Ordinal));
        if (match is null && results is { } list && list.Count == batchCount && string.IsNullOrEmpty(list[index].Uuid))
            match = list[index];
        return match ?? new PresentationSearchBatchResult
        {
            Uuid = uuid,
            Status = results is null && response.Rejected == 0 ? "created" : null,
        };
    }

    /// <summary>
    /// A validation reject ("invalid…", "validation…") will fail again on every resend; any other
    /// error, or none, may pass later.
    /// </summary>
    public static bool IsPermanentRejectError(string? error) =>
        error is not null
        && (error.StartsWith("invalid", StringComparison.OrdinalIgnoreCase)
            || error.StartsWith("validation", StringComparison.OrdinalIgnoreCase));
}

/// <summary>The server's outcome for one row of a search-analytics batch.</summary>
public sealed class PresentationSearchBatchResult
{
    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }

    /// <summary>"created", "duplicate" or "rejected".</summary>
    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("error")]
    public string? Error { get; set; }

    /// <summary>Created and duplicate rows are both on the server, so they leave the outbox.</summary>
    [JsonIgnore]
    public bool IsOutboxSuccess => Status is "created" or "duplicate";

    [JsonIgnore]
    public bool IsRejected => Status == "rejected";
}

/// <summary>A product of the purchase drawer with the presentations it bundles.</summary>
public sealed class ProductResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("team_id")]
    public int TeamId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("slug")]
    public string? Slug { get; set; }

    [JsonPropertyName("external_id")]
    public string? ExternalId { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("is_active")]
    public bool IsActive { get; set; }

    [JsonPropertyName("is_external")]
    public bool IsExternal { get; set; }

    [JsonPropertyName("is_editable")]
    public bool IsEditable { get; set; }

    [JsonPropertyName("presentation_ids")]
    public List<int>? PresentationIds { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }
}

/// <summary>Reply to <c>POST /api/shared-links</c>: the link to hand to the contact.</summary>
public sealed class SharedLinkResponse
{
    [JsonPropertyName("share_url")]
    public string? ShareUrl { get; set; }
}

/// <summary>An OAuth connection of the user (CRM or other provider).</summary>
public sealed class OAuthTokenResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("provider")]
    public string? Provider { get; set; }

    [JsonPropertyName("is_crm")]
    public bool IsCrm { get; set; }

    [JsonPropertyName("is_salesforce")]
    public bool IsSalesforce { get; set; }

    [JsonPropertyName("is_sandbox")]
    public bool IsSandbox { get; set; }

    [JsonPropertyName("is_expired")]
    public bool IsExpired { get; set; }

    [JsonPropertyName("expires_at")]
    public DateTime? ExpiresAt { get; set; }

    /// <summary>A missing provider is stored as empty text.</summary>
    public OAuthTokenEntity ToEntity() => new()
    {
        Id = Id,
        UserId = UserId,
        Provider = Provider ?? string.Empty,
        IsCrm = IsCrm,
        IsSalesforce = IsSalesforce,
        IsSandbox = IsSandbox,
        IsExpired = IsExpired,
        ExpiresAt = ExpiresAt
    };
}

/// <summary>Remote settings of the app; each section and value may be missing.</summary>
public sealed class RemoteConfigResponse
{
    [JsonPropertyName("log_sync")]
    public RemoteLogSyncConfig? LogSync { get; set; }
}

/// <summary>How the app uploads its logs.</summary>
public sealed class RemoteLogSyncConfig
{
    [JsonPropertyName("enabled")]
    public bool? Enabled { get; set; }

    [JsonPropertyName("sync_interval_seconds")]
    public int? SyncIntervalSeconds { get; set; }

    [JsonPropertyName("sync_threshold")]
    public int? SyncThreshold { get; set; }

    [JsonPropertyName("max_local_logs")]
    public int? MaxLocalLogs { get; set; }
}

/// <summary>Reply of <c>/api/app/metabase/auth</c>: the signed dashboard URL.</summary>
public sealed class MetabaseAuthResponse
{
    [JsonPropertyName("url")]
    public string? Url { get; set; }
}

/// <summary>A form definition; its question data is kept as raw JSON text.</summary>
public sealed class FormApiResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>The form's "data" (its pages and questions) as JSON text, whether sent as an array or as encoded text.</summary>
    [JsonPropertyName("data")]
    [JsonConverter(typeof(FlexibleRawJsonStringConverter))]
    public string? DataJson { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }
}

/// <summary>Reply to submitting or updating a form response.</summary>
public sealed class FormSubmissionApiResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }
}

/// <summary>
/// A page of submitted form responses. No caller reads one yet, so it carries no fields of its own.
/// </summary>
public sealed class FormSubmissionPageResponse
{
}

/// <summary>A PDF bookmark stored on the server; PageIndex is zero-based.</summary>
public sealed class UserPdfBookmarkResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("presentation_id")]
    public int PresentationId { get; set; }

    [JsonPropertyName("identifier")]
    public string Identifier { get; set; } = string.Empty;

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("page_index")]
    public int PageIndex { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime CreatedAt { get; set; }

    /// <summary>The 1-based page shown to the user.</summary>
    [JsonIgnore]
    public int DisplayPage => UserPdfBookmarkPages.ToDisplayPage(PageIndex);
}

/// <summary>Body for storing a PDF bookmark; PageIndex is zero-based.</summary>
public sealed class UserPdfBookmarkCreateRequest
{
    [JsonPropertyName("identifier")]
    public string Identifier { get; set; } = string.Empty;

    [JsonPropertyName("page_index")]
    public int PageIndex { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("sort_key")]
    public int SortKey { get; set; }
}

/// <summary>A saved contact search filter; FilterData is passed through as raw JSON.</summary>
public sealed class UserContactSearchFilterResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("team_id")]
    public int TeamId { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("filter_data")]
    public JsonElement FilterData { get; set; }

    [JsonPropertyName("created_at")]
    public string? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public string? UpdatedAt { get; set; }
}

/// <summary>How a full contact download splits into batches.</summary>
public sealed class UserContactsBatchCursorsResponse
{
    [JsonPropertyName("batches")]
    public List<BatchCursor> Batches { get; set; } = new();

    [JsonPropertyName("total_count")]
    [JsonConverter(typeof(FlexibleIntConverter))]
    public int TotalCount { get; set; }
}

/// <summary>One batch of a contact download: the id it starts after and its size.</summary>
public sealed class BatchCursor
{
    [JsonPropertyName("batch_number")]
    public int BatchNumber { get; set; }

    [JsonPropertyName("start_id")]
    public int StartId { get; set; }

    [JsonPropertyName("chunk_size")]
    public int ChunkSize { get; set; }
}

/// <summary>Reply to a Help Scout ticket. No caller reads it, so it carries no fields of its own.</summary>
public sealed class HelpScoutConversationResponse
{
}

using System.Text.Json.Serialization;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Models.Responses;

/// <summary>Reply to an OCR upload: the scanned contact row and the task working on it.</summary>
public sealed class ScannedContactSubmitResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("task_id")]
    public string? TaskId { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }
}

/// <summary>One page of scanned contacts.</summary>
public sealed class ScannedContactListResponse
{
    [JsonPropertyName("data")]
    public List<ScannedContactResponse> Data { get; set; } = new();

    [JsonPropertyName("meta")]
    public LeadRetrievalCursorMeta? Meta { get; set; }

    [JsonIgnore]
    public string? NextCursor => Meta?.Cursor?.Next;
}

/// <summary>
/// A scanned business card with what OCR read, what the Apollo lookup matched and the per-field
/// suggestions. It is also cached as JSON through the source-generated context.
/// </summary>
public sealed class ScannedContactResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("error_message")]
    public string? ErrorMessage { get; set; }

    [JsonPropertyName("display_name")]
    public string? DisplayName { get; set; }

    [JsonPropertyName("first_name")]
    public string? FirstName { get; set; }

    [JsonPropertyName("last_name")]
    public string? LastName { get; set; }

    [JsonPropertyName("job_title")]
    public string? JobTitle { get; set; }

    [JsonPropertyName("company_name")]
    public string? CompanyName { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("linkedin_url")]
    public string? LinkedinUrl { get; set; }

    [JsonPropertyName("address")]
    public string? Address { get; set; }

    [JsonPropertyName("address1")]
    public string? Address1 { get; set; }

    [JsonPropertyName("address2")]
    public string? Address2 { get; set; }

    [JsonPropertyName("city")]
    public string? City { get; set; }

    [JsonPropertyName("state")]
    public string? State { get; set; }

    [JsonPropertyName("zip")]
    public string? Zip { get; set; }

    [JsonPropertyName("country")]
    public string? Country { get; set; }

    [JsonPropertyName("location")]
    public string? Location { get; set; }

    [JsonPropertyName("image_url")]
    public string? ImageUrl { get; set; }

    [JsonPropertyName("download_url")]
    public string? DownloadUrl { get; set; }

    [JsonPropertyName("match_status")]
    public string? MatchStatus { get; set; }

    [JsonPropertyName("match_strategy")]
    public string? MatchStrategy { get; set; }

    /// <summary>Between 0 and 1; null when no match was scored.</summary>
    [JsonPropertyName("match_confidence")]
    public double? MatchConfidence { get; set; }

    [JsonPropertyName("user")]
    public ScannedContactUserRef? User { get; set; }

    /// <summary>
    /// The Apollo and OCR blocks are JSON columns, which Laravel sends as <c>[]</c> when empty; they
    /// then read as empty blocks, as does a null.
    /// </summary>
    [JsonPropertyName("apollo")]
    [JsonConverter(typeof(LaravelEmptyObjectConverter<ContactScannerApolloMatch>))]
    public ContactScannerApolloMatch Apollo { get; set; } = new();

    [JsonPropertyName("ocr")]
    [JsonConverter(typeof(LaravelEmptyObjectConverter<ContactScannerOcrSignals>))]
    public ContactScannerOcrSignals Ocr { get; set; } = new();

    /// <summary>
    /// Per-field suggestions keyed by API field name (e.g. "first_name"); a null or non-object
    /// "suggested" reads as an empty map, from the API and from the cache alike.
    /// </summary>
    [JsonPropertyName("suggested")]
    [JsonConverter(typeof(ContactScannerSuggestedConverter))]
    public Dictionary<string, ContactScannerFieldSuggestion>? Suggested { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    [JsonPropertyName("team_id")]
    public int TeamId { get; set; }

    public ScannedContactEntity ToEntity(string responseJson)
    {
        var entity = new ScannedContactEntity();
        ApplyTo(entity, responseJson);
        return entity;
    }

    /// <summary>
    /// Copies the list columns onto a stored row and archives the whole response as
    /// <paramref name="responseJson"/>; the scanner is the user the server names.
    /// </summary>
    public void ApplyTo(ScannedContactEntity entity, string responseJson)
    {
        entity.Id = Id;
        entity.TeamId = TeamId;
        entity.UserId = User?.Id ?? 0;
        entity.ScannedByName = User?.Name;
        entity.DisplayName = DisplayName;
        entity.CompanyName = CompanyName;
        entity.JobTitle = JobTitle;
        entity.Email = Email;
        entity.Phone = Phone;
        entity.MatchStatus = MatchStatus;
        entity.Status = Status;
        entity.ErrorMessage = ErrorMessage;
        entity.ImageUrl = ImageUrl;
        entity.ResponseJson = responseJson;
        entity.CreatedAt = CreatedAt;
        entity.UpdatedAt = UpdatedAt;
    }
}

/// <summary>The team member who scanned the card.</summary>
public sealed class ScannedContactUserRef
{
    [JsonPropertyName("id")]
    public int? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
}

/// <summary>The Apollo lookup: the chosen person and the other candidates.</summary>
public sealed class ContactScannerApolloMatch
{
    [JsonPropertyName("match_status")]
    public string? MatchStatus { get; set; }

    /// <summary>An empty <c>[]</c> or null person reads as an empty person.</summary>
    [JsonPropertyName("person")]
    [JsonConverter(typeof(LaravelEmptyObjectConverter<ContactScannerApolloPerson>))]
    public ContactScannerApolloPerson Person { get; set; } = new();

    [JsonPropertyName("candidates")]
    public List<ContactScannerApolloPerson> Candidates { get; set; } = new();
}

/// <summary>
/// A person record from Apollo. The Resolved* and DisplayName values are derived for display and
/// never blank-null: the Apollo id falls back to the plain id, the company to the organization, and
/// the name to first and last name.
/// </summary>
public sealed class ContactScannerApolloPerson
{
    [JsonPropertyName("apollo_person_id")]
    public string? ApolloPersonId { get; set; }

    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("first_name")]
    public string FirstName { get; set; } = string.Empty;

    [JsonPropertyName("last_name")]
    public string LastName { get; set; } = string.Empty;

    [JsonPropertyName("title")]
    public string Title { get; set; } = string.Empty;

    [JsonPropertyName("email")]
    public string Email { get; set; } = string.Empty;

    [JsonPropertyName("email_status")]
    public string EmailStatus { get; set; } = string.Empty;

    [JsonPropertyName("phone")]
    public string Phone { get; set; } = string.Empty;

    [JsonPropertyName("linkedin_url")]
    public string LinkedinUrl { get; set; } = string.Empty;

    [JsonPropertyName("company_name")]
    public string? CompanyName { get; set; }

    [JsonPropertyName("organization_name")]
    public string? OrganizationName { get; set; }

    [JsonPropertyName("city")]
    public string City { get; set; } = string.Empty;

    [JsonPropertyName("state")]
    public string State { get; set; } = string.Empty;

    [JsonPropertyName("country")]
    public string Country { get; set; } = string.Empty;

    [JsonPropertyName("street_address")]
    public string StreetAddress { get; set; } = string.Empty;

    [JsonPropertyName("postal_code")]
    public string PostalCode { get; set; } = string.Empty;

    [JsonPropertyName("formatted_address")]
    public string FormattedAddress { get; set; } = string.Empty;

    public string ResolvedApolloPersonId =>
        !string.IsNullOrWhiteSpace(ApolloPersonId) ? ApolloPersonId! : Id ?? string.Empty;

    public string ResolvedCompanyName =>
        !string.IsNullOrWhiteSpace(CompanyName) ? CompanyName! : OrganizationName ?? string.Empty;

    public string DisplayName =>
        !string.IsNullOrWhiteSpace(Name)
            ? Name
            : string.Join(" ", new[] { FirstName, LastName }.Where(s => !string.IsNullOrWhiteSpace(s)));
}

/// <summary>Where a suggested field value came from ("ocr", "apollo", ...) and the text behind it.</summary>
public sealed class ContactScannerFieldSuggestion
{
    [JsonPropertyName("source")]
    public string Source { get; set; } = string.Empty;

    [JsonPropertyName("evidence")]
    public string? Evidence { get; set; }
}

/// <summary>
/// What OCR read from the card. The signal and confidence maps tolerate values of other shapes.
/// </summary>
public sealed class ContactScannerOcrSignals
{
    [JsonPropertyName("raw_text")]
    public string RawText { get; set; } = string.Empty;

    [JsonPropertyName("image_type")]
    public string? ImageType { get; set; }

    [JsonPropertyName("overall_confidence")]
    public double OverallConfidence { get; set; }

    [JsonPropertyName("person_signals")]
    [JsonConverter(typeof(FlexibleStringDictionaryConverter))]
    public Dictionary<string, string> PersonSignals { get; set; } = new();

    [JsonPropertyName("field_confidence")]
    [JsonConverter(typeof(FlexibleDoubleDictionaryConverter))]
    public Dictionary<string, double> FieldConfidence { get; set; } = new();

    [JsonPropertyName("extraction_notes")]
    public string? ExtractionNotes { get; set; }
}

using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Responses;

/// <summary>
/// Response from CRM REST API endpoint v1/crm.contact.
/// Maps all fields returned by the API projection endpoints.
/// </summary>
public class CrmContactResponse
{
    /// <summary>
    /// The CRM-side id; ToEntity stores it as ObjectId, not as the entity's own Id.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("is_active")]
    public bool IsActive { get; set; } = true;

    [JsonPropertyName("is_person_account")]
    public bool IsPersonAccount { get; set; }

    [JsonPropertyName("salutation")]
    public string? Salutation { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("slug")]
    public string Slug { get; set; } = string.Empty;

    /// <summary>
    /// Falls back to "Contact" when the payload has no object field.
    /// </summary>
    [JsonPropertyName("object")]
    public string Object { get; set; } = "Contact";

    /// <summary>
    /// Backend emits <c>email</c> on named list endpoints and <c>contact_email</c> on default index/show.
    /// </summary>
    [JsonPropertyName("email")]
    public string? Email { get; set; }

    /// <summary>
    /// The backend emits both <c>account_id</c> and <c>account.id</c>; we use the flat field.
    /// </summary>
    [JsonPropertyName("account_id")]
    public string? AccountId { get; set; }

    [JsonPropertyName("account_name")]
    public string? AccountName { get; set; }

    /// <summary>
    /// The backend emits both <c>job_title</c> and <c>title</c>.
    /// </summary>
    [JsonPropertyName("job_title")]
    public string? Title { get; set; }

    [JsonPropertyName("title")]
    public string? TitleAlt { get; set; }

    /// <summary>
    /// job_title wins unless it is null or whitespace; then the title field is used, which may also
    /// be null.
    /// </summary>
    public string? ResolvedTitle => string.IsNullOrWhiteSpace(Title) ? TitleAlt : Title;

    [JsonPropertyName("record_type_id")]
    public string? RecordTypeId { get; set; }

    [JsonPropertyName("record_type_name")]
    public string? RecordTypeName { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    /// <summary>
    /// Raw custom fields array. The backend emits this as a JSON-encoded string, so the converter
    /// accepts both a string and an array shape.
    /// </summary>
    [JsonPropertyName("raw")]
    [JsonConverter(typeof(FlexibleRawJsonStringConverter))]
    public string? Raw { get; set; }

    /// <summary>
    /// Every call creates a new random local Id, so mapping the same contact twice gives two
    /// different ids; match records on ObjectId.
    /// </summary>
    public CustomerEntity ToEntity() => new()
    {
        Id = Guid.NewGuid().ToString(),
        ObjectId = Id,
        Object = Object,
        IsActive = IsActive,
        IsPersonAccount = IsPersonAccount,
        Salutation = Salutation,
        Name = Name,
        Slug = Slug,
        Title = ResolvedTitle,
        RelatedObjectId = AccountId,
        RelatedObjectName = AccountName,
        RecordTypeId = RecordTypeId,
        RecordTypeName = RecordTypeName,
        UpdatedAt = UpdatedAt
    };
}

/// <summary>
/// Response from CRM REST API endpoint v1/crm.account, v1/crm.doc_holder, and v1/crm.responsible_party.
/// Maps all fields returned by the API projection endpoints.
/// </summary>
public class CrmAccountResponse
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("is_active")]
    public bool IsActive { get; set; } = true;

    [JsonPropertyName("is_person_account")]
    public bool IsPersonAccount { get; set; }

    [JsonPropertyName("salutation")]
    public string? Salutation { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("slug")]
    public string Slug { get; set; } = string.Empty;

    /// <summary>
    /// Falls back to "Account" when the payload has no object field, even for the other endpoints
    /// that share this type.
    /// </summary>
    [JsonPropertyName("object")]
    public string Object { get; set; } = "Account";

    [JsonPropertyName("designation")]
    public string? Designation { get; set; }

    [JsonPropertyName("specialty")]
    public string? Specialty { get; set; }

    [JsonPropertyName("primary_account_id")]
    public string? PrimaryAccountId { get; set; }

    [JsonPropertyName("primary_account_name")]
    public string? PrimaryAccountName { get; set; }

    [JsonPropertyName("record_type_id")]
    public string? RecordTypeId { get; set; }

    [JsonPropertyName("record_type_name")]
    public string? RecordTypeName { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    /// <summary>
    /// Raw custom fields array. The backend emits this as a JSON-encoded string, so the converter
    /// accepts both a string and an array shape.
    /// </summary>
    [JsonPropertyName("raw")]
    [JsonConverter(typeof(FlexibleRawJsonStringConverter))]
    public string? Raw { get; set; }

    /// <summary>
    /// As with contacts, a new Guid is made on every call; the primary account fills the same
    /// related-object columns that a contact's account uses.
    /// </summary>
    public CustomerEntity ToEntity() => new()
    {
        Id = Guid.NewGuid().ToString(),
        ObjectId = Id,
        Object = Object,
        IsActive = IsActive,
        IsPersonAccount = IsPersonAccount,
        Salutation = Salutation,
        Name = Name,
        Slug = Slug,
        Designation = Designation,
        Specialty = Specialty,
        RelatedObjectId = PrimaryAccountId,
        RelatedObjectName = PrimaryAccountName,
        RecordTypeId = RecordTypeId,
        RecordTypeName = RecordTypeName,
        UpdatedAt = UpdatedAt
    };
}

/// <summary>
/// Minimal CRM object response used for write-back operations (create, update).
/// </summary>
public class CrmObjectResponse
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("object")]
    public string? Object { get; set; }
}

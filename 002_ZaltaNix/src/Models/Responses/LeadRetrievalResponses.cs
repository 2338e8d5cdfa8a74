using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Models.Responses;

/// <summary>
/// One page of a cursor-paged list (lead retrieval, email lists, subscribers). NextCursor is the
/// value to ask for the following page with, and is null on the last page.
/// </summary>
public sealed class LeadRetrievalCursorPage<T>
{
    [JsonPropertyName("data")]
    public List<T> Data { get; set; } = new();

    [JsonPropertyName("meta")]
    public LeadRetrievalCursorMeta? Meta { get; set; }

    [JsonIgnore]
    public string? NextCursor => Meta?.Cursor?.Next;
}

/// <summary>The "meta" block of a cursor-paged list.</summary>
public sealed class LeadRetrievalCursorMeta
{
    [JsonPropertyName("cursor")]
    public LeadRetrievalCursor? Cursor { get; set; }
}

/// <summary>Cursor values of a page; Next is null on the last page.</summary>
public sealed class LeadRetrievalCursor
{
    [JsonPropertyName("next")]
    public string? Next { get; set; }
}

/// <summary>A lead-retrieval event, with its attendees when the server includes them.</summary>
public sealed class EventResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>Raw text: the server may send the uuid wrapped, as <c>[{uuid: ...}]</c>.</summary>
    [JsonPropertyName("uuid")]
    [JsonConverter(typeof(FlexibleRawJsonStringConverter))]
    public string? Uuid { get; set; }

    [JsonPropertyName("event_type")]
    public string? EventType { get; set; }

    [JsonPropertyName("is_test_event")]
    public bool IsTestEvent { get; set; }

    [JsonPropertyName("external_id")]
    public string? ExternalId { get; set; }

    [JsonPropertyName("crm_campaign_id")]
    public string? CrmCampaignId { get; set; }

    [JsonPropertyName("website")]
    public string? Website { get; set; }

    [JsonPropertyName("location")]
    public string? Location { get; set; }

    [JsonPropertyName("start_at")]
    public DateTime? StartAt { get; set; }

    [JsonPropertyName("end_at")]
    public DateTime? EndAt { get; set; }

    [JsonPropertyName("timezone")]
    public string? Timezone { get; set; }

    [JsonPropertyName("provider")]
    public string? Provider { get; set; }

    [JsonPropertyName("team_id")]
    public int TeamId { get; set; }

    [JsonPropertyName("owner_id")]
    public int? OwnerId { get; set; }

    [JsonPropertyName("form_id")]
    public int? FormId { get; set; }

    [JsonPropertyName("share_template_id")]
    public int? ShareTemplateId { get; set; }

    [JsonPropertyName("crm_object_type")]
    public string? CrmObjectType { get; set; }

    [JsonPropertyName("crm_object_id")]
    public string? CrmObjectId { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("slug")]
    public string? Slug { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    [JsonPropertyName("attendees")]
    public List<AttendeeResponse>? Attendees { get; set; }

    /// <summary>A new stored event; its attendee count is the number of attendees sent with it.</summary>
    public EventEntity ToEntity()
    {
        var entity = new EventEntity { AttendeeCount = Attendees?.Count ?? 0 };
        ApplyTo(entity);
        return entity;
    }

    /// <summary>
    /// Copies the server fields onto a stored event. The attendee count and the attendees are left
    /// alone, and a timestamp the server leaves out keeps the stored value.
    /// </summary>
    public void ApplyTo(EventEntity entity)
    {
        entity.Id = Id;
        entity.Uuid = CleanUuid(Uuid);
        entity.EventType = EventType;
        entity.IsTestEvent = IsTestEvent;
        entity.ExternalId = ExternalId;
        entity.CrmCampaignId = CrmCampaignId;
        entity.Website = Website;
        entity.Location = Location;
        entity.StartAt = StartAt;
        entity.EndAt = EndAt;
        entity.Timezone = Timezone;
        entity.Provider = Provider;
        entity.TeamId = TeamId;
        entity.OwnerId = OwnerId;
        entity.FormId = FormId;
        entity.ShareTemplateId = ShareTemplateId;
        entity.CrmObjectType = CrmObjectType;
        entity.CrmObjectId = CrmObjectId;
        entity.Status = Status ?? "Active";
        entity.Name = Name ?? string.Empty;
        entity.Slug = Slug ?? string.Empty;
        entity.CreatedAt = CreatedAt ?? entity.CreatedAt;
        entity.UpdatedAt = UpdatedAt ?? entity.UpdatedAt;
    }

    /// <summary>The first GUID in the raw text, or the trimmed text when it holds none and is not wrapped.</summary>
    private static string? CleanUuid(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;
        var match = Regex.Match(raw, "[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}");
        var text = raw.Trim();
        return match.Success ? match.Value : text[0] is '[' or '{' ? null : text;
    }
}

/// <summary>
/// A lead-retrieval attendee as the server sends it. The CRM object, Clearbit data and field bag
/// are kept as raw JSON text whether they arrive as objects or as encoded strings.
/// </summary>
public sealed class AttendeeResponse
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("team_id")]
    public int TeamId { get; set; }

    [JsonPropertyName("event_id")]
    public int EventId { get; set; }

    [JsonPropertyName("user_id")]
    public int? UserId { get; set; }

    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("salutation")]
    public string? Salutation { get; set; }

    [JsonPropertyName("first_name")]
    public string? FirstName { get; set; }

    [JsonPropertyName("last_name")]
    public string? LastName { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("slug")]
    public string? Slug { get; set; }

    [JsonPropertyName("degree")]
    public string? Degree { get; set; }

    [JsonPropertyName("designation")]
    public string? Designation { get; set; }

    [JsonPropertyName("specialty")]
    public string? Specialty { get; set; }

    [JsonPropertyName("npi")]
    public string? Npi { get; set; }

    [JsonPropertyName("industry")]
    public string? Industry { get; set; }

    [JsonPropertyName("company")]
    public string? Company { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("mobile_phone")]
    public string? MobilePhone { get; set; }

    [JsonPropertyName("linkedin_url")]
    public string? LinkedinUrl { get; set; }

    [JsonPropertyName("address")]
    public string? Address { get; set; }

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

    [JsonPropertyName("card_id")]
    public string? CardId { get; set; }

    [JsonPropertyName("source")]
    public string? Source { get; set; }

    [JsonPropertyName("form_response_id")]
    public int? FormResponseId { get; set; }

    [JsonPropertyName("crm_object_type")]
    public string? CrmObjectType { get; set; }

    [JsonPropertyName("crm_object_id")]
    public string? CrmObjectId { get; set; }

    [JsonPropertyName("crm_object")]
    [JsonConverter(typeof(FlexibleRawJsonStringConverter))]
    public string? CrmObject { get; set; }

    [JsonPropertyName("user_contact_id")]
    public int? UserContactId { get; set; }

    [JsonPropertyName("checked_in_by_id")]
    public int? CheckedInById { get; set; }

    [JsonPropertyName("checked_in_at")]
    public DateTime? CheckedInAt { get; set; }

    [JsonPropertyName("checked_out_at")]
    public DateTime? CheckedOutAt { get; set; }

    [JsonPropertyName("declined_at")]
    public DateTime? DeclinedAt { get; set; }

    [JsonPropertyName("clearbit_id")]
    public string? ClearbitId { get; set; }

    [JsonPropertyName("clearbit_data")]
    [JsonConverter(typeof(FlexibleRawJsonStringConverter))]
    public string? ClearbitData { get; set; }

    [JsonPropertyName("clearbit_company_id")]
    public string? ClearbitCompanyId { get; set; }

    [JsonPropertyName("clearbit_company_data")]
    [JsonConverter(typeof(FlexibleRawJsonStringConverter))]
    public string? ClearbitCompanyData { get; set; }

    [JsonPropertyName("data")]
    [JsonConverter(typeof(FlexibleRawJsonStringConverter))]
    public string? Data { get; set; }

    [JsonPropertyName("mobilelock_url")]
    public string? MobilelockUrl { get; set; }

    [JsonPropertyName("created_by_user_name")]
    public string? CreatedByUserName { get; set; }

    [JsonPropertyName("photo_url")]
    public string? PhotoUrl { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTime? UpdatedAt { get; set; }

    /// <summary>A new stored attendee; local-only state keeps its defaults.</summary>
    public AttendeeEntity ToEntity()
    {
        var entity = new AttendeeEntity();
        ApplyTo(entity);
        return entity;
    }

    /// <summary>
    /// Copies the server fields onto a stored attendee. Local sync state (HttpStatus, hashes,
    /// LocalUpdatedAt) is left alone; a timestamp the server leaves out keeps the stored value.
    /// </summary>
    public void ApplyTo(AttendeeEntity entity)
    {
        entity.Id = Id;
        entity.TeamId = TeamId;
        entity.EventId = EventId;
        entity.UserId = UserId;
        entity.Type = Type;
        entity.Status = Status;
        entity.Salutation = Salutation;
        entity.FirstName = FirstName;
        entity.LastName = LastName;
        entity.Name = Name;
        entity.Slug = Slug;
        entity.Degree = Degree;
        entity.Designation = Designation;
        entity.Specialty = Specialty;
        entity.Npi = Npi;
        entity.Industry = Industry;
        entity.Company = Company;
        entity.Title = Title;
        entity.Email = Email;
        entity.Phone = Phone;
        entity.MobilePhone = MobilePhone;
        entity.LinkedinUrl = LinkedinUrl;
        entity.Address = Address;
        entity.Street1 = Street1;
        entity.Street2 = Street2;
        entity.City = City;
        entity.State = State;
        entity.PostalCode = PostalCode;
        entity.Country = Country;
        entity.Note = Note;
        entity.BadgeId = BadgeId;
        entity.CardId = CardId;
        entity.Source = Source;
        entity.FormResponseId = FormResponseId;
        entity.CrmObjectType = CrmObjectType;
        entity.CrmObjectId = CrmObjectId;
        entity.CrmObject = CrmObject;
        entity.UserContactId = UserContactId;
        entity.CheckedInById = CheckedInById;
        entity.CheckedInAt = CheckedInAt;
        entity.CheckedOutAt = CheckedOutAt;
        entity.DeclinedAt = DeclinedAt;
        entity.ClearbitId = ClearbitId;
        entity.ClearbitData = ClearbitData;
        entity.ClearbitCompanyId = ClearbitCompanyId;
        entity.ClearbitCompanyData = ClearbitCompanyData;
        entity.Data = Data;
        entity.MobilelockUrl = MobilelockUrl;
        entity.CreatedByUserName = CreatedByUserName;
        entity.PhotoUrl = PhotoUrl;
        entity.CreatedAt = CreatedAt ?? entity.CreatedAt;
        entity.UpdatedAt = UpdatedAt ?? entity.UpdatedAt;
    }
}

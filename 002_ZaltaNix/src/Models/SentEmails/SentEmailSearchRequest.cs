/*
 * Serializes the body for the emails.list request. Every nullable property is skipped when null,
 * so only the filters that are set appear. SenderId and PerPage are always written.
 * SentEmailFilters.ToSearchRequest fills the body after trimming blanks to null.
 */
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.SentEmails;

/// <summary>
/// Request body for <c>POST /api/emails.list</c> (MOBILE_SENT_EMAILS_SPEC §7).
/// </summary>
public sealed class SentEmailSearchRequest
{
    /// <summary>
    /// This is always written; an unset value goes out as 0.
    /// </summary>
    [JsonPropertyName("sender_id")]
    public int SenderId { get; set; }

    /// <summary>
    /// Holds a yyyy-MM-dd string, not a DateOnly, so the wire format is fixed by the code that
    /// fills it.
    /// </summary>
    [JsonPropertyName("start_at")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? StartAt { get; set; }

    [JsonPropertyName("end_at")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? EndAt { get; set; }

    [JsonPropertyName("status")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Status { get; set; }

    [JsonPropertyName("recipient")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Recipient { get; set; }

    [JsonPropertyName("subject")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Subject { get; set; }

    [JsonPropertyName("first_name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? FirstName { get; set; }

    [JsonPropertyName("last_name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? LastName { get; set; }

    [JsonPropertyName("company_name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? CompanyName { get; set; }

    [JsonPropertyName("campaign_id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? CampaignId { get; set; }

    [JsonPropertyName("user_contact_id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? UserContactId { get; set; }

    [JsonPropertyName("tag")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Tag { get; set; }

    /// <summary>
    /// This is a string "1" or "0" rather than a JSON boolean. Null leaves the key out.
    /// </summary>
    [JsonPropertyName("is_sharing_email")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? IsSharingEmail { get; set; }

    [JsonPropertyName("cursor")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Cursor { get; set; }

    /// <summary>
    /// This is always written and defaults to 50, the same default used by ToSearchRequest.
    /// </summary>
    [JsonPropertyName("per_page")]
    public int PerPage { get; set; } = 50;
}

/*
 * Holds one campaign as read from JSON and derives the text and flags a campaign screen shows.
 * These cover status name, whether send, cancel or delete is allowed, list name, subject,
 * recipient and sender chips, and dates. Derived members carry JsonIgnore, so the serializer skips
 * them in both directions and they are recomputed on every read. Several build on each other:
 * DisplaySubject reads Subject, and HeroDateText reads PrimaryDate and HeroDatePrefix.
 */
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Campaigns;

/// <summary>Campaign resource.</summary>
public sealed class CampaignResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("team_id")]
    public int TeamId { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("email_list_id")]
    public int EmailListId { get; set; }

    [JsonPropertyName("share_template_id")]
    public int? ShareTemplateId { get; set; }

    [JsonPropertyName("from_name")]
    public string FromName { get; set; }

    [JsonPropertyName("from_email")]
    public string FromEmail { get; set; }

    /// <summary>Raw status from API (draft, scheduled, queued, sending, sent, canceled).</summary>
    [JsonPropertyName("status")]
    public string StatusRaw { get; set; }

    [JsonPropertyName("is_draft")]
    public bool IsDraft { get; set; }

    [JsonPropertyName("is_scheduled")]
    public bool IsScheduled { get; set; }

    [JsonPropertyName("is_queued")]
    public bool IsQueued { get; set; }

    [JsonPropertyName("is_sending")]
    public bool IsSending { get; set; }

    [JsonPropertyName("is_sent")]
    public bool IsSent { get; set; }

    [JsonPropertyName("is_canceled")]
    public bool IsCanceled { get; set; }

    [JsonPropertyName("scheduled_at")]
    public DateTimeOffset? ScheduledAt { get; set; }

    [JsonPropertyName("sent_at")]
    public DateTimeOffset? SentAt { get; set; }

    [JsonPropertyName("created_at")]
    public DateTimeOffset? CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTimeOffset? UpdatedAt { get; set; }

    [JsonPropertyName("canceled_at")]
    public DateTimeOffset? CanceledAt { get; set; }

    [JsonPropertyName("verified_count")]
    public int VerifiedCount { get; set; }

    [JsonPropertyName("subscriber_count")]
    public int SubscriberCount { get; set; }

    [JsonPropertyName("recipient_count")]
    public int RecipientCount { get; set; }

    [JsonPropertyName("valid_recipient_count")]
    public int ValidRecipientCount { get; set; }

    [JsonPropertyName("invalid_recipient_count")]
    public int InvalidRecipientCount { get; set; }

    [JsonPropertyName("blocked_recipient_count")]
    public int BlockedRecipientCount { get; set; }

    [JsonPropertyName("unsubscribed_recipient_count")]
    public int UnsubscribedRecipientCount { get; set; }

    [JsonPropertyName("bounced_recipient_count")]
    public int BouncedRecipientCount { get; set; }

    [JsonPropertyName("metrics")]
    public CampaignMetricsResponse Metrics { get; set; }

    /// <summary>
    /// Kept as a raw JSON element because EmailListName accepts the list either bare or wrapped in
    /// a data object.
    /// </summary>
    [JsonPropertyName("list")]
    public System.Text.Json.JsonElement? List { get; set; }

    /// <summary>
    /// Kept raw; Subject reads only its subject key.
    /// </summary>
    [JsonPropertyName("message_data")]
    public System.Text.Json.JsonElement? MessageData { get; set; }

    /// <summary>
    /// Parsed from StatusRaw on each read, so changing StatusRaw changes this and every flag below
    /// that uses it.
    /// </summary>
    [JsonIgnore]
    public CampaignStatus? Status => CampaignStatusParser.TryParse(StatusRaw);

    /// <summary>
    /// Falls back to the raw string when parsing gives null, and to "Unknown" when StatusRaw is
    /// null too.
    /// </summary>
    [JsonIgnore]
    public string DisplayStatus => Status is { } s
        ? CampaignStatusParser.DisplayName(s)
        : StatusRaw ?? "Unknown";

    /// <summary>
    /// Either boolean flag grants the action even if StatusRaw is missing or unparsed. The parsed
    /// status is consulted only when both flags are false.
    /// </summary>
    [JsonIgnore]
    public bool CanSendImmediately =>
        IsScheduled
        || IsQueued
        || (Status is { } s && CampaignStatusParser.CanSendImmediately(s));

    [JsonIgnore]
    public bool CanCancel =>
        IsScheduled
        || IsQueued
        || (Status is { } s && CampaignStatusParser.CanCancel(s));

    /// <summary>
    /// IsCanceled alone permits deletion whatever StatusRaw says.
    /// </summary>
    [JsonIgnore]
    public bool CanDelete =>
        IsCanceled
        || (Status is { } s && CampaignStatusParser.CanDelete(s));

    [JsonIgnore]
    public string EmailListName
    {
        get
        {
            // Null, undefined or absent list data yields an empty name rather than null.
            if (!List.HasValue || List.Value.ValueKind is System.Text.Json.JsonValueKind.Null or System.Text.Json.JsonValueKind.Undefined)
                return string.Empty;

            var root = List.Value;
            // Unwraps a data envelope. For example, {"data":{"name":" News "}} and {"name":"News"}
            // both yield "News".
            if (root.ValueKind == System.Text.Json.JsonValueKind.Object
                && root.TryGetProperty("data", out var dataProperty)
                && dataProperty.ValueKind == System.Text.Json.JsonValueKind.Object)
                root = dataProperty;

            if (root.ValueKind == System.Text.Json.JsonValueKind.Object
                && root.TryGetProperty("name", out var nameProperty)
                && nameProperty.ValueKind == System.Text.Json.JsonValueKind.String)
                return nameProperty.GetString()?.Trim() ?? string.Empty;

            return string.Empty;
        }
    }

    [JsonIgnore]
    public string Subject
    {
        get
        {
            // Returns null when message_data is absent or not an object. It also returns null when
            // subject is missing, not a string, or blank after trimming.
            if (!MessageData.HasValue || MessageData.Value.ValueKind != System.Text.Json.JsonValueKind.Object)
                return null;

            if (MessageData.Value.TryGetProperty("subject", out var subjectProperty)
                && subjectProperty.ValueKind == System.Text.Json.JsonValueKind.String)
            {
                var value = subjectProperty.GetString()?.Trim();
                return string.IsNullOrEmpty(value) ? null : value;
            }

            return null;
        }
    }

    [JsonIgnore]
    public string DisplaySubject =>
        !string.IsNullOrWhiteSpace(Subject) ? Subject.Trim() : "(No subject)";

    [JsonIgnore]
    public string DetailNavigationTitle
    {
        get
        {
            var name = Name?.Trim() ?? string.Empty;
            return !string.IsNullOrEmpty(name) ? name : "Campaign";
        }
    }

    [JsonIgnore]
    public string ListRowSecondaryText
    {
        // Returns null when the subject only repeats the campaign name, ignoring case, or is the
        // placeholder. For example, name "Spring Sale" with subject "spring sale" gives null. A
        // subject that literally reads "(No subject)" is hidden as well.
        get
        {
            var subject = DisplaySubject;
            var name = Name?.Trim() ?? string.Empty;

            if (string.Equals(subject, name, StringComparison.OrdinalIgnoreCase))
                return null;

            if (string.Equals(subject, "(No subject)", StringComparison.Ordinal))
                return null;

            return subject;
        }
    }

    [JsonIgnore]
    public DateTimeOffset? PrimaryDate => SentAt ?? ScheduledAt ?? CreatedAt;

    [JsonIgnore]
    public string PrimaryDateDisplay =>
        PrimaryDate is { } date
            ? $"{date.ToLocalTime():MMM d}, {date.ToLocalTime():h:mm tt}"
            : string.Empty;

    [JsonIgnore]
    public string DisplayListName
    {
        get
        {
            var name = EmailListName;
            if (!string.IsNullOrEmpty(name))
                return name;

            // Fallbacks when no list name is found: a positive id gives "List #42"-style text, and
            // zero or a negative id gives "Email list".
            return EmailListId > 0 ? $"List #{EmailListId}" : "Email list";
        }
    }

    [JsonIgnore]
    public string? HeroListChipText
    {
        get
        {
            var name = EmailListName;
            if (string.IsNullOrEmpty(name))
                return null;

            var title = Name?.Trim() ?? string.Empty;
            // The chip is dropped when the list name equals the campaign name, ignoring case, to
            // avoid showing it twice.
            return string.Equals(name, title, StringComparison.OrdinalIgnoreCase) ? null : name;
        }
    }

    [JsonIgnore]
    public string? HeroRecipientsChipText
    {
        get
        {
            var total = RecipientCount;
            var valid = ValidRecipientCount;

            // Zero or negative counts count as absent.
            if (total <= 0 && valid <= 0)
                return null;

            // Both counts are known and differ. For example, 115 valid of 120 shows "115 of 120
            // valid". Equal counts fall through to the plain count.
            if (total > 0 && valid > 0 && valid != total)
                return $"{valid} of {total} valid";

            // Total is used when positive, else valid. So total 0 with valid 3 gives "3
            // recipients", and exactly 1 gives the singular form.
            var count = total > 0 ? total : valid;
            return count == 1 ? "1 recipient" : $"{count} recipients";
        }
    }

    [JsonIgnore]
    public string? HeroFromChipText
    {
        get
        {
            // The sender name is preferred over the email. Whitespace-only values count as
            // missing, and null means no chip.
            var fromName = FromName?.Trim();
            if (!string.IsNullOrEmpty(fromName))
                return fromName;

            var fromEmail = FromEmail?.Trim();
            return string.IsNullOrEmpty(fromEmail) ? null : fromEmail;
        }
    }

    /// <summary>
    /// "Sent" applies whenever SentAt is set, even if IsScheduled is true. "Scheduled" needs
    /// IsScheduled with no SentAt. Otherwise "Date" labels the ScheduledAt or CreatedAt that
    /// PrimaryDate fell back to.
    /// </summary>
    [JsonIgnore]
    public string HeroDatePrefix =>
        IsScheduled && SentAt is null ? "Scheduled"
        : SentAt is not null ? "Sent"
        : "Date";

    [JsonIgnore]
    public string HeroDateText
    {
        get
        {
            // Empty when all three dates are null. Unlike PrimaryDateDisplay, this text includes
            // the year.
            if (PrimaryDate is not { } date)
                return string.Empty;

            var local = date.ToLocalTime();
            return $"{HeroDatePrefix} {local:MMM d, yyyy}, {local:h:mm tt}";
        }
    }

    [JsonIgnore]
    public string ScheduledBannerText
    {
        get
        {
            // Needs both the IsScheduled flag and a ScheduledAt value; if either is missing, no
            // banner text is produced.
            if (!IsScheduled || ScheduledAt is not { } date)
                return string.Empty;

            var local = date.ToLocalTime();
            return $"Scheduled to send {local:dddd, MMMM d, yyyy} at {local:h:mm tt}";
        }
    }
}

/*
 * Models the JSON of a sent-email API and the text a UI shows for it, using System.Text.Json.
 * Date-range presets become inclusive start and end dates. A message row keeps its loosely shaped
 * relationships (contact, recipients, sender) as raw JsonElement values and decodes them on
 * demand, caching the contact and recipient results for the display properties that build on them.
 * Webhook events become a label, a status chip, a brush key and a sentence of detail. Page types
 * expose the next cursor and the total count from their meta blocks.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Models.SentEmails;

public static class SentEmailDateRangePresetExtensions
{
    /// <summary>
    /// Values outside the named presets fall back to the enum's own name through ToString.
    /// </summary>
    public static string DisplayName(this SentEmailDateRangePreset preset) => preset switch
    {
        SentEmailDateRangePreset.Past7Days => "Past 7 days",
        SentEmailDateRangePreset.Past30Days => "Past 30 days",
        SentEmailDateRangePreset.Past60Days => "Past 60 days",
        SentEmailDateRangePreset.ThisMonth => "This month",
        SentEmailDateRangePreset.ThisYear => "This year",
        SentEmailDateRangePreset.AllTime => "All time",
        SentEmailDateRangePreset.Custom => "Custom",
        _ => preset.ToString()
    };

    /// <summary>
    /// Each range ends today and counts both ends, so Past7Days runs from today minus 6 days
    /// through today, which is seven days.
    /// </summary>
    public static (DateOnly? Start, DateOnly? End) DateBounds(
        this SentEmailDateRangePreset preset,
        DateTime? now = null,
        Calendar? calendar = null)
    {
        calendar ??= CultureInfo.CurrentCulture.Calendar;
        // Passing now pins the clock for callers that need a fixed reference day; otherwise local
        // time is used.
        var localNow = now ?? DateTime.Now;
        var today = DateOnly.FromDateTime(localNow.Date);

        // AllTime and Custom give (null, null), meaning the preset sets no bound; an undefined
        // enum value gets the same range as Past30Days.
        return preset switch
        {
            SentEmailDateRangePreset.Past7Days => (today.AddDays(-6), today),
            SentEmailDateRangePreset.Past30Days => (today.AddDays(-29), today),
            SentEmailDateRangePreset.Past60Days => (today.AddDays(-59), today),
            SentEmailDateRangePreset.ThisMonth => (new DateOnly(today.Year, today.Month, 1), today),
            SentEmailDateRangePreset.ThisYear => (new DateOnly(today.Year, 1, 1), today),
            SentEmailDateRangePreset.AllTime => (null, null),
            SentEmailDateRangePreset.Custom => (null, null),
            _ => (today.AddDays(-29), today)
        };
    }
}

/// <summary>
/// Relationship fields stay as JsonElement because they arrive as a bare string, a flat object or a
/// { "data": … } envelope; the Get methods decode each form.
/// </summary>
public sealed class SentEmailMessageResponse
{
    /// <summary>
    /// Case-insensitive matching is used only for the second-stage deserialization of nested
    /// elements in this class.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNameCaseInsensitive = true
    };

    [JsonPropertyName("id")] public int Id { get; set; }
    [JsonPropertyName("subject")] public string? Subject { get; set; }
    [JsonPropertyName("status")] public string? StatusRaw { get; set; }
    [JsonPropertyName("created_at")] public DateTimeOffset? CreatedAt { get; set; }
    [JsonPropertyName("from_name")] public string? FromName { get; set; }
    [JsonPropertyName("from_email")] public string? FromEmail { get; set; }
    [JsonPropertyName("from_address")] public string? FromAddress { get; set; }
    [JsonPropertyName("is_mailgun")] public bool IsMailgun { get; set; }
    [JsonPropertyName("is_nylas")] public bool IsNylas { get; set; }
    [JsonPropertyName("is_test")] public bool IsTest { get; set; }
    [JsonPropertyName("is_scheduled_in_future")] public bool IsScheduledInFuture { get; set; }
    [JsonPropertyName("delivery_status_message")] public string? DeliveryStatusMessage { get; set; }
    /// <summary>
    /// Held as JsonElement so that a number, a string or null all deserialize without error.
    /// </summary>
    [JsonPropertyName("delivery_status_code")] public JsonElement? DeliveryStatusCode { get; set; }

    /// <summary>Often just the email string.</summary>
    [JsonPropertyName("recipient")]
    public JsonElement? Recipient { get; set; }

    /// <summary>List endpoint: <c>{ "data": [ { "email", "first_name", … } ] }</c>.</summary>
    [JsonPropertyName("recipients")]
    public JsonElement? Recipients { get; set; }

    /// <summary><c>userContact</c> relationship (full contact).</summary>
    [JsonPropertyName("userContact")]
    public JsonElement? UserContact { get; set; }

    /// <summary><c>user_contact</c> fallback for the contact.</summary>
    [JsonPropertyName("user_contact")]
    public JsonElement? UserContactSnake { get; set; }

    /// <summary><c>sender</c> relationship: <c>{ email, name, full_name }</c>. Used as the reply-to source.</summary>
    [JsonPropertyName("sender")]
    public JsonElement? Sender { get; set; }

    /// <summary>
    /// Parsed again on every read; null when the parser gives no result, and StatusDisplay then
    /// shows the raw text.
    /// </summary>
    [JsonIgnore] public SentEmailStatus? Status => SentEmailStatusParser.TryParse(StatusRaw);

    /// <summary>
    /// FromEmail wins, then FromAddress; whitespace-only values count as missing and the result is
    /// never null.
    /// </summary>
    [JsonIgnore] public string EffectiveFromEmail
        => string.IsNullOrWhiteSpace(FromEmail)
            ? (string.IsNullOrWhiteSpace(FromAddress) ? string.Empty : FromAddress)
            : FromEmail;

    /// <summary>
    /// Both results are computed once; setting UserContact, UserContactSnake or Recipients after
    /// the first call does not change what is returned.
    /// </summary>
    private SentEmailContactSnapshot? _contactCache;
    /// <summary>
    /// A separate flag is needed because null is a valid cached contact; without it, a row with no
    /// contact would be parsed again on every property read.
    /// </summary>
    private bool _contactResolved;
    private IReadOnlyList<SentEmailRecipientResponse>? _recipientsCache;

    /// <summary>Resolve the full contact snapshot, unwrapping the <c>{ "data": … }</c> envelope.</summary>
    public SentEmailContactSnapshot? GetUserContact()
    {
        if (_contactResolved) return _contactCache;
        // Set before parsing, so a null result is cached, and if Deserialize throws, later calls
        // return the null cache instead of retrying.
        _contactResolved = true;

        // UserContact takes precedence whenever it holds a value; the snake_case copy is read only
        // when it is absent.
        var raw = UserContact ?? UserContactSnake;
        if (raw is null || raw.Value.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined)
        {
            _contactCache = null; return null;
        }

        var unwrapped = UnwrapInclude(raw.Value);
        // Only an object is deserialized; an array or string after unwrapping yields a null
        // contact.
        return _contactCache = unwrapped is { ValueKind: JsonValueKind.Object }
            ? unwrapped.Value.Deserialize<SentEmailContactSnapshot>(JsonOpts)
            : null;
    }

    /// <summary>Reply-to email from the sender relation, when present.</summary>
    public string? GetReplyToEmail()
    {
        // Not cached, so each call unwraps the sender again; a non-string email gives null.
        var sender = UnwrapInclude(Sender);
        if (sender is null) return null;
        if (sender.Value.TryGetProperty("email", out var e) && e.ValueKind == JsonValueKind.String)
            return e.GetString();
        return null;
    }

    /// <summary>
    /// Prefers "name" over "full_name"; values that are not strings are skipped.
    /// </summary>
    public string? GetReplyToName()
    {
        var sender = UnwrapInclude(Sender);
        if (sender is null) return null;
        if (sender.Value.TryGetProperty("name", out var n) && n.ValueKind == JsonValueKind.String)
            return n.GetString();
        if (sender.Value.TryGetProperty("full_name", out var full) && full.ValueKind == JsonValueKind.String)
            return full.GetString();
        return null;
    }

    /// <summary>
    /// Accepts a bare string or { "data": "…" }; any other shape gives null.
    /// </summary>
    public string? GetRecipientEmailPrimitive()
    {
        if (Recipient is not { } r) return null;
        if (r.ValueKind == JsonValueKind.String) return r.GetString();
        if (r.ValueKind == JsonValueKind.Object && r.TryGetProperty("data", out var d) && d.ValueKind == JsonValueKind.String)
            return d.GetString();
        return null;
    }

    /// <summary>
    /// The cache doubles as the resolved flag because the result is never null, only an empty list.
    /// </summary>
    public IReadOnlyList<SentEmailRecipientResponse> GetRecipients()
    {
        if (_recipientsCache is not null) return _recipientsCache;
        // A missing recipients field gives an empty list.
        if (Recipients is not { } el) return _recipientsCache = Array.Empty<SentEmailRecipientResponse>();

        // A plain array is accepted as well as the { "data": [ … ] } list form.
        if (el.ValueKind == JsonValueKind.Array)
            return _recipientsCache = el.Deserialize<List<SentEmailRecipientResponse>>(JsonOpts) ?? new();

        if (el.ValueKind == JsonValueKind.Object &&
            el.TryGetProperty("data", out var data) &&
            data.ValueKind == JsonValueKind.Array)
            return _recipientsCache = data.Deserialize<List<SentEmailRecipientResponse>>(JsonOpts) ?? new();

        // Any other shape, such as a string, also gives an empty list.
        return _recipientsCache = Array.Empty<SentEmailRecipientResponse>();
    }

    /// <summary>
    /// Unwrap include envelopes: <c>{ "data": { … } }</c> → the inner element.
    /// </summary>
    private static JsonElement? UnwrapInclude(JsonElement? el)
    {
        // JSON null or undefined gives null, so callers need only one null check.
        if (el is null || el.Value.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined) return null;
        var v = el.Value;
        // { "data": { … } } yields the inner object.
        if (v.ValueKind == JsonValueKind.Object && v.TryGetProperty("data", out var inner) && inner.ValueKind == JsonValueKind.Object)
            return inner;
        // A flat object, such as a sender { email, name }, is returned as is; { "data": "x" } also
        // returns the outer object because its data is not an object.
        return v.ValueKind == JsonValueKind.Object ? v : null;
    }

    /// <summary>
    /// Falls back from the contact's display name, to the primary recipient email, to a fixed
    /// label.
    /// </summary>
    public string ListTitle =>
        GetUserContact()?.DisplayName is { Length: > 0 } name
            ? name
            : PrimaryRecipientEmail ?? "Unknown recipient";

    public string ListSubtitle =>
        string.IsNullOrWhiteSpace(Subject) ? "(No subject)" : Subject!.Trim();

    public string? SecondaryListEmail
    {
        get
        {
            // Shown only when it adds information: if the title is already that email (no contact,
            // or a contact with no name), the comparison ignores case and null is returned.
            var email = PrimaryRecipientEmail;
            if (string.IsNullOrWhiteSpace(email)) return null;
            return string.Equals(email, ListTitle, StringComparison.OrdinalIgnoreCase) ? null : email;
        }
    }

    public string? CompanyName => GetUserContact()?.CompanyName;

    /// <summary>
    /// Lookup order is the contact's email, then the recipient list, then the bare recipient field.
    /// </summary>
    public string? PrimaryRecipientEmail
    {
        get
        {
            var contact = GetUserContact();
            if (!string.IsNullOrWhiteSpace(contact?.Email)) return contact.Email;

            var list = GetRecipients();
            // Prefers a "to" recipient; with [cc a, to b] the result is b, and with [cc a] it is
            // a.
            var first = list.FirstOrDefault(r => r.IsTo) ?? list.FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(first?.Email)) return first.Email;

            return GetRecipientEmailPrimitive();
        }
    }

    /// <summary>
    /// The contact id of this row's recipient. Null means the recipient has no
    /// contact with an id and an email.
    /// </summary>
    public int? ComposeContactId
    {
        get
        {
            var c = GetUserContact();
            // Needs a positive id and a non-blank email; an id missing from the JSON reads as 0
            // and gives null.
            return c is { Id: > 0 } && !string.IsNullOrWhiteSpace(c.Email) ? c.Id : null;
        }
    }

    public string StatusDisplay
        => Status is { } s ? SentEmailStatusParser.DisplayName(s) : StatusRaw ?? "Unknown";

    /// <summary>
    /// The "g" format uses the current culture's short date and time.
    /// </summary>
    public string CreatedDisplay
        => CreatedAt is { } dto ? dto.ToLocalTime().ToString("g") : "";

    /// <summary>
    /// Inline date for the master row, e.g. "May 30, 2:19 AM". Returns empty when no
    /// send timestamp is available.
    /// </summary>
    public string RowDateDisplay
    {
        get
        {
            // A missing timestamp gives an empty string, not a placeholder.
            if (CreatedAt is not { } dto) return string.Empty;
            var local = dto.ToLocalTime();
            // Omits the year; the AM/PM text comes from the current culture.
            return $"{local:MMM d}, {local:h:mm tt}";
        }
    }

    public string DisplayTo
    {
        get
        {
            // Without a contact, the recipient list or the bare recipient field supplies the
            // email.
            if (GetUserContact() is not { } c) return PrimaryRecipientEmail ?? "—";
            var dn = c.DisplayName;
            var email = c.Email?.Trim();
            // "Name <email>" only when both exist and differ; a contact with only an email has
            // that email as its display name and gets the plain form.
            if (!string.IsNullOrWhiteSpace(dn) && !string.IsNullOrWhiteSpace(email) &&
                !dn.Equals(email, StringComparison.OrdinalIgnoreCase))
                return $"{dn} <{email}>";
            return dn ?? email ?? "—";
        }
    }

    /// <summary>
    /// Converts the same instant to local time for both the day and the time parts.
    /// </summary>
    public string SentCaption =>
        CreatedAt is not { } dto ? string.Empty : $"Sent {dto.ToLocalTime():MMM d} at {dto.ToLocalTime():h:mm tt}";
}

/// <summary>
/// Filled from the unwrapped userContact element by GetUserContact.
/// </summary>
public sealed class SentEmailContactSnapshot
{
    [JsonPropertyName("id")] public int Id { get; set; }
    [JsonPropertyName("email")] public string? Email { get; set; }
    [JsonPropertyName("first_name")] public string? FirstName { get; set; }
    [JsonPropertyName("last_name")] public string? LastName { get; set; }
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("full_name")] public string? FullName { get; set; }
    [JsonPropertyName("company_name")] public string? CompanyName { get; set; }

    [JsonIgnore]
    public string? DisplayName
    {
        get
        {
            // Order is full_name, name, first plus last, either part alone, then email;
            // whitespace-only values count as missing.
            if (!string.IsNullOrWhiteSpace(FullName)) return FullName!.Trim();
            if (!string.IsNullOrWhiteSpace(Name)) return Name!.Trim();

            var first = FirstName?.Trim();
            var last = LastName?.Trim();
            // With first "A " and last " B", the trimmed parts join to "A B".
            if (!string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(last)) return first + " " + last;
            if (!string.IsNullOrEmpty(first)) return first;
            if (!string.IsNullOrEmpty(last)) return last;

            // The email fallback is returned untrimmed.
            return string.IsNullOrWhiteSpace(Email) ? null : Email;
        }
    }
}

public sealed class SentEmailRecipientResponse
{
    [JsonPropertyName("email")] public string? Email { get; set; }
    [JsonPropertyName("type")] public string? Type { get; set; }
    [JsonPropertyName("name")] public string? Name { get; set; }

    [JsonIgnore]
    public bool IsTo => string.IsNullOrWhiteSpace(Type) || Type!.Equals("to", StringComparison.OrdinalIgnoreCase);
}

public sealed class SentEmailRawResponse
{
    [JsonPropertyName("body")] public string? Body { get; set; }
    [JsonPropertyName("data")] public SentEmailRawResponse? Data { get; set; }

    /// <summary>
    /// The top-level body wins unless it is blank; only one level of data nesting is read.
    /// </summary>
    public string? EffectiveBody => string.IsNullOrWhiteSpace(Body) ? Data?.Body : Body;
}

public sealed class SentEmailWebhookResponse
{
    [JsonPropertyName("id")] public int Id { get; set; }
    [JsonPropertyName("event")] public string? Event { get; set; }
    [JsonPropertyName("event_at")] public DateTimeOffset? EventAt { get; set; }
    [JsonPropertyName("event_timestamp")] public double? EventTimestamp { get; set; }
    [JsonPropertyName("is_bot")] public bool IsBot { get; set; }
    [JsonPropertyName("is_accepted")] public bool IsAccepted { get; set; }
    [JsonPropertyName("is_delivered")] public bool IsDelivered { get; set; }
    [JsonPropertyName("is_open")] public bool IsOpen { get; set; }
    [JsonPropertyName("is_click")] public bool IsClick { get; set; }
    [JsonPropertyName("is_failed")] public bool IsFailed { get; set; }
    [JsonPropertyName("is_failure_temporary")] public bool IsFailureTemporary { get; set; }
    [JsonPropertyName("is_failure_permanent")] public bool IsFailurePermanent { get; set; }
    [JsonPropertyName("is_complaint")] public bool IsComplaint { get; set; }
    [JsonPropertyName("is_unsubscribe")] public bool IsUnsubscribe { get; set; }
    [JsonPropertyName("recipient_domain")] public string? RecipientDomain { get; set; }
    [JsonPropertyName("is_geolocation_known")] public bool IsGeolocationKnown { get; set; }
    [JsonPropertyName("delivery_status_message")] public string? DeliveryStatusMessage { get; set; }
    [JsonPropertyName("location")] public string? Location { get; set; }
    [JsonPropertyName("clicked_url")] public string? ClickedUrl { get; set; }
    /// <summary>
    /// Not deserialized; when set, it replaces the text DetailDescription would build.
    /// </summary>
    [JsonIgnore]
    public string? DetailOverride { get; set; }

    /// <summary>
    /// A bot click wins first; otherwise the event name gets an uppercase first letter ("opened"
    /// becomes "Opened"), and only when it is blank do the flags pick a label.
    /// </summary>
    [JsonIgnore] public string DisplayLabel =>
        IsClick && IsBot ? "Bot Clicked"
        : !string.IsNullOrWhiteSpace(Event)
            ? char.ToUpperInvariant(Event![0]) + Event![1..]
            : IsDelivered ? "Delivered"
            : IsOpen ? "Opened"
            : IsClick ? "Clicked"
            : IsFailed ? "Failed"
            : IsAccepted ? "Accepted"
            : IsComplaint ? "Complained"
            : "Event";

    [JsonIgnore]
    public SentEmailStatus? ChipStatus
    {
        get
        {
            // Bot clicks get no status chip; the brush key handles them separately.
            if (IsClick && IsBot) return null;

            // The event text is tried first; the flags are checked in a different order from
            // DisplayLabel, with accepted ahead of opened.
            if (SentEmailStatusParser.TryParse(Event) is { } parsed) return parsed;
            if (IsDelivered) return SentEmailStatus.Delivered;
            if (IsAccepted) return SentEmailStatus.Accepted;
            if (IsOpen) return SentEmailStatus.Opened;
            if (IsClick) return SentEmailStatus.Clicked;
            // Any of the three failure flags maps to Failed.
            if (IsFailureTemporary || IsFailurePermanent || IsFailed) return SentEmailStatus.Failed;
            if (IsComplaint) return SentEmailStatus.Complained;
            return null;
        }
    }

    [JsonIgnore]
    public string HistoryChipBrushKey
    {
        get
        {
            if (IsClick && IsBot)
                return "MlSentStatusBotClickedBrush";

            var chip = ChipStatus;
            // A Created chip or any negative Id selects the created-history brush.
            if (chip == SentEmailStatus.Created || Id < 0)
                return "MlSentStatusHistoryCreatedBrush";

            // Every other case, including a null chip, is left to the parser's brush lookup.
            return SentEmailStatusParser.ChipBrushKey(chip);
        }
    }

    /// <summary>
    /// EventAt wins; a Unix-seconds timestamp is used only when positive, and its fraction is cut
    /// off by the cast (12.9 becomes 12).
    /// </summary>
    [JsonIgnore] public string WhenDisplay =>
        EventAt is { } at ? FormatHistoryDate(at)
        : EventTimestamp is { } ts && ts > 0 ? FormatHistoryDate(DateTimeOffset.FromUnixTimeSeconds((long)ts))
        : "";

    [JsonIgnore]
    public string DetailDescription
    {
        get
        {
            // Checks run in a fixed order, so an event with several flags shows only the first
            // match.
            if (!string.IsNullOrWhiteSpace(DetailOverride))
                return DetailOverride!;

            if (IsAccepted)
                return "The message was accepted by the email delivery system.";

            if (IsDelivered)
                return string.IsNullOrWhiteSpace(RecipientDomain)
                    ? "The message was delivered."
                    : $"The message was delivered to the {RecipientDomain} email server.";

            if (IsOpen)
            {
                // The location is added only when geolocation is known and the text is non-blank.
                if (!IsGeolocationKnown || string.IsNullOrWhiteSpace(Location))
                    return "Opened the email.";
                return $"Opened the email from {Location}.";
            }

            if (IsClick)
            {
                var target = string.IsNullOrWhiteSpace(ClickedUrl) ? "a link" : ClickedUrl!;
                if (!IsGeolocationKnown || string.IsNullOrWhiteSpace(Location))
                    return $"Clicked {target}.";
                return $"Clicked {target} from {Location}.";
            }

            // Checked before the general failure flags, so a temporary failure also marked
            // IsFailed still reads as temporary.
            if (IsFailureTemporary)
                return "The email temporarily failed.";
            if (IsFailurePermanent || IsFailed)
                return "The email permanently failed.";

            if (IsComplaint)
                return "The recipient marked the message as spam.";

            if (IsUnsubscribe)
                return "The recipient unsubscribed.";

            // A status message starting with a digit, such as "550 …", is hidden; "Mailbox full"
            // is kept.
            if (LooksLikeSmtpDump(DeliveryStatusMessage))
                return string.Empty;

            return DeliveryStatusMessage?.Trim() ?? string.Empty;
        }
    }

    /// <summary>
    /// Includes the year, unlike the message row formats.
    /// </summary>
    private static string FormatHistoryDate(DateTimeOffset at)
    {
        var local = at.ToLocalTime();
        return $"{local:MMM d, yyyy} at {local:h:mm tt}";
    }

    private static bool LooksLikeSmtpDump(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return false;

        var trimmed = text.Trim();
        // Only the first non-space character is tested.
        return char.IsDigit(trimmed[0]);
    }

    /// <summary>
    /// EventTimestamp is preferred and keeps its fraction; EventAt gives whole seconds; with
    /// neither, the key is 0 and sorts as the oldest in ascending order.
    /// </summary>
    [JsonIgnore] public double SortKey => EventTimestamp ?? EventAt?.ToUnixTimeSeconds() ?? 0;
}

public sealed class SentEmailPageMeta
{
    [JsonPropertyName("cursor")] public LeadRetrievalCursor? Cursor { get; set; }
    [JsonPropertyName("pagination")] public SentEmailPaginationMeta? Pagination { get; set; }
}

public sealed class SentEmailPaginationMeta
{
    [JsonPropertyName("total")] public int? Total { get; set; }
}

public sealed class SentEmailCursorPage
{
    [JsonPropertyName("data")]
    public List<SentEmailMessageResponse> Data { get; set; } = new();

    [JsonPropertyName("meta")]
    public SentEmailPageMeta? Meta { get; set; }

    /// <summary>
    /// Null when meta or its cursor is absent.
    /// </summary>
    public string? NextCursor => Meta?.Cursor?.Next;
    /// <summary>
    /// Null when the response has no pagination block.
    /// </summary>
    public int? Total => Meta?.Pagination?.Total;
}

/// <summary>Single-message envelope (may omit <c>data</c>).</summary>
public sealed class SentEmailMessageEnvelope
{
    [JsonPropertyName("data")] public SentEmailMessageResponse? Data { get; set; }
    [JsonPropertyName("id")] public int Id { get; set; }

    public SentEmailMessageResponse? Resolve()
    {
        // Returns Data when it has a positive id; { "id": 5 } with no usable data gives null, and
        // {} returns the null Data.
        if (Data is { Id: > 0 }) return Data;
        if (Id > 0) return null;
        return Data;
    }
}

public sealed class SentEmailWebhookPage
{
    [JsonPropertyName("data")]
    public List<SentEmailWebhookResponse> Data { get; set; } = new();

    [JsonPropertyName("meta")]
    public LeadRetrievalCursorMeta? Meta { get; set; }

    public string? NextCursor => Meta?.Cursor?.Next;
}

/*
 * Holds the mutable filter set for sent-email lists and turns it into a request body. The
 * factories start at a Past30Days window, and some then switch to AllTime and add a contact or
 * campaign scope. ApplyPreset and ApplyToolbarSearch change the state in place, while IsNonDefault
 * and SummaryLabels describe it for the UI. ToSearchRequest trims blank text to null so those keys
 * are left out of the JSON. Clone gives a separate copy, so one set can be edited without changing
 * another.
 */
namespace ZaltaNix.Models.SentEmails;

/// <summary>
/// Mutable filter state that drives sent-email list requests and the active-filter summary chip.
/// </summary>
public sealed class SentEmailFilters
{
    public int SenderId { get; set; }

    public SentEmailDateRangePreset DatePreset { get; set; } = SentEmailDateRangePreset.Past30Days;

    public DateOnly? StartDate { get; set; }

    public DateOnly? EndDate { get; set; }

    public SentEmailStatus? Status { get; set; }

    public string? Recipient { get; set; }

    public string? Subject { get; set; }

    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? CompanyName { get; set; }

    public int? CampaignId { get; set; }

    public int? UserContactId { get; set; }

    public string? Tag { get; set; }

    public bool? IsSharingEmail { get; set; }

    /// <summary>
    /// The date bounds come from DateBounds for Past30Days; passing now gives a fixed reference
    /// time instead of the current clock.
    /// </summary>
    public static SentEmailFilters Default(int senderId, DateTime? now = null)
    {
        var preset = SentEmailDateRangePreset.Past30Days;
        var (start, end) = SentEmailDateRangePresetExtensions.DateBounds(preset, now);
        return new SentEmailFilters
        {
            SenderId = senderId,
            DatePreset = preset,
            StartDate = start,
            EndDate = end,
        };
    }

    public static SentEmailFilters ForContact(int contactId, int senderId)
    {
        // Default sets Past30Days dates first, and the AllTime preset then overwrites both the
        // preset and the dates.
        var filters = Default(senderId);
        filters.ApplyPreset(SentEmailDateRangePreset.AllTime);
        filters.UserContactId = contactId;
        return filters;
    }

    /// <summary>
    /// Campaign-detail emails.list filters:
    /// <c>campaign_id</c> + <c>tag=campaign_email</c> + <c>is_sharing_email=1</c>, all-time
    /// date window.
    /// </summary>
    public static SentEmailFilters ForCampaign(int campaignId, int senderId)
    {
        var filters = Default(senderId);
        filters.ApplyPreset(SentEmailDateRangePreset.AllTime);
        filters.CampaignId = campaignId;
        // These are the literal tag and flag values named in the summary; ToSearchRequest sends
        // the flag as "1".
        filters.Tag = "campaign_email";
        filters.IsSharingEmail = true;
        return filters;
    }

    public void ApplyPreset(SentEmailDateRangePreset preset, DateTime? now = null)
    {
        DatePreset = preset;
        // Custom returns before touching the dates, so the caller must assign StartDate and
        // EndDate itself, before or after this call.
        if (preset == SentEmailDateRangePreset.Custom)
            return;

        var (start, end) = SentEmailDateRangePresetExtensions.DateBounds(preset, now);
        StartDate = start;
        EndDate = end;
    }

    /// <summary>True when any filter differs from the window-scoped defaults.</summary>
    public bool IsNonDefault
    {
        get
        {
            // SenderId, StartDate and EndDate are not compared, so custom dates under Past30Days
            // still count as default. ForContact and ForCampaign always return true here.
            if (DatePreset != SentEmailDateRangePreset.Past30Days)
                return true;
            if (Status != null)
                return true;
            if (!string.IsNullOrWhiteSpace(Recipient))
                return true;
            if (!string.IsNullOrWhiteSpace(Subject))
                return true;
            if (!string.IsNullOrWhiteSpace(FirstName))
                return true;
            if (!string.IsNullOrWhiteSpace(LastName))
                return true;
            if (!string.IsNullOrWhiteSpace(CompanyName))
                return true;
            if (CampaignId != null)
                return true;
            if (UserContactId != null)
                return true;
            if (!string.IsNullOrWhiteSpace(Tag))
                return true;
            if (IsSharingEmail != null)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Human-readable labels for each non-default filter (spec §17.4 summary chip).
    /// </summary>
    public IReadOnlyList<string> SummaryLabels()
    {
        // The date label is always first, so the list is never empty, even with no other filters
        // set.
        var labels = new List<string> { DateRangeSummaryLabel };

        // Campaign, contact, tag and sharing filters get no label here, even though IsNonDefault
        // counts them.
        if (Status is { } status)
            labels.Add(SentEmailStatusParser.DisplayName(status));

        if (Trim(Recipient) is { } recipient)
            labels.Add($"To: {recipient}");

        if (Trim(Subject) is { } subject)
            labels.Add($"Subject: {subject}");

        // With FirstName "Ann" and a blank LastName, Trim gives null for the last name, and the
        // label becomes "First name: Ann".
        if (LabelForNameFilter(Trim(FirstName), Trim(LastName)) is { } name)
            labels.Add(name);

        if (Trim(CompanyName) is { } company)
            labels.Add($"Company: {company}");

        return labels;
    }

    /// <summary>
    /// Quick-search toolbar chip labels: optional search string plus <see cref="SummaryLabels()" />.
    /// </summary>
    public static IReadOnlyList<string> SummaryLabels(SentEmailFilters filters, string? searchText)
    {
        var labels = filters.SummaryLabels().ToList();
        var search = searchText?.Trim();
        if (!string.IsNullOrEmpty(search))
            labels.Insert(0, $"Search: {search}");
        return labels;
    }

    /// <summary>
    /// Maps toolbar search text onto filter fields. Single tokens use
    /// <paramref name="singleNameTokenField" /> (last name by default) unless an email is detected.
    /// </summary>
    public void ApplyToolbarSearch(string? rawQuery,
        SingleNameTokenField singleNameTokenField = SingleNameTokenField.LastName)
    {
        var query = rawQuery?.Trim();
        // Empty or whitespace input returns early and leaves every existing filter unchanged.
        if (string.IsNullOrEmpty(query))
            return;

        // Any '@' sends the whole trimmed query to Recipient and leaves the name fields as they
        // were.
        if (query.Contains('@') || LooksLikeEmail(query))
        {
            Recipient = query;
            return;
        }

        // A null separator array splits on any whitespace, so runs of spaces or tabs give no empty
        // tokens.
        var tokens = query.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (tokens.Length == 0)
            return;

        if (tokens.Length == 1)
        {
            // A single token fills the chosen field and clears the other, so an earlier two-part
            // name does not linger.
            if (singleNameTokenField == SingleNameTokenField.FirstName)
            {
                FirstName = tokens[0];
                LastName = null;
            }
            else
            {
                LastName = tokens[0];
                FirstName = null;
            }

            return;
        }

        // Middle tokens are dropped: "Mary Ann Smith" gives FirstName "Mary" and LastName "Smith".
        // Recipient is left untouched.
        FirstName = tokens[0];
        LastName = tokens[^1];
    }

    /// <summary>True when phone/Enter search treats the input as a single name (last name on emails page).</summary>
    public static bool IsSingleNameSearchToken(string? rawQuery)
    {
        // Uses the same trim, email and whitespace-split tests as ApplyToolbarSearch, so it is
        // true exactly when that method would take its single-token branch.
        var query = rawQuery?.Trim();
        if (string.IsNullOrEmpty(query))
            return false;

        if (query.Contains('@') || LooksLikeEmail(query))
            return false;

        return query.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length == 1;
    }

    /// <summary>
    /// Every property is a value type or an immutable string, so changing the copy never affects
    /// this instance.
    /// </summary>
    public SentEmailFilters Clone() => new()
    {
        SenderId = SenderId,
        DatePreset = DatePreset,
        StartDate = StartDate,
        EndDate = EndDate,
        Status = Status,
        Recipient = Recipient,
        Subject = Subject,
        FirstName = FirstName,
        LastName = LastName,
        CompanyName = CompanyName,
        CampaignId = CampaignId,
        UserContactId = UserContactId,
        Tag = Tag,
        IsSharingEmail = IsSharingEmail,
    };

    /// <summary>
    /// Chooses which name field ApplyToolbarSearch fills when the query is one word.
    /// </summary>
    public enum SingleNameTokenField
    {
        /// <summary>Recipient list page: single tokens search last name.</summary>
        LastName,

        /// <summary>Credited tab: single tokens search first name.</summary>
        FirstName,
    }

    private string DateRangeSummaryLabel => DatePreset == SentEmailDateRangePreset.Custom
        ? CustomDateRangeSummaryLabel
        : SentEmailDateRangePresetExtensions.DisplayName(DatePreset);

    private string CustomDateRangeSummaryLabel
    {
        get
        {
            // The dates use the current culture's month names, unlike the invariant yyyy-MM-dd
            // form in ToSearchRequest. With only a start date the label reads "From" plus that
            // date.
            if (StartDate is { } start && EndDate is { } end)
                return $"{start:MMM d, yyyy} – {end:MMM d, yyyy}";
            if (StartDate is { } from)
                return $"From {from:MMM d, yyyy}";
            if (EndDate is { } through)
                return $"Through {through:MMM d, yyyy}";
            return SentEmailDateRangePresetExtensions.DisplayName(SentEmailDateRangePreset.Custom);
        }
    }

    public SentEmailSearchRequest ToSearchRequest(string? cursor, int perPage = 50)
    {
        // Dates are written in invariant yyyy-MM-dd form. Blank text fields and a blank cursor
        // become null, so they are left out of the body. The nullable bool becomes "1", "0" or
        // null.
        var request = new SentEmailSearchRequest
        {
            SenderId = SenderId,
            StartAt = StartDate?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
            EndAt = EndDate?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
            Status = Status is { } statusFilter ? SentEmailStatusParser.ToApiValue(statusFilter) : null,
            Recipient = Trim(Recipient),
            Subject = Trim(Subject),
            FirstName = Trim(FirstName),
            LastName = Trim(LastName),
            CompanyName = Trim(CompanyName),
            CampaignId = CampaignId,
            UserContactId = UserContactId,
            Tag = Trim(Tag),
            IsSharingEmail = IsSharingEmail is null ? null : IsSharingEmail.Value ? "1" : "0",
            PerPage = perPage,
            Cursor = string.IsNullOrWhiteSpace(cursor) ? null : cursor,
        };

        return request;
    }

    /// <summary>
    /// Whitespace-only or null input gives null; anything else comes back with outer whitespace
    /// removed.
    /// </summary>
    private static string? Trim(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static string? LabelForNameFilter(string? firstName, string? lastName)
    {
        // Both names give a plain "First Last" label. One name gets a prefix, and neither gives
        // null, so no label is added.
        if (firstName != null && lastName != null)
            return $"{firstName} {lastName}";
        if (firstName != null)
            return $"First name: {firstName}";
        if (lastName != null)
            return $"Last name: {lastName}";
        return null;
    }

    /// <summary>
    /// This needs both '@' and '.' anywhere in the string; it does not check their order.
    /// </summary>
    private static bool LooksLikeEmail(string value) =>
        value.Contains('@') && value.Contains('.');
}

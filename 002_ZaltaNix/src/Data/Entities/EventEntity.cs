using System.Collections.Generic;
using System.Globalization;

namespace ZaltaNix.Data.Entities;

/// <summary>
/// Calendar event row with date and status text worked out for display.
/// </summary>
public class EventEntity
{
    public int Id { get; set; }

    /// <summary>
    /// Server event <c>uuid</c> (cleaned from <c>[{uuid: ...}]</c>). Calendar invites target this value.
    /// </summary>
    public string? Uuid { get; set; }

    public string? EventType { get; set; }

    /// <summary>
    /// Marks the seeded internal "Email List Test" event. Returned only on
    /// the list / by-uuid endpoints (never in a shared payload), so the
    /// app-side hide-from-people filter still works for events opened
    /// elsewhere. Tests should not be emailable or attendable.
    /// </summary>
    public bool IsTestEvent { get; set; }

    public string? ExternalId { get; set; }
    public string? CrmCampaignId { get; set; }
    public string? Website { get; set; }
    public string? Location { get; set; }
    public DateTime? StartAt { get; set; }
    public DateTime? EndAt { get; set; }
    public string? Timezone { get; set; }
    public string? Provider { get; set; }
    public int TeamId { get; set; }
    public int? OwnerId { get; set; }
    public int? FormId { get; set; }

    /// <summary>
    /// When set, mailable copies of downloaded content use the server's Mailcoach template for this event
    /// instead of the bundled Word → PDF story layout only.
    /// </summary>
    public int? ShareTemplateId { get; set; }
    public string? CrmObjectType { get; set; }
    public string? CrmObjectId { get; set; }
    public string Status { get; set; } = "Active";
    public string Name { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public virtual ICollection<AttendeeEntity> Attendees { get; set; } = new List<AttendeeEntity>();

    /// <summary>Denormalized count from the list API (§3.3); may lag until re-sync.</summary>
    public int AttendeeCount { get; set; }

    private string? _formattedDateRange;
    /// <summary>
    /// Cached on first read, so later changes to StartAt or EndAt do not change the text on the
    /// same instance.
    /// </summary>
    public string FormattedDateRange => _formattedDateRange ??= FormatListDateRange(ToLocal(StartAt), ToLocal(EndAt));

    /// <summary>
    /// One missing end takes the other's value. Examples: "Mar 5–7, 2024", "Mar 30 – Apr 2, 2024",
    /// or full dates on both sides when the years differ.
    /// </summary>
    public static string FormatListDateRange(DateTime? start, DateTime? end, CultureInfo? culture = null)
    {
        if (start == null && end == null)
            return string.Empty;

        var c = culture ?? CultureInfo.CurrentCulture;
        // A null on both sides has already returned above, so at least one of these values is set.
        var eventStart = start ?? end!.Value;
        var eventEnd = end ?? start!.Value;

        if (eventStart.Date == eventEnd.Date)
            return eventStart.ToString("MMM d, yyyy", c);

        if (eventStart.Year == eventEnd.Year && eventStart.Month == eventEnd.Month)
            return $"{eventStart.ToString("MMM", c)} {eventStart.Day}–{eventEnd.Day}, {eventEnd.ToString("yyyy", c)}";

        if (eventStart.Year == eventEnd.Year)
            return $"{eventStart.ToString("MMM d", c)} – {eventEnd.ToString("MMM d", c)}, {eventEnd.ToString("yyyy", c)}";

        return eventStart.ToString("MMM d, yyyy", c) + " – " + eventEnd.ToString("MMM d, yyyy", c);
    }

    private static DateTime? ToLocal(DateTime? value)
    {
        // An Unspecified kind is read as UTC before converting to local time.
        if (value is not { } v) return null;
        return v.Kind switch
        {
            DateTimeKind.Local => v,
            DateTimeKind.Utc => v.ToLocalTime(),
            _ => DateTime.SpecifyKind(v, DateTimeKind.Utc).ToLocalTime()
        };
    }

    /// <summary>
    /// Current is checked first, so a live event never shows as past or upcoming. Without any dates
    /// the result is empty.
    /// </summary>
    public string StatusIndicator
    {
        get
        {
            var nowUtc = DateTime.UtcNow;

            if (IsCurrent(nowUtc))
                return "Live";
            else if (IsInFuture(nowUtc))
                return "Upcoming";
            else if (IsInPast(nowUtc))
                return "Past";
            else
                return string.Empty;
        }
    }

    /// <summary>
    /// Past and dateless events both get "secondary".
    /// </summary>
    public string StatusColor
    {
        get
        {
            var nowUtc = DateTime.UtcNow;

            if (IsCurrent(nowUtc))
                return "green"; // Live - green (active)
            else if (IsInFuture(nowUtc))
                return "blue";
            else
                return "secondary";
        }
    }

    /// <summary>
    /// Compares raw StartAt and EndAt to UTC now, so the stored values must be UTC. The range
    /// includes both ends.
    /// </summary>
    public bool IsCurrent(DateTime? utcNow = null)
    {
        var now = utcNow ?? DateTime.UtcNow;

        if (StartAt == null && EndAt == null)
            return false;

        var start = StartAt ?? EndAt!.Value;
        var end = EndAt ?? StartAt!.Value;

        return now >= start && now <= end;
    }

    /// <summary>
    /// Uses the start if set, else the end; IsInPast uses the reverse order.
    /// </summary>
    public bool IsInFuture(DateTime? utcNow = null)
    {
        var now = utcNow ?? DateTime.UtcNow;
        var reference = StartAt ?? EndAt;
        return reference != null && reference > now;
    }

    public bool IsInPast(DateTime? utcNow = null)
    {
        var now = utcNow ?? DateTime.UtcNow;
        var reference = EndAt ?? StartAt;
        return reference != null && reference < now;
    }
}

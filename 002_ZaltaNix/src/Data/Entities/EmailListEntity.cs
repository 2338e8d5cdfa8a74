/*
 * Describes one email list row from the API, plus read-only display properties the UI binds to.
 * Stored fields hold ids, name, description, the automatic flag, subscriber count and timestamps.
 * The NotMapped properties derive text from them: counts are pluralised, dates are converted to
 * local time and formatted, and the stock auto-created description is told apart from a real one.
 * NameAndSubscriberCount is a settable text field for picker binding.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;

namespace ZaltaNix.Data.Entities;

/// <summary>Mailcoach email list row from ZaltaNix API.</summary>
public sealed class EmailListEntity
{
    /// <summary>Default description Mailcoach sets for PDF / share campaign auto lists.</summary>
    public const string AutoCreatedDescription = "This list was created automatically";

    public const string PromotionHint = "This list was created when an email was sent. Change the name, description, or contacts to move it to My lists.";

    public int Id { get; set; }
    public int TeamId { get; set; }
    public int UserId { get; set; }
    public string Uuid { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    [Column("email_list_description")]
    public string? EmailListDescription { get; set; }

    [Column("is_automatic")]
    public bool IsAutomatic { get; set; }

    /// <summary>Server-maintained count of active subscribers. Refreshed by
    /// sync once per session and nudged locally by the unsubscribe / resubscribe
    /// flows so the UI updates immediately.</summary>
    public int SubscriberCount { get; set; }

    /// <summary>
    /// The singular form is used only for exactly 1: a count of 1 gives "1 active contact", while 0
    /// or 5 give "0 active contacts" or "5 active contacts".
    /// </summary>
    [NotMapped]
    public string ContactCountLabel => SubscriberCount == 1 ? "1 active contact" : $"{SubscriberCount} active contacts";

    /// <summary>Main value on grid cards (number). Small label comes from
    /// <see cref="ContactCountLabel"/>.</summary>
    [NotMapped]
    public string ActiveContactsValue => SubscriberCount.ToString("N0");

    /// <summary>
    /// A null UpdatedAt yields null here, which makes HasUpdatedAtText false; otherwise the text is
    /// the month abbreviation, day and four-digit year.
    /// </summary>
    [NotMapped]
    public string? UpdatedAtText => FormatShortDate(UpdatedAt);

    [NotMapped]
    public bool HasUpdatedAtText => !string.IsNullOrEmpty(UpdatedAtText);

    /// <summary>
    /// Uses the detail format, which adds the hour, minutes and AM/PM designator to the short date.
    /// </summary>
    [NotMapped]
    public string? CreatedAtText => FormatDetailDate(CreatedAt);

    [NotMapped]
    public bool HasCreatedAtText => !string.IsNullOrEmpty(CreatedAtText);

    [NotMapped]
    public string? UpdatedAtDetailText => FormatDetailDate(UpdatedAt);

    [NotMapped]
    public bool HasUpdatedAtDetailText => !string.IsNullOrEmpty(UpdatedAtDetailText);

    [NotMapped]
    public string TypeLabel => IsAutomatic ? "Auto-created" : "My list";

    /// <summary>
    /// An exact, case-sensitive ordinal match against AutoCreatedDescription; a description that
    /// differs only in case or trailing spaces counts as custom.
    /// </summary>
    [NotMapped]
    public bool IsGenericAutoDescription =>
        string.Equals(EmailListDescription, AutoCreatedDescription, StringComparison.Ordinal);

    /// <summary>
    /// True only for a non-blank description that is not the exact auto text, so untouched
    /// generated lists show no description; HasDescription below ignores that distinction.
    /// </summary>
    [NotMapped]
    public bool ShowCustomDescription =>
        !string.IsNullOrWhiteSpace(EmailListDescription) && !IsGenericAutoDescription;

    [NotMapped]
    public bool HasDescription => !string.IsNullOrWhiteSpace(EmailListDescription);

    private static string? FormatShortDate(DateTime? value)
    {
        if (value == null)
            return null;
        var dt = ToLocal(value.Value);
        // Both formatters use the current culture, so month names and the AM/PM designator follow
        // the device locale.
        return dt.ToString("MMM d, yyyy", CultureInfo.CurrentCulture);
    }

    private static string? FormatDetailDate(DateTime? value)
    {
        if (value == null)
            return null;
        var dt = ToLocal(value.Value);
        return dt.ToString("MMM d, yyyy h:mm tt", CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Only values whose Kind is Utc are converted; Local and Unspecified values pass through
    /// unchanged and are shown as stored.
    /// </summary>
    private static DateTime ToLocal(DateTime dt)
    {
        return dt.Kind == DateTimeKind.Utc
            ? dt.ToLocalTime()
            : dt;
    }
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    // For selection/picker binding (not persisted)
    public string NameAndSubscriberCount { get; set; } = string.Empty;
}

/*
 * Converts between SentEmailStatus and strings. TryParse reads API text, and ToApiValue produces
 * the PascalCase wire value, which DisplayName also uses as the label text. ChipBrushKey picks the
 * brush key string for a status chip, and All lists the statuses offered as filter pills.
 */
namespace ZaltaNix.Models.SentEmails;

/// <summary>
/// Case-insensitive parse of API status strings and <see cref="SentEmailStatus" /> enum values.
/// </summary>
public static class SentEmailStatusParser
{
    /// <summary>
    /// These two keys are public constants, but ChipBrushKey never returns either of them.
    /// </summary>
    public const string HistoryCreatedBrushKey = "MlSentStatusHistoryCreatedBrush";
    public const string BotClickedBrushKey = "MlSentStatusBotClickedBrush";

    /// <summary>Status pills shown in the filter dialog.</summary>
    public static IReadOnlyList<SentEmailStatus> All { get; } =
    [
        SentEmailStatus.Created,
        SentEmailStatus.Accepted,
        SentEmailStatus.Scheduled,
        SentEmailStatus.Delivered,
        SentEmailStatus.Opened,
        SentEmailStatus.Clicked,
        SentEmailStatus.Failed,
        SentEmailStatus.Complained,
        SentEmailStatus.Canceled,
    ];

    public static SentEmailStatus? TryParse(string? raw)
    {
        // Null, blank and unrecognised text all return null, so a caller cannot tell them apart.
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        // " Cancelled " is trimmed and lowercased to "cancelled", which matches the second
        // spelling and gives Canceled.
        return raw.Trim().ToLowerInvariant() switch
        {
            "created" => SentEmailStatus.Created,
            "accepted" => SentEmailStatus.Accepted,
            "scheduled" => SentEmailStatus.Scheduled,
            "delivered" => SentEmailStatus.Delivered,
            "opened" => SentEmailStatus.Opened,
            "clicked" => SentEmailStatus.Clicked,
            "failed" => SentEmailStatus.Failed,
            "complained" => SentEmailStatus.Complained,
            "canceled" or "cancelled" => SentEmailStatus.Canceled,
            _ => null,
        };
    }

    /// <summary>API wire value for <c>emails.list</c> query (sends PascalCase per spec §17.8).</summary>
    public static string ToApiValue(SentEmailStatus status) =>
        status switch
        {
            SentEmailStatus.Created => "Created",
            SentEmailStatus.Accepted => "Accepted",
            SentEmailStatus.Scheduled => "Scheduled",
            SentEmailStatus.Delivered => "Delivered",
            SentEmailStatus.Opened => "Opened",
            SentEmailStatus.Clicked => "Clicked",
            SentEmailStatus.Failed => "Failed",
            SentEmailStatus.Complained => "Complained",
            SentEmailStatus.Canceled => "Canceled",
            _ => status.ToString(),
        };

    /// <summary>
    /// The label text is identical to the wire value, so changing one changes the other.
    /// </summary>
    public static string DisplayName(SentEmailStatus status) => ToApiValue(status);

    /// <summary>
    /// Null, or any status not listed here, gets the general secondary fill brush key.
    /// </summary>
    public static string ChipBrushKey(SentEmailStatus? status) =>
        status switch
        {
            SentEmailStatus.Delivered => "MlSentStatusDeliveredBrush",
            SentEmailStatus.Accepted => "MlSentStatusAcceptedBrush",
            SentEmailStatus.Scheduled => "MlSentStatusScheduledBrush",
            SentEmailStatus.Opened => "MlSentStatusOpenedBrush",
            SentEmailStatus.Clicked => "MlSentStatusClickedBrush",
            SentEmailStatus.Failed => "MlSentStatusFailedBrush",
            SentEmailStatus.Canceled => "MlSentStatusCanceledBrush",
            SentEmailStatus.Complained => "MlSentStatusComplainedBrush",
            SentEmailStatus.Created => "MlSentStatusCreatedBrush",
            _ => "ControlFillColorSecondaryBrush",
        };
}

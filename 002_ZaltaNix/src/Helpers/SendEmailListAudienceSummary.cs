/*
 * Turns a set of attached email lists into display strings: a comma-joined name line, a send-sheet
 * summary and a footer. Each list is shown by its name or, when the name is blank, by its id. The
 * multi-list texts prefer the unique recipient count when one is given and the preview did not
 * fail. After a failed preview they fall back to summing per-list subscriber counts, which counts
 * anyone on several lists once per list.
 */
using ZaltaNix.Models.EmailCompose;

namespace ZaltaNix.Helpers;

/// <summary>
/// Text helpers for Send Email list audience.
/// </summary>
public static class SendEmailListAudienceSummary
{
    /// <summary>Named chips or "List #id" — for canvas row 1.</summary>
    public static string? CanvasNames(IReadOnlyList<SendEmailComposeAttachedList> lists)
    {
        ArgumentNullException.ThrowIfNull(lists);

        // No lists yields null rather than an empty string. SendSheetText turns that null into an
        // empty string with its ?? fallback.
        if (lists.Count == 0)
        {
            return null;
        }

        if (lists.Count == 1)
        {
            return DisplayName(lists[0]);
        }

        // For example, a list named Alpha and a blank-named list with Id 7 give "Alpha, List #7".
        var names = new string[lists.Count];
        for (var i = 0; i < lists.Count; i++)
        {
            names[i] = DisplayName(lists[i]);
        }

        return string.Join(", ", names);
    }

    private static string DisplayName(SendEmailComposeAttachedList list)
    {
        // Whitespace-only names count as blank, so a list named " " with Id 3 shows as "List #3".
        return !string.IsNullOrWhiteSpace(list.Name) ? list.Name : $"List #{list.Id}";
    }

    /// <summary>
    /// Canvas row 1: named groups only (e.g. `Alpha, Bravo`). Row 2 (sent sheet / tooltip): unique count.
    /// </summary>
    public static string SendSheetText(
        IReadOnlyList<SendEmailComposeAttachedList> lists,
        int? uniqueCount,
        bool previewFailed)
    {
        ArgumentNullException.ThrowIfNull(lists);

        // A single list ignores uniqueCount and previewFailed and shows its own subscriber count,
        // e.g. "Alpha (1 subscriber)".
        if (lists.Count == 1)
        {
            return OneListToSummary(DisplayName(lists[0]), lists[0].SubscriberCount);
        }

        var chips = CanvasNames(lists) ?? string.Empty;
        // A unique count is used only when the preview did not fail, so a count passed together
        // with previewFailed true is ignored.
        if (uniqueCount is { } unique && !previewFailed)
        {
            var label = UniqueRecipientsLabel(unique);
            return chips.Length > 0 ? $"{chips} ({label})" : label;
        }

        if (previewFailed)
        {
            // For example, Alpha with 10 and Bravo with 5 subscribers give "Alpha, Bravo (About 15
            // recipients)".
            var approx = ApproximateRecipientsLabel(ApproximateCount(lists));
            return chips.Length > 0 ? $"{chips} ({approx})" : approx;
        }

        // With neither a count nor a failed preview, only the names are shown.
        return chips;
    }

    /// <summary>
    /// Below a multi-list canvas: dedupe copy (and approximate when preview failed).
    /// </summary>
    public static string? RecipientsFooter(
        IReadOnlyList<SendEmailComposeAttachedList> lists,
        int? uniqueCount,
        bool previewFailed)
    {
        ArgumentNullException.ThrowIfNull(lists);

        if (lists.Count == 0)
        {
            return null;
        }

        if (lists.Count == 1)
        {
            return $"Sending to list “{DisplayName(lists[0])}”";
        }

        // Uses the same precedence as SendSheetText: the unique count first, then the approximate
        // sum after a failed preview, then the plain dedupe note.
        if (uniqueCount is { } unique && !previewFailed)
        {
            return $"{UniqueRecipientsLabel(unique)}. People on more than one list get one email.";
        }

        if (previewFailed)
        {
            var approx = ApproximateRecipientsLabel(ApproximateCount(lists));
            return $"{approx}. Unique count isn’t available yet. People on more than one list still get one email.";
        }

        return "People on more than one list get one email.";
    }

    public static string UniqueRecipientsLabel(int count) =>
        count == 1 ? "1 unique recipient" : $"{count} unique recipients";

    public static string ApproximateRecipientsLabel(int count) =>
        count == 1 ? "About 1 recipient" : $"About {count} recipients";

    public static string OneListToSummary(string listName, int subscriberCount)
    {
        var subscribers = subscriberCount == 1 ? "1 subscriber" : $"{subscriberCount} subscribers";
        return $"{listName} ({subscribers})";
    }

    /// <summary>Fallback when the unique-count preview fails: sum of subscriber_count.</summary>
    public static int ApproximateCount(IReadOnlyList<SendEmailComposeAttachedList> lists)
    {
        ArgumentNullException.ThrowIfNull(lists);
        var sum = 0;
        for (var i = 0; i < lists.Count; i++)
        {
            sum += lists[i].SubscriberCount;
        }

        return sum;
    }
}

using ZaltaNix.Models.EmailCompose;

namespace ZaltaNix.Helpers;

/// <summary>
/// The "To" line of Send Email compose as the canvas button, the send dialog and the list chip
/// show it: the attached list(s) when any, otherwise the chosen recipients.
/// </summary>
public static class SendEmailComposeToSummary
{
    /// <summary>Recipients named before the rest are counted, on the canvas button.</summary>
    private const int CanvasNamedRecipients = 2;

    /// <summary>Name when present, else email.</summary>
    public static string LabelFor(SendEmailComposeRecipient recipient) =>
        recipient.HasDisplayName ? recipient.Name.Trim() : recipient.Email.Trim();

    /// <summary>One list shows its chip label; several lists (the caller passes null) are counted elsewhere.</summary>
    public static string ForListChip(SendEmailComposeAttachedList? list) =>
        list?.ChipLabel ?? "Multiple lists";

    /// <summary>"Ann Lee, bo@x.com and 3 more", a list label, or a prompt when nothing is chosen.</summary>
    public static string ForCanvas(SendEmailComposeSession session)
    {
        if (ListsSummary(session) is { } lists)
            return lists;

        var recipients = session.Recipients;
        if (recipients.Count == 0)
            return "Add recipients";

        var named = string.Join(", ", recipients.Take(CanvasNamedRecipients).Select(LabelFor));
        var rest = recipients.Count - CanvasNamedRecipients;
        return rest > 0 ? $"{named} and {rest} more" : named;
    }

    /// <summary>Every list or every recipient, for the confirmation before sending.</summary>
    public static string ForSendDialog(SendEmailComposeSession session)
    {
        if (ListsSummary(session) is { } lists)
            return lists;

        var recipients = session.Recipients;
        return recipients.Count == 0
            ? "No recipients"
            : string.Join(", ", recipients.Select(LabelFor));
    }

    /// <summary>Null when no list is attached or handed off.</summary>
    private static string? ListsSummary(SendEmailComposeSession session)
    {
        var lists = session.AttachedLists;
        if (lists.Count == 1)
            return lists[0].ChipLabel;
        if (lists.Count > 1)
        {
            var names = string.Join(", ", lists.Select(l => l.Name));
            // The merged count is known only once the merge preview has loaded.
            return session.ListMergePreview is { } preview
                ? $"{names} ({preview.UniqueCount} unique recipients)"
                : names;
        }

        // A hand-off list id waits for the API to resolve the list's name.
        return session.EmailListId is { } listId ? $"List #{listId}" : null;
    }
}

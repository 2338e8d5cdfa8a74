/*
 * Turns conversation entities into ready-to-show row values. The static helpers format the
 * last-message time relative to the local day, choose preview text and filter by contact name.
 * ConversationRowItem calls the first two once in its constructor, so a row's date text is fixed
 * when the row is built. The optional TimeProvider lets callers fix "now" in place of the system
 * clock.
 */
using System;
using System.Globalization;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Models.Messaging;

public static class ConversationDisplay
{
    /// <summary>
    /// Returns empty for a missing date. Otherwise, compared with the local "today": same day gives
    /// the short time, the day before gives "Yesterday", a gap under seven days gives the weekday
    /// name, and anything else gives "MMM d" with no year. Example: with today on a Friday, a
    /// Tuesday message is 3 days back and shows "Tuesday", while one 8 days back shows a month and
    /// day.
    /// </summary>
    public static string FormatLastMessageDate(DateTime? lastMessageAt, TimeProvider? time = null)
    {
        if (!lastMessageAt.HasValue)
            return string.Empty;

        var provider = time ?? TimeProvider.System;
        var local = ToLocal(lastMessageAt.Value);
        var today = provider.GetLocalNow().Date;

        if (local.Date == today)
            return local.ToString("t", CultureInfo.CurrentCulture);
        if (local.Date == today.AddDays(-1))
            return "Yesterday";
        if ((today - local.Date).TotalDays < 7)
            return local.ToString("dddd", CultureInfo.CurrentCulture);

        return local.ToString("MMM d", CultureInfo.CurrentCulture);
    }

    public static string PreviewText(string? lastMessageContent, string? contactPhone)
    {
        if (!string.IsNullOrWhiteSpace(lastMessageContent))
            return lastMessageContent;

        return contactPhone ?? string.Empty;
    }

    /// <summary>
    /// Blank or whitespace search text matches every row, and a null contact name is searched as
    /// empty. The search text is trimmed and compared case-insensitively in the current culture.
    /// </summary>
    public static bool MatchesName(string? contactName, string? searchText)
    {
        if (string.IsNullOrWhiteSpace(searchText))
            return true;

        return (contactName ?? string.Empty).Contains(searchText.Trim(), StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// A value whose Kind is Unspecified is treated as UTC before conversion, so a stored timestamp
    /// without a kind is shifted by the local offset rather than shown as-is.
    /// </summary>
    internal static DateTime ToLocal(DateTime value)
    {
        return value.Kind switch
        {
            DateTimeKind.Utc => value.ToLocalTime(),
            DateTimeKind.Local => value,
            _ => DateTime.SpecifyKind(value, DateTimeKind.Utc).ToLocalTime(),
        };
    }
}

public sealed class ConversationRowItem
{
    public ConversationRowItem(SinchConversationEntity entity, TimeProvider? time = null)
    {
        Entity = entity;
        Id = entity.Id;
        ContactName = entity.ContactName;
        // A blank initials value is shown as "?" so the avatar always has text.
        ContactInitials = string.IsNullOrWhiteSpace(entity.ContactInitials) ? "?" : entity.ContactInitials;
        ContactPhone = entity.ContactPhone;
        IsRead = entity.IsRead;
        UnreadCount = entity.UnreadCount;
        PreviewText = ConversationDisplay.PreviewText(entity.LastMessageContent, entity.ContactPhone);
        FormattedLastMessageDate = ConversationDisplay.FormatLastMessageDate(entity.LastMessageAt, time);
    }

    public SinchConversationEntity Entity { get; }

    public int Id { get; }

    public string? ContactName { get; }

    public string ContactInitials { get; }

    public string ContactPhone { get; }

    public bool IsRead { get; }

    public int UnreadCount { get; }

    public string PreviewText { get; }

    public string FormattedLastMessageDate { get; }
}

/*
 * Builds message-bubble display values: a local short time for each message, a date divider shown
 * only where the local day changes from the previous message, and a check for whether two messages
 * from the same sender fall close enough together to group. MessageRowItem takes the divider and
 * time-visibility decisions from its caller and formats only the time itself.
 */
using System;
using System.Globalization;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Models.Messaging;

public static class MessageDisplay
{
    /// <summary>
    /// Grouping window in seconds, five minutes.
    /// </summary>
    public const int SequenceWindowSeconds = 300;

    public static string FormatTime(DateTime sentAt)
    {
        return ConversationDisplay.ToLocal(sentAt).ToString("t", CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Returns null when the previous message falls on the same local date, so only the first
    /// message of each day carries a divider. The first message in a list (no previous) always gets
    /// one.
    /// </summary>
    public static string? DateDivider(
        DateTime sentAt,
        DateTime? previousSentAt,
        TimeProvider? time = null)
    {
        var local = ConversationDisplay.ToLocal(sentAt);
        if (previousSentAt.HasValue
            && ConversationDisplay.ToLocal(previousSentAt.Value).Date == local.Date)
        {
            return null;
        }

        var provider = time ?? TimeProvider.System;
        var today = provider.GetLocalNow().Date;
        if (local.Date == today)
            return "Today";
        if (local.Date == today.AddDays(-1))
            return "Yesterday";

        // Dates before yesterday get the full month name, day and year.
        return local.ToString("MMMM d, yyyy", CultureInfo.CurrentCulture);
    }

    public static bool IsSequenced(
        string sender,
        DateTime sentAt,
        string? otherSender,
        DateTime? otherSentAt)
    {
        // A missing neighbour never groups.
        if (otherSender is null || !otherSentAt.HasValue)
            return false;

        // Sender names must match exactly, including case.
        if (!string.Equals(sender, otherSender, StringComparison.Ordinal))
            return false;

        // The gap is absolute, so the neighbour may be before or after. Example: 10:00:00 and
        // 10:04:59 are grouped, while 10:00:00 and 10:05:00 are exactly 300 seconds apart and are
        // not.
        return Math.Abs((sentAt - otherSentAt.Value).TotalSeconds) < SequenceWindowSeconds;
    }
}

public sealed class MessageRowItem
{
    public MessageRowItem(SinchMessageEntity entity, string? dateDivider, bool showTime)
    {
        Entity = entity;
        Id = entity.Id;
        Text = entity.Text;
        IsFromMe = entity.IsFromMe;
        SentAt = entity.SentAt;
        DateDivider = dateDivider;
        ShowDateDivider = !string.IsNullOrEmpty(dateDivider);
        FormattedTime = MessageDisplay.FormatTime(entity.SentAt);
        ShowTime = showTime;
    }

    public SinchMessageEntity Entity { get; }

    public string Id { get; }

    public string Text { get; }

    public bool IsFromMe { get; }

    public DateTime SentAt { get; }

    public string? DateDivider { get; }

    public bool ShowDateDivider { get; }

    public string FormattedTime { get; }

    public bool ShowTime { get; }
}

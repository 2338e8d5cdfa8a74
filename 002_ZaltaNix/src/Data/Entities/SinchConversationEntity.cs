namespace ZaltaNix.Data.Entities;

/// <summary>
/// Local entity for a Sinch text-message conversation with one contact.
/// Carries denormalised display fields (name/phone/initials) so list rendering needs no join.
/// <see cref="SinchContactId"/> and <see cref="UserContactId"/> are nullable because either may be absent.
/// </summary>
public class SinchConversationEntity
{
    /// <summary>
    /// Copied from the contact so list rows need no join; stale if the contact changes and this row
    /// is not refreshed.
    /// </summary>
    public string ContactName { get; set; } = string.Empty;

    public string ContactPhone { get; set; } = string.Empty;

    public string ContactInitials { get; set; } = string.Empty;

    /// <summary>
    /// New conversations start as "active".
    /// </summary>
    public string Status { get; set; } = "active";

    public int UnreadCount { get; set; }

    public string? LastMessageContent { get; set; }

    public DateTime? LastMessageAt { get; set; }

    public DateTime? LastReadAt { get; set; }

    /// <summary>
    /// Starts true so a new row shows no unread marker until a message arrives.
    /// </summary>
    public bool IsRead { get; set; } = true;

    public int Id { get; set; }

    public int TeamId { get; set; }

    public int UserId { get; set; }

    /// <summary>
    /// Null when the conversation has no Sinch contact yet.
    /// </summary>
    public int? SinchContactId { get; set; }

    /// <summary>
    /// Null when not tied to a user contact.
    /// </summary>
    public int? UserContactId { get; set; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? UpdatedAt { get; set; }
}

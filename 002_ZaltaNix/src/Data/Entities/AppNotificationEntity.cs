namespace ZaltaNix.Data.Entities;

/// <summary>
/// Stored in-app notification, so the notification list survives a restart.
/// </summary>
public class AppNotificationEntity
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public string Category { get; set; } = "general";
    public int? PresentationId { get; set; }
    public string? PresentationName { get; set; }
    public bool IsRead { get; set; }
    public DateTime CreatedAtUtc { get; set; }
}

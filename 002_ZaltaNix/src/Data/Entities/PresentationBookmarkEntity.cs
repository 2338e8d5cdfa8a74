/*
 * Records that a user bookmarked a presentation, with its UTC creation time.
 */
namespace ZaltaNix.Data.Entities;

public class PresentationBookmarkEntity
{
    public int PresentationId { get; set; }
    public int UserId { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}

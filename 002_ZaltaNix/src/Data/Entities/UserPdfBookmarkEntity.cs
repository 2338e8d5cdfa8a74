/*
 * Stores a user's named page bookmark in a presentation's PDF, keyed by a viewer identifier.
 */
namespace ZaltaNix.Data.Entities;

public class UserPdfBookmarkEntity
{
    public int Id { get; set; }
    public int PresentationId { get; set; }
    public string NutrientIdentifier { get; set; } = string.Empty;  // NutrientViewer bookmark id
    public string Name { get; set; } = string.Empty;
    public int Page { get; set; }
    /// <summary>
    /// A new row starts pending sync and not pending delete; the two flags are set independently.
    /// </summary>
    public bool IsPendingSync { get; set; } = true;   // local only until uploaded
    public bool IsPendingDelete { get; set; } = false;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}

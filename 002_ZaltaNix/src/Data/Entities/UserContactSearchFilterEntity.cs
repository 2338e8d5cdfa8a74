/*
 * Saved contact search per team and user; FilterData defaults to the text "{}", and timestamps are
 * stored as strings.
 */
namespace ZaltaNix.Data.Entities;

public sealed class UserContactSearchFilterEntity
{
    public int Id { get; set; }
    public int TeamId { get; set; }
    public int UserId { get; set; }
    public string Name { get; set; } = "";
    public string FilterData { get; set; } = "{}";
    public string? Description { get; set; }
    public string? CreatedAt { get; set; }
    public string? UpdatedAt { get; set; }
}

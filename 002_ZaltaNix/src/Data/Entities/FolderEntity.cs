/*
 * Describes one folder in a tree that stores both a ParentId link and nested-set Lft/Rgt bounds,
 * ordered by Position; ownership follows UserId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace ZaltaNix.Data.Entities;

public class FolderEntity
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string Description { get; set; }
    public string? ImageUri { get; set; }
    public int? ParentId { get; set; }
    public int Position { set; get; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public int TeamId { get; set; }
    public int? UserId { get; set; }             // null for team-managed
    /// <summary>
    /// The pattern "is &gt; 0" is false for null and for zero or negative ids, so only a positive
    /// UserId marks the folder as user-managed.
    /// </summary>
    [NotMapped]
    public bool IsUserManaged => UserId is > 0;
    // Nested set properties
    public int Lft { get; set; }
    public int Rgt { get; set; }
}

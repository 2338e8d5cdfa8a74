namespace ZaltaNix.Data.Entities;

/// <summary>
/// Product of the team's catalogue; PresentationIdsJson holds the ids of its presentations as a
/// JSON array.
/// </summary>
public class ProductEntity
{
    public int Id { get; set; }
    public int? TeamId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string ExternalId { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public bool IsExternal { get; set; }
    public bool IsEditable { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string PresentationIdsJson { get; set; } = "[]";
}

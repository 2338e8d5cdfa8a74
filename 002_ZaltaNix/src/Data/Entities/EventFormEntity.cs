namespace ZaltaNix.Data.Entities;

/// <summary>
/// Qualification form definition; Fields holds the form's JSON as the server sends it.
/// </summary>
public class EventFormEntity
{
    public int Id { get; set; }

    /// <summary>0 for an org-wide form.</summary>
    public int EventId { get; set; }

    public string Name { get; set; } = string.Empty;
    public string Fields { get; set; } = "[]";
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

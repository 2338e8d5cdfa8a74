namespace ZaltaNix.Data.Entities;

/// <summary>
/// A recently used share template and its position in the recent list.
/// </summary>
public sealed class ShareTemplateRecentEntity
{
    /// <summary>
    /// Share template id of the entry.
    /// </summary>
    public int TemplateId { get; set; }
    /// <summary>
    /// Place in the recent list.
    /// </summary>
    public int Position   { get; set; }
}

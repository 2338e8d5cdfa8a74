namespace ZaltaNix.Data.Entities;

/// <summary>
/// One of the subject lines a share template offers, in Position order.
/// </summary>
public sealed class ShareTemplateSubjectLineEntity
{
    public int Id { get; set; }
    public int TemplateId { get; set; }
    public int Position { get; set; }
    public string Subject { get; set; } = string.Empty;
}

namespace ZaltaNix.Data.Entities;

/// <summary>
/// Cached SMS template; a template with the shared-link tag asks for a presentation before it is
/// rendered.
/// </summary>
public class SinchTemplateEntity
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public bool HasSharedLinkTag { get; set; }
}

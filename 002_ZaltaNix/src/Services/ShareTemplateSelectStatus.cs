namespace ZaltaNix.Services;

/// <summary>Outcome of applying a template (including <see cref="Superseded"/> when another selection won the race).</summary>
public enum ShareTemplateSelectStatus
{
    /// <summary>
    /// Superseded means a newer template selection replaced this one before it could apply.
    /// </summary>
    Applied,
    Failed,
    Superseded,
}

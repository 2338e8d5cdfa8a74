namespace ZaltaNix.Helpers.Bugsnag;

/// <summary>
/// Credenciales y proyecto Bugsnag (Data API). Se aplican vía <c>ConfigurationBinder</c> con sección <c>Bugsnag</c>.
/// </summary>
public sealed class BugsnagOptions
{
    /// <summary>
    /// Must match the configuration section name bound by BugsnagReporter.TryStart.
    /// </summary>
    public const string SectionName = "Bugsnag";

    /// <summary>Project API key (32 hex). Vacío = no iniciar el cliente.</summary>
    public string? ApiKey { get; set; }

    /// <summary>Entorno del proyecto en Bugsnag (coincidir con <c>releaseStage</c> en notify), p. ej. production, staging, development.</summary>
    public string ReleaseStage { get; set; } = "production";

    /// <summary>Prefijos de namespace del código propio (filtrado de frames en el panel).</summary>
    public string[]? ProjectNamespaces { get; set; }

    /// <summary>Tipo de app en el panel (ajustar si el proyecto solo recibe otro tipo, p. ej. sidecar).</summary>
    public string AppType { get; set; } = "wpf";

    /// <summary>Claves adicionales a ofuscar en metadata (merge con defaults).</summary>
    public string[]? MetadataFilters { get; set; }
}

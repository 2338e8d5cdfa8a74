using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Contracts;

/// <summary>
/// Tristate output of <see cref="IOfficeAppService.EvaluateAsync"/>: routes the "Open in PowerPoint"
/// button to the right place given team capability, file cache status, and Office install state.
/// </summary>
public enum OfficeAppOpenState
{
    /// <summary>Team capability gate is OFF — hide UI entirely.</summary>
    CapabilityHidden,

    /// <summary>Gate ON but every file with a valid extension is uncached — show CTA-only, no launch.</summary>
    CacheRequired,

    /// <summary>Gate ON, ≥1 cached PPTX/PPTM, Office installed for that kind → show both options.</summary>
    OpenEnabled,
}

public interface IOfficeAppService
{
    /// <summary>
    /// Decides between hiding, prompting to cache, or enabling open, from team gate, cached files
    /// and Office install state.
    /// </summary>
    Task<OfficeAppOpenState> EvaluateAsync(
        PresentationEntity presentation,
        IReadOnlyList<PresentationFileEntity> files,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Expects a path to a file already cached on disk; false means the launch did not start.
    /// </summary>
    bool TryOpen(OfficeAppKind app, string localFilePath);
}

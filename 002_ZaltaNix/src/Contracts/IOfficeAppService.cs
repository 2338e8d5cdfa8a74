/*
 * Evaluates a presentation and its files into an Office open state, and tries opening a local file
 * in an Office app.
 */
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Contracts;

public interface IOfficeAppService
{
    Task<OfficeAppOpenState> EvaluateAsync(
        PresentationEntity presentation,
        IReadOnlyList<PresentationFileEntity> files,
        CancellationToken cancellationToken = default);

    bool TryOpen(OfficeAppKind app, string localFilePath);
}

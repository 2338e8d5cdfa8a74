/*
 * Declares an export of a presentation that needs an owner Window and returns a result, with
 * PresentationExportKind naming its five outcome kinds.
 */
using System.Windows;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Contracts;

public enum PresentationExportKind
{
    Saved,
    Canceled,
    MissingFile,
    NotAllowed,
    Failed
}

public interface IPresentationExportService
{
    Task<PresentationExportResult> ExportAsync(PresentationEntity presentation, Window owner,
        CancellationToken cancellationToken = default);
}

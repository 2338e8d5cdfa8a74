/*
 * Value-type outcome of a presentation export, made of a kind plus a path on success or an
 * optional error on failure, with one factory method for each case.
 */
namespace ZaltaNix.Contracts;

public readonly record struct PresentationExportResult(
    PresentationExportKind Kind,
    string? Path = null,
    string? Error = null)
{
    /// <summary>
    /// Only the Saved case sets Path.
    /// </summary>
    public static PresentationExportResult Saved(string path) =>
        new(PresentationExportKind.Saved, Path: path);

    public static PresentationExportResult Canceled() =>
        new(PresentationExportKind.Canceled);

    public static PresentationExportResult MissingFile() =>
        new(PresentationExportKind.MissingFile);

    public static PresentationExportResult NotAllowed() =>
        new(PresentationExportKind.NotAllowed);

    /// <summary>
    /// Error stays null when the caller passes no message.
    /// </summary>
    public static PresentationExportResult Failed(string? error = null) =>
        new(PresentationExportKind.Failed, Error: error);
}

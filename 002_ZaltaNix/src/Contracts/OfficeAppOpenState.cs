/*
 * Immutable record saying whether a local file can open, and in which app.
 */
using ZaltaNix.Helpers;

namespace ZaltaNix.Contracts;

public sealed record OfficeAppOpenState(
    bool CanOpen,
    OfficeAppKind? App,
    string AppDisplayName,
    string? LocalFilePath)
{
    /// <summary>
    /// Shared fallback with no app, no path and a generic display name.
    /// </summary>
    public static OfficeAppOpenState None { get; } = new(false, null, "Office", null);
}

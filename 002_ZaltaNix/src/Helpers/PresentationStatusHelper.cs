namespace ZaltaNix.Helpers;

/// <summary>
/// Status parsing for API payloads and local Library rows.
/// </summary>
public static class PresentationStatusHelper
{
    /// <summary>
    /// Maps a server or entity status string to <see cref="PresentationStatus"/>.
    /// Unknown values return <see cref="PresentationStatus.Unknown"/>.
    /// </summary>
    public static PresentationStatus Parse(string? raw)
        => (raw ?? string.Empty) switch
        {
            nameof(PresentationStatus.Installed) => PresentationStatus.Installed,
            nameof(PresentationStatus.Queued) => PresentationStatus.Queued,
            nameof(PresentationStatus.Updating) => PresentationStatus.Updating,
            nameof(PresentationStatus.Downloading) => PresentationStatus.Downloading,
            nameof(PresentationStatus.Paused) => PresentationStatus.Paused,
            nameof(PresentationStatus.Available) => PresentationStatus.Available,
            nameof(PresentationStatus.PendingDelete) => PresentationStatus.PendingDelete,
            nameof(PresentationStatus.Deleted) => PresentationStatus.Deleted,
            _ => PresentationStatus.Unknown
        };
}

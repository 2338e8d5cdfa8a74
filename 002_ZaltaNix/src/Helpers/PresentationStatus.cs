namespace ZaltaNix.Helpers;

/// <summary>Local lifecycle state of a presentation on the device.</summary>
public enum PresentationStatus
{
    /// <summary>
    /// Local lifecycle state; Unknown covers any state that cannot be classified.
    /// </summary>
    Installed,
    Queued,
    Updating,
    Downloading,
    Paused,
    Available,
    PendingDelete,
    Deleted,
    Unknown,
}

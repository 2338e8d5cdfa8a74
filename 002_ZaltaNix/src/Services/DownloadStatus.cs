namespace ZaltaNix.Services;

/// <summary>State of a presentation download.</summary>
public enum DownloadStatus
{
    /// <summary>
    /// Progress state for one presentation download.
    /// </summary>
    Pending,
    Downloading,
    Completed,
    Failed
}

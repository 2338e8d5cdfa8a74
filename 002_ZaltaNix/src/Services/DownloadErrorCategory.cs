namespace ZaltaNix.Services;

/// <summary>Classified reason a presentation download failed.</summary>
public enum DownloadErrorCategory
{
    /// <summary>
    /// Unknown is used when a download failure cannot be classified.
    /// </summary>
    NoInternet,
    ServerError,
    FileNotFound,
    Timeout,
    EmptyPresentation,
    NotEnoughStorage,
    Unknown
}

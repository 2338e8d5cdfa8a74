namespace ZaltaNix.Helpers;

/// <summary>Which update strip a presentation thumbnail shows.</summary>
public enum PresentationThumbnailUpdateStripKind
{
    /// <summary>
    /// None means the thumbnail shows no update strip.
    /// </summary>
    None,
    Downloading,
    Waiting,
    RecentlyUpdated,
}

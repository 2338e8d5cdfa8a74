namespace ZaltaNix.Helpers;

/// <summary>Email compose: which segment of the browse grid is shown.</summary>
public enum SendEmailComposeTemplateBrowserSegment
{
    /// <summary>
    /// Segment picker for the template browse grid.
    /// </summary>
    Featured,
    Recent,
    All,
}

namespace ZaltaNix.Helpers;

/// <summary>Browse segmented control for which email lists to show.</summary>
public enum EmailListTypeFilter
{
    /// <summary>
    /// Segment picker that chooses which lists the browse grid shows.
    /// </summary>
    MyLists,
    AutoCreated,
    All,
}

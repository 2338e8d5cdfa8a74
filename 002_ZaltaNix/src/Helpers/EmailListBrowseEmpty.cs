namespace ZaltaNix.Helpers;

/// <summary>
/// Why the Email Lists browse grid is empty, so the UI can explain whether
/// the catalog, the viewer's type segment, or the search text is the cause.
/// </summary>
public enum EmailListBrowseEmpty
{
    /// <summary>
    /// None means the grid has rows; each other member names the single filter that emptied it.
    /// </summary>
    None,
    /// <summary>Zero lists among visible rows.</summary>
    CatalogEmpty,
    /// <summary>Catalog has lists but the current type segment has none.</summary>
    TypeEmpty,
    /// <summary>Search text filtered out every row in the current slice.</summary>
    FilterMiss,
}

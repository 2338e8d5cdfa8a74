namespace ZaltaNix.Helpers;

/// <summary>Browse grid sort.</summary>
public enum EmailListOrdering
{
    /// <summary>
    /// Sort order for the browse grid; the updated-at sort puts the newest lists first.
    /// </summary>
    IdAscending,
    NameAscending,
    UpdatedAtDescending,
}

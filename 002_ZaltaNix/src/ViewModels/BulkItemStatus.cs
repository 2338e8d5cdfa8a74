namespace ZaltaNix.ViewModels;

/// <summary>Per-row status used by the bulk-download progress UI.</summary>
public enum BulkItemStatus
{
    /// <summary>
    /// Per-row status shown in the bulk download progress list.
    /// </summary>
    Pending,     // queued, no progress yet
    Downloading, // currently downloading
    Completed,   // finished
    Failed       // hard-failed
}

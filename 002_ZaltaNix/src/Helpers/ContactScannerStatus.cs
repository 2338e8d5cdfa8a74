namespace ZaltaNix.Helpers;

/// <summary>
/// Server statuses of a Contact Scanner identification: "queued", "processing" and "retry" are
/// still running; "success" and "failure" are final.
/// </summary>
public static class ContactScannerStatus
{
    /// <summary>True once polling can stop; compared without regard to case, as the callers do.</summary>
    public static bool IsTerminal(string? status) =>
        string.Equals(status, "success", StringComparison.OrdinalIgnoreCase)
        || string.Equals(status, "failure", StringComparison.OrdinalIgnoreCase);
}

namespace ZaltaNix.Models;

/// <summary>
/// Stages of the customer search sheet. Loading restores the session from the local DB.
/// DownloadPrompt appears only on first launch.
/// </summary>
public enum CustomerSearchSheetMode
{
    /// <summary>Restoring session (seed + offline catalog counts from the local DB).</summary>
    Loading,

    /// <summary>Signing in: WebView login, token capture, seed fetch.</summary>
    Connecting,

    /// <summary>First launch only: asking whether to download the local filter catalog.</summary>
    DownloadPrompt,

    /// <summary>Paginating <c>GET /api/customers</c> into SQLite with live row counts.</summary>
    DownloadProgress,

    /// <summary>Offline local-DB path; default on boot and after downloads.</summary>
    Searching,
}

namespace ZaltaNix.Services;

/// <summary>
/// Action the caller should perform after a CRM contact sync returns.
/// </summary>
public enum UserContactCrmSyncFollowUp
{
    /// <summary>Caller enqueues the download.</summary>
    Download,

    /// <summary>Caller stops without enqueueing a download.</summary>
    Stop,
}

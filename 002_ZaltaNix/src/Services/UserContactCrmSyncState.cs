namespace ZaltaNix.Services;

/// <summary>Normalized CRM sync job state derived from the API status string.</summary>
internal enum UserContactCrmSyncState
{
    /// <summary>
    /// Unknown covers any status string the API sends that is not recognised.
    /// </summary>
    Idle,
    Queued,
    Running,
    Succeeded,
    Failed,
    Unknown,
}

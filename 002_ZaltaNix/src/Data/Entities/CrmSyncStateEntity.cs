namespace ZaltaNix.Data.Entities;

/// <summary>
/// Tracks the last successful incremental sync watermark per CRM object.
/// Mirrors Mobile's SyncState entity (state table: name, cursor).
/// </summary>
public class CrmSyncStateEntity
{
    /// <summary>
    /// Canonical short names accepted by the backend <c>fetch-updates</c> endpoint.
    /// Mobile must always send these short names — never the plural URL slugs.
    /// Source of truth: <c>ZaltaNixService.php</c> constructor.
    /// </summary>
    public static readonly string[] CanonicalObjectNames =
        ["contacts", "accounts", "addresses", "users", "person_accounts", "person-accounts"];

    /// <summary>
    /// Canonical short object name (e.g. "contacts", "accounts", "addresses").
    /// Matches Mobile's SyncState.name field.
    /// </summary>
    public string ObjectName { get; set; } = string.Empty;

    /// <summary>
    /// Unix timestamp (seconds) of the last successful fetch-updates call.
    /// Pass as `synced_at` on the next incremental request.
    /// Matches Mobile's SyncState.cursor field (cast to Int for API calls).
    /// </summary>
    public long SyncedAt { get; set; } // Matches Mobile's SyncState.cursor (Int)

    /// <summary>
    /// Backend escape value: synced_at=1262304000 (2010-01-01) forces a full re-sync.
    /// Use this instead of 0 — sending synced_at=0 causes MySQL DateTime out-of-range errors.
    /// </summary>
    public const long ResetSyncedAtValue = 1262304000L; // TEAM_CREATION_EPOCH
}

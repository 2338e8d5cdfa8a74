namespace ZaltaNix.Data.Entities;

/// <summary>
/// One search submission on Windows (catalog filter), stored locally.
/// </summary>
public class PresentationSearchEventLocalEntity
{
    /// <summary>
    /// Source value for searches made on this client.
    /// </summary>
    public const string SourceWindows = "windows";

    /// <summary>Local row id.</summary>
    public int Id { get; set; }

    /// <summary>Client UUID.</summary>
    public string Uuid { get; set; } = Guid.NewGuid().ToString();

    /// <summary>Unix epoch ms (UTC) of the query.</summary>
    public long QueriedAtMs { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    /// <summary>Raw query text.</summary>
    public string QueryRaw { get; set; } = string.Empty;

    /// <summary>Normalized query.</summary>
    public string? QueryNormalized { get; set; }

    /// <summary>Total rows in catalog matching the filter (pre-pagination).</summary>
    public int HitCount { get; set; }

    /// <summary>Rows actually returned this page.</summary>
    public int ReturnedCount { get; set; }

    /// <summary>Requested page size.</summary>
    public int? PageLimit { get; set; }

    /// <summary>Requested page offset.</summary>
    public int? PageOffset { get; set; }

    /// <summary>Sort order used.</summary>
    public string? Sort { get; set; }

    /// <summary>Source surface; "windows".</summary>
    public string Source { get; set; } = SourceWindows;

    /// <summary>Milliseconds spent on catalog query.</summary>
    public int? ProcessingTimeMs { get; set; }

    /// <summary>Result presentation ids.</summary>
    public string? ResultPresentationIds { get; set; }

    /// <summary>True after upload succeeded.</summary>
    public bool IsSynced { get; set; }

    /// <summary>Last sync error for retry/diagnostics.</summary>
    public string? SyncError { get; set; }

    /// <summary>Unix ms of last upload attempt; null = never.</summary>
    public long? LastSyncAttemptMs { get; set; }
}

/// <summary>
/// One result opened after a search. Linked by <see cref="SearchEventUuid"/> to a
/// <see cref="PresentationSearchEventLocalEntity"/>; null when there was no prior search.
/// </summary>
public class PresentationSearchOpenLocalEntity
{
    /// <summary>
    /// Source value for opens made on this client.
    /// </summary>
    public const string SourceWindows = "windows";

    /// <summary>
    /// Local row id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Client-side identity, generated when the row is created.
    /// </summary>
    public string Uuid { get; set; } = Guid.NewGuid().ToString();

    /// <summary>Links to the parent search submission; may be empty.</summary>
    public string? SearchEventUuid { get; set; }

    /// <summary>
    /// Id of the opened presentation.
    /// </summary>
    public int PresentationId { get; set; }

    /// <summary>
    /// Query text at the time of the click; null when the open was not from a search.
    /// </summary>
    public string? QueryRaw { get; set; }

    /// <summary>
    /// Unix epoch milliseconds, UTC, of the click.
    /// </summary>
    public long ClickedAtMs { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    /// <summary>
    /// Position of the result in the list; null when unknown.
    /// </summary>
    public int? ResultRank { get; set; }

    /// <summary>
    /// Surface the open came from.
    /// </summary>
    public string Source { get; set; } = SourceWindows;

    /// <summary>
    /// True after upload succeeded.
    /// </summary>
    public bool IsSynced { get; set; }

    /// <summary>
    /// Last upload error, kept for retry and diagnostics.
    /// </summary>
    public string? SyncError { get; set; }

    /// <summary>
    /// Unix milliseconds of the last upload attempt; null when never tried.
    /// </summary>
    public long? LastSyncAttemptMs { get; set; }
}

namespace ZaltaNix.Contracts;

public interface IAppUpdateService
{
    bool IsInstalled { get; }

    string? Channel { get; }

    string? FeedBaseUri { get; }

    /// <summary>
    /// Manual checks are passed separately because gates such as throttling may treat them
    /// differently.
    /// </summary>
    Task<AppUpdateGateResult> EvaluateGatesAsync(bool isManual, CancellationToken cancellationToken = default);

    Task<AppUpdateCheckResult> CheckForUpdatesAsync(bool isManual, CancellationToken cancellationToken = default);

    /// <summary>
    /// Progress reports an integer percent; pair with HasPendingUpdate before applying.
    /// </summary>
    Task DownloadPendingUpdateAsync(
        Action<int>? progressPercent = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Starts the downloaded update via Velopack; the updater shuts the app down.
    /// Call only after <see cref="DownloadPendingUpdateAsync"/> prepared a pending update.
    /// </summary>
    void ApplyPendingUpdateAndRestart();

    /// <summary>
    /// True once a download has prepared an update that ApplyPendingUpdateAndRestart can start.
    /// </summary>
    bool HasPendingUpdate { get; }
}

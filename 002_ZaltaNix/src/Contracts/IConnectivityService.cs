namespace ZaltaNix.Contracts;

public interface IConnectivityService
{
    /// <summary>
    /// Cached value; it can be stale until ReconcileFromOs runs.
    /// </summary>
    bool IsConnected { get; }

    event EventHandler<bool>? ConnectivityChanged;

    /// <summary>
    /// Refreshes IsConnected from the OS and raises
    /// ConnectivityChanged when the cached value disagrees (e.g. after Windows sleep).
    /// </summary>
    void ReconcileFromOs();
}

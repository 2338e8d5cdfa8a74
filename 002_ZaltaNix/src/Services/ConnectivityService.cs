using Microsoft.Extensions.Logging;

using ZaltaNix.Contracts;

using System.Net.NetworkInformation;

namespace ZaltaNix.Services;

/// <summary>
/// OS-driven online/offline signal.
/// </summary>
/// <remarks>
/// Backed by <c>NetworkInterface.GetIsNetworkAvailable()</c> + the
/// <c>NetworkChange.NetworkAvailabilityChanged</c> / <c>NetworkChange.NetworkAddressChanged</c>
/// events. Both can fire off-thread, so state lives behind a lock and the public event is invoked
/// after the lock is released to avoid deadlocks with subscribers that re-enter
/// <see cref="IConnectivityService.IsConnected"/>.
/// </remarks>
public sealed class ConnectivityService : IConnectivityService, IDisposable
{
    private readonly ILogger<ConnectivityService> _logger;
    private readonly object _gate = new();

    private bool _isConnected;
    private bool _disposed;

    public bool IsConnected
    {
        get
        {
            lock (_gate) return _isConnected;
        }
    }

    public event EventHandler<bool>? ConnectivityChanged;

    public ConnectivityService(ILogger<ConnectivityService> logger)
    {
        _logger = logger;
        // Initial state is read synchronously so IsConnected is meaningful before any OS event
        // arrives.
        _isConnected = NetworkInterface.GetIsNetworkAvailable();

        NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
    }

    /// <summary>Forces a fresh read of <see cref="NetworkInterface.GetIsNetworkAvailable"/>.</summary>
    /// <remarks>
    /// The OS events are the canonical signal, but this is cheap to call from app lifecycle hooks
    /// to recover from missed events on flaky links.
    /// </remarks>
    public void ReconcileFromOs()
    {
        var available = NetworkInterface.GetIsNetworkAvailable();
        Apply(available, reason: "reconcile");
    }

    private void OnNetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
        => Apply(e.IsAvailable, reason: "availability");

    private void OnNetworkAddressChanged(object? sender, EventArgs e)
        => Apply(NetworkInterface.GetIsNetworkAvailable(), reason: "address");

    private void Apply(bool available, string reason)
    {
        bool changed;
        lock (_gate)
        {
            // Events may still arrive after Dispose unsubscribes; the flag stops them raising
            // ConnectivityChanged.
            if (_disposed) return;
            changed = _isConnected != available;
            _isConnected = available;
        }

        // Duplicate signals with the same state raise nothing, so subscribers see only real
        // transitions.
        if (!changed) return;

        _logger.LogInformation(
            "Connectivity changed ({Reason}): {Status}",
            reason, available ? "online" : "offline");

        // Raised outside the lock so handlers that read IsConnected cannot deadlock; it may fire
        // on a background thread.
        ConnectivityChanged?.Invoke(this, available);
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            // Setting the flag under the lock makes a second Dispose a no-op.
            _disposed = true;
        }

        NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
        NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
    }
}

/*
 * Flushes pending session events, search analytics and logs whenever connectivity reports online,
 * or whenever DrainAllAsync is called directly. An interlocked flag lets only one drain run at a
 * time. Each of the three steps has its own catch, so a failure is logged and the following steps
 * still run in order.
 */
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;

namespace ZaltaNix.Services;

/// <summary>
/// Drains local Outboxes the instant the device is online again.
/// </summary>
public sealed class OutboxDrainCoordinator
{
    private readonly ISessionTrackingService _sessions;
    private readonly SearchAnalyticsService _searchAnalytics;
    private readonly LogSyncService _logs;
    private readonly ILogger<OutboxDrainCoordinator> _logger;
    private int _draining;

    public OutboxDrainCoordinator(
        ISessionTrackingService sessions,
        SearchAnalyticsService searchAnalytics,
        LogSyncService logs,
        ILogger<OutboxDrainCoordinator> logger)
    {
        _sessions = sessions;
        _searchAnalytics = searchAnalytics;
        _logs = logs;
        _logger = logger;
    }

    public void Attach(IConnectivityService connectivity)
    {
        // Each Attach call adds another handler. Offline notifications are ignored, and the drain
        // is started without being awaited.
        connectivity.ConnectivityChanged += (_, online) =>
        {
            if (online)
                _ = DrainAllAsync();
        };
    }

    public async Task DrainAllAsync()
    {
        // A call that arrives while a drain is running returns at once without waiting for it, so
        // no second pass starts.
        if (Interlocked.Exchange(ref _draining, 1) == 1)
            return;

        try
        {
            try
            {
                await _sessions.FlushPendingEventsAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Device event flush on reconnect failed");
            }

            try
            {
                await _searchAnalytics.SyncAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Search analytics drain on reconnect failed");
            }

            try
            {
                await _logs.SyncAsync(false).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Log sync on reconnect failed");
            }
        }
        finally
        {
            // The flag is reset in finally so an unexpected exception cannot leave it at 1 and
            // block every later drain.
            Interlocked.Exchange(ref _draining, 0);
        }
    }
}

using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Models;

namespace ZaltaNix.Services;

/// <summary>
/// Background catalog sync on the schedule the user picks in Settings ("sync_frequency"): a full
/// <see cref="PresentationDataService.SyncAllDataAsync"/> runs once the last successful sync
/// ("last_sync_date") is older than the interval. "manual" turns it off.
/// </summary>
public sealed class DataAutoSyncService
{
    /// <summary>The shortest frequency, so a changed setting takes effect within one check.</summary>
    private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(15);

    private readonly PresentationDataService _dataService;
    private readonly ISettingsService _settings;
    private readonly IConnectivityService _connectivity;
    private readonly ILogger<DataAutoSyncService> _logger;
    private readonly object _gate = new();
    private CancellationTokenSource? _cts;

    public DataAutoSyncService(
        PresentationDataService dataService,
        ISettingsService settings,
        IConnectivityService connectivity,
        ILogger<DataAutoSyncService> logger)
    {
        _dataService = dataService;
        _settings = settings;
        _connectivity = connectivity;
        _logger = logger;
    }

    /// <summary>Starts the periodic check; a second call while running does nothing.</summary>
    public void Start()
    {
        lock (_gate)
        {
            if (_cts is not null)
                return;
            _cts = new CancellationTokenSource();
            _ = RunAsync(_cts.Token);
        }
    }

    /// <summary>Stops the periodic check; a sync already running finishes.</summary>
    public void Stop()
    {
        lock (_gate)
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }
    }

    /// <summary>
    /// Runs a full sync when one is due, the device is online and no sync is running. Never throws.
    /// </summary>
    public async Task TryAutoSyncAsync()
    {
        var interval = IntervalFor(_settings.GetValue<string>(Constants.PrefSyncFrequency, "15m"));
        if (interval is null)
            return;
        if (!IsDue(_settings.GetValue<double>(Constants.PrefLastSyncDate, 0), interval.Value, DateTimeOffset.UtcNow))
            return;
        if (!_connectivity.IsConnected || _dataService.IsSyncInProgress)
            return;

        try
        {
            _logger.LogInformation("Auto sync due (every {Interval}); starting full sync", interval.Value);
            // Quiet: the sync bar is for syncs the user started; DataSynced still refreshes the pages.
            var ok = await _dataService.SyncAllDataAsync(raiseSyncStarted: false).ConfigureAwait(false);
            if (!ok)
                _logger.LogWarning("Auto sync did not complete");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Auto sync failed");
        }
    }

    /// <summary>The interval for a stored frequency; null for "manual". Unknown values mean 15 minutes.</summary>
    internal static TimeSpan? IntervalFor(string? raw)
        => SyncFrequencyExtensions.FromRawValue(raw ?? string.Empty).GetIntervalSeconds() is { } seconds
            ? TimeSpan.FromSeconds(seconds)
            : null;

    /// <summary>Due when no sync was recorded yet, or the last one is at least an interval old.</summary>
    internal static bool IsDue(double lastSyncUnixSeconds, TimeSpan interval, DateTimeOffset now)
        => lastSyncUnixSeconds <= 0 || now.ToUnixTimeSeconds() - lastSyncUnixSeconds >= interval.TotalSeconds;

    private async Task RunAsync(CancellationToken token)
    {
        using var timer = new PeriodicTimer(CheckInterval);
        try
        {
            while (await timer.WaitForNextTickAsync(token).ConfigureAwait(false))
                await TryAutoSyncAsync().ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
    }
}

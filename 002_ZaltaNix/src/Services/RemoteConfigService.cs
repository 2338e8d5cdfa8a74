/*
 * Fetches the remote config through the API client and caches the response, then serves log-sync
 * settings from that cache. Each setting falls back to a fixed default when nothing has loaded,
 * the load failed, or the field is null. LoadAsync logs and swallows any exception, so a config
 * from an earlier successful load stays in effect.
 */
using ZaltaNix.Contracts.Api;

using Microsoft.Extensions.Logging;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Services;

/// <summary>
/// Remote config fetch.
/// Loads from the server on demand and exposes log-sync defaults.
/// </summary>
public sealed class RemoteConfigService
{
    private readonly IZaltaNixApi _api;
    private readonly ILogger<RemoteConfigService> _logger;

    // Loaded config cache
    private RemoteConfigResponse? _config;

    public RemoteConfigService(IZaltaNixApi api, ILogger<RemoteConfigService> logger)
    {
        _api = api;
        _logger = logger;
    }

    /// <summary>Load the remote config from the server.</summary>
    public async Task LoadAsync()
    {
        try
        {
            _config = await _api.GetRemoteConfigAsync();
            _logger.LogDebug("Remote config loaded — logSync.enabled={Enabled}, threshold={Threshold}, interval={Interval}s (interval unused; iOS-parity triggers)",
                LogSyncEnabled, LogSyncThreshold, LogSyncIntervalSeconds);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Remote config unavailable — using defaults");
        }
    }

    /// <summary>
    /// If no config has loaded, these give: enabled true, interval 300 seconds, threshold 10, max
    /// local logs 1000.
    /// </summary>
    public bool LogSyncEnabled => _config?.LogSync?.Enabled ?? true;
    public int LogSyncIntervalSeconds => _config?.LogSync?.SyncIntervalSeconds ?? 300;
    public int LogSyncThreshold => _config?.LogSync?.SyncThreshold ?? 10;
    public int LogSyncMaxLocalLogs => _config?.LogSync?.MaxLocalLogs ?? 1000;
}

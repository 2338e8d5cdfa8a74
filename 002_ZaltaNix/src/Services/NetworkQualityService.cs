/*
 * Times a GET to the root of the configured API endpoint at regular intervals and raises
 * QualityChanged when recent probes are mostly slow or failing. Start arms a timer whose callbacks
 * run ProbeAsync without awaiting it. Each probe adds one good or bad sample to a five-slot
 * rolling window, and RecordSample recomputes the degraded flag from that window. Stop, a disabled
 * banner setting or lost connectivity clear the flag, and SetDegraded raises the event only when
 * the value actually changes.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;

namespace ZaltaNix.Services;

/// <summary>Probes API reachability so users know the app is online but slow.</summary>
public sealed class NetworkQualityService : IDisposable
{
    private readonly ISettingsService _settings;
    private readonly IConnectivityService _connectivity;
    private readonly ILogger<NetworkQualityService> _logger;
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(8) };
    /// <summary>
    /// Holds the latest probe outcomes, where true means slow or failed; it is locked on itself
    /// while being updated.
    /// </summary>
    private readonly Queue<bool> _window = new();
    private System.Threading.Timer? _timer;
    private bool _isDegraded;
    private const int ProbeIntervalSeconds = 45;
    private const int SlowMs = 800;
    private const int WindowSize = 5;
    private const int DegradedThreshold = 3;

    public event EventHandler<bool>? QualityChanged;

    public bool IsDegraded => _isDegraded;

    public NetworkQualityService(
        ISettingsService settings,
        IConnectivityService connectivity,
        ILogger<NetworkQualityService> logger)
    {
        _settings = settings;
        _connectivity = connectivity;
        _logger = logger;
    }

    public void Start()
    {
        if (_timer is not null)
            return;

        // The first probe runs after 15 seconds and then every 45 seconds; calling Start again
        // while the timer exists does nothing.
        _timer = new System.Threading.Timer(
            _ => _ = ProbeAsync(),
            null,
            TimeSpan.FromSeconds(15),
            TimeSpan.FromSeconds(ProbeIntervalSeconds));
    }

    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
        SetDegraded(false);
    }

    private async Task ProbeAsync()
    {
        try
        {
            if (!_settings.GetValue("networkQualityBannerEnabled", true))
            {
                SetDegraded(false);
                return;
            }

            if (!_connectivity.IsConnected)
            {
                SetDegraded(false);
                return;
            }

            var baseUrl = (_settings.ApiEndpoint ?? string.Empty).TrimEnd('/');
            if (string.IsNullOrWhiteSpace(baseUrl))
                return;

            // A response of any status code counts only by its elapsed time, while a thrown
            // exception, including the 8-second client timeout, records a bad sample.
            var url = baseUrl + "/";
            var sw = Stopwatch.StartNew();
            try
            {
                using var req = new HttpRequestMessage(HttpMethod.Get, url);
                using var _ = await _http.SendAsync(req).ConfigureAwait(false);
            }
            catch
            {
                RecordSample(degraded: true);
                return;
            }
            finally
            {
                sw.Stop();
            }

            RecordSample(degraded: sw.ElapsedMilliseconds >= SlowMs);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Network quality probe failed");
        }
    }

    private void RecordSample(bool degraded)
    {
        lock (_window)
        {
            _window.Enqueue(degraded);
            while (_window.Count > WindowSize)
                _window.Dequeue();

            var badCount = _window.Count(x => x);
            // With WindowSize 5 and threshold 3, samples bad, bad, ok, bad give 3 bad out of 4 and
            // turn degraded on. Two more ok samples leave bad, ok, bad, ok, ok, which is only 2
            // bad, and turn it off.
            var newDegraded = _window.Count >= 3 && badCount >= DegradedThreshold;
            SetDegraded(newDegraded);
        }
    }

    private void SetDegraded(bool value)
    {
        if (_isDegraded == value)
            return;

        _isDegraded = value;
        QualityChanged?.Invoke(this, value);
    }

    public void Dispose()
    {
        Stop();
        _http.Dispose();
    }
}

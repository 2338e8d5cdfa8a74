using System.Diagnostics;
using System.Diagnostics.Metrics;

namespace ZaltaNix.Helpers.OpenTelemetry;

/// <summary>
/// Public OpenTelemetry facade for app code. Every entry point swallows its
/// own failures, so call sites need no feature checks and an exporter outage
/// can never affect app behavior.
/// </summary>
public static class OpenTelemetryService
{
    /// <summary>
    /// One meter for all instruments below; its name is what an SDK listener must subscribe to.
    /// </summary>
    private static readonly Meter Meter = new("ZaltaNix");

    // Value sensitivity: bounded phase names only, no raw paths, exception
    // text, or user identity as tags.
    private static readonly Histogram<double> AppStartHistogram = Meter.CreateHistogram<double>("zaltanix.app.start.duration", unit: "s");
    private static readonly Histogram<double> SyncDurationHistogram = Meter.CreateHistogram<double>("zaltanix.sync.duration", unit: "s");
    private static readonly Counter<long> SyncSuccessCounter = Meter.CreateCounter<long>("zaltanix.sync.success", unit: "1");
    private static readonly Counter<long> SyncErrorCounter = Meter.CreateCounter<long>("zaltanix.sync.errors", unit: "1");
    private static readonly Gauge<int> OfflineQueueGauge = Meter.CreateGauge<int>("zaltanix.offline.queue.depth");

    private static readonly object Gate = new();
    private static bool _didRecordAppStart;
    private static bool _started;

    /// <summary>True once exporter bootstrap has been scheduled.</summary>
    public static bool IsStarted
    {
        get { lock (Gate) { return _started; } }
        internal set { lock (Gate) { _started = value; } }
    }

    /// <summary>Non-secret diagnostics captured at start.</summary>
    public static string? StartedEndpoint
    {
        get;
        internal set;
    }

    public static string? StartedEnvironment
    {
        get;
        internal set;
    }

    public static double StartedSampleRatio
    {
        get;
        internal set;
    }

    public static int StartedApiKeyLength
    {
        get;
        internal set;
    }

    /// <summary>
    /// Attaches session identity (user/team only; no email/username/device
    /// attributes).
    /// </summary>
    public static void SetUser(int? userId, int? teamId)
    {
        try
        {
            OpenTelemetryIdentity.SetUser(userId, teamId);
            // Identity is stored first so the active span reads the just-set values; new spans
            // pick them up elsewhere, this covers the one already running.
            ApplyIdentityToActiveSpan();
        }
        catch
        {
            // Telemetry must never break app behavior.
        }
    }

    /// <summary>Clears identity (logout).</summary>
    public static void ClearUser()
    {
        try
        {
            OpenTelemetryIdentity.ClearUser();
        }
        catch
        {
            // Telemetry must never break app behavior.
        }
    }

    /// <summary>
    /// Records process-start → now time once.
    /// </summary>
    public static void RecordAppStartIfNeeded()
    {
        try
        {
            // The lock only guards the once-flag; the measurement runs outside it to keep the
            // critical section short.
            lock (Gate)
            {
                if (_didRecordAppStart)
                {
                    return;
                }

                _didRecordAppStart = true;
            }

            // The flag is set before measuring, so a failure here is never retried and the metric
            // may go unrecorded.
            DateTime processStart = Process.GetCurrentProcess().StartTime.ToUniversalTime();
            // Clamped at zero to absorb clock adjustments between process start and now.
            double seconds = Math.Max(0, (DateTime.UtcNow - processStart).TotalSeconds);
            AppStartHistogram.Record(seconds);
        }
        catch
        {
            // Telemetry must never break app behavior.
        }
    }

    public static void RecordSyncSuccess(string type, double durationSeconds)
    {
        try
        {
            TagList tags = new() { { "sync.type", type } };
            SyncDurationHistogram.Record(durationSeconds, tags);
            SyncSuccessCounter.Add(1, tags);
        }
        catch
        {
            // Telemetry must never break app behavior.
        }
    }

    public static void RecordSyncError(string type, string errorType, double? durationSeconds = null)
    {
        try
        {
            if (durationSeconds is { } seconds)
            {
                // Duration is only recorded when given, tagged by sync.type alone so failed and
                // successful durations share one histogram series per type.
                SyncDurationHistogram.Record(seconds, new TagList { { "sync.type", type } });
            }

            // error.type is a tag, so callers must pass a small bounded set of values to keep
            // series cardinality low.
            SyncErrorCounter.Add(1, new TagList { { "sync.type", type }, { "error.type", errorType } });
        }
        catch
        {
            // Telemetry must never break app behavior.
        }
    }

    /// <summary>Depth of an app-owned offline queue, never negative.</summary>
    public static void RecordOfflineQueueDepth(string queue, int depth)
    {
        try
        {
            // Negative depths are reported as 0.
            OfflineQueueGauge.Record(Math.Max(0, depth), new TagList { { "queue", queue } });
        }
        catch
        {
            // Telemetry must never break app behavior.
        }
    }

    /// <summary>
    /// Applies session identity (user.id / team.id) onto the currently active
    /// activity, if any.
    /// </summary>
    private static void ApplyIdentityToActiveSpan()
    {
        // Without an active activity only the stored identity changes.
        Activity? activity = Activity.Current;
        if (activity is null)
        {
            return;
        }

        foreach (KeyValuePair<string, string> attribute in OpenTelemetryResourceMapping.IdentityAttributes(
                     OpenTelemetryIdentity.CurrentUser))
        {
            // Ids that are null are skipped by IdentityAttributes, so clearing one id here does
            // not remove an existing tag.
            activity.SetTag(attribute.Key, attribute.Value);
        }
    }
}

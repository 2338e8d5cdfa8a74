/*
 * Names the app's meter and metric instruments. Maps exceptions to a small set of error-type
 * labels and converts Stopwatch timestamps to seconds. The bootstrap subscribes to this meter name
 * for metric export.
 */
using System.IO;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using Polly.Timeout;

namespace ZaltaNix.Helpers.OpenTelemetry;

public static class OpenTelemetryMetrics
{
    public const string MeterName = "ZaltaNix";

    public const string AppStartDuration = "zaltanix.app.start.duration";

    public const string SyncDuration = "zaltanix.sync.duration";
    public const string SyncSuccess = "zaltanix.sync.success";
    public const string SyncErrors = "zaltanix.sync.errors";
    public const string OfflineQueueDepth = "zaltanix.offline.queue.depth";

    public const string ErrorNetwork = "network";
    public const string ErrorTimeout = "timeout";
    public const string ErrorCancelled = "cancelled";
    public const string ErrorDecoding = "decoding";
    public const string ErrorHttp = "http";
    public const string ErrorUnknown = "unknown";

    /// <summary>
    /// Categories are tested in a fixed order through ExceptionWalk.Any, and the first match wins.
    /// HttpClient timeouts arrive as a TaskCanceledException wrapping a TimeoutException, so
    /// timeout is checked before cancelled. An HttpRequestException matches http before network is
    /// tried.
    /// </summary>
    public static string ErrorType(Exception? error)
    {
        if (error is null)
            return ErrorUnknown;
        if (ExceptionWalk.Any(error, IsTimeout))
            return ErrorTimeout;
        if (ExceptionWalk.Any(error, IsCancelled))
            return ErrorCancelled;
        if (ExceptionWalk.Any(error, IsDecoding))
            return ErrorDecoding;
        if (ExceptionWalk.Any(error, IsHttp))
            return ErrorHttp;
        if (ExceptionWalk.Any(error, IsNetwork))
            return ErrorNetwork;
        return ErrorUnknown;
    }

    /// <summary>
    /// Both arguments are Stopwatch.GetTimestamp ticks, and a missing end means now. With a
    /// frequency of 10,000,000, a gap of 25,000,000 ticks gives 2.5.
    /// </summary>
    public static double DurationSeconds(long startTimestamp, long? endTimestamp = null)
    {
        var end = endTimestamp ?? Stopwatch.GetTimestamp();
        return Stopwatch.GetElapsedTime(startTimestamp, end).TotalSeconds;
    }

    private static bool IsCancelled(Exception e) =>
        e is TaskCanceledException or OperationCanceledException;

    private static bool IsTimeout(Exception e) =>
        e is TimeoutRejectedException or TimeoutException ||
        (e is TaskCanceledException { InnerException: TimeoutException });

    private static bool IsDecoding(Exception e) =>
        e is JsonException or NonJsonApiResponseException;

    /// <summary>
    /// Any exception type whose name contains "Http" or "Status", in any case, counts as http.
    /// </summary>
    private static bool IsHttp(Exception e) =>
        e is HttpRequestException ||
        e.GetType().Name.Contains("Http", StringComparison.OrdinalIgnoreCase) ||
        e.GetType().Name.Contains("Status", StringComparison.OrdinalIgnoreCase);

    private static bool IsNetwork(Exception e) =>
        e is SocketException or IOException or HttpRequestException;
}

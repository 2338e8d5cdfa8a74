using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Http.Resilience;
using Polly;
using Polly.Retry;
using Polly.Timeout;

namespace ZaltaNix.Helpers;

public static class HttpResiliencePolicy
{
    /// <summary>
    /// Bodies for synthetic failure responses, so callers still receive JSON.
    /// </summary>
    private const string TimeoutJson = "{\"error\":\"timeout\"}";
    private const string TransportJson = "{\"error\":\"transport\"}";

    /// <summary>Per-attempt deadline for ordinary calls.</summary>
    public static readonly TimeSpan DefaultAttemptTimeout = TimeSpan.FromSeconds(10);

    /// <summary>Overall ceiling.</summary>
    public static readonly TimeSpan DefaultTotalTimeout = TimeSpan.FromSeconds(30);

    /// <summary>Haystack/P3 ask deadline.</summary>
    public static readonly TimeSpan HaystackAskTimeout = HaystackAskHttp.Timeout;

    /// <summary>
    /// Wraps the existing retry predicate instead of replacing it. Timeouts and ask requests are
    /// never retried, and everything else keeps the default rules.
    /// </summary>
    public static void Configure(HttpStandardResilienceOptions options)
    {
        var previousShouldHandle = options.Retry.ShouldHandle;
        options.Retry.ShouldHandle = args =>
        {
            if (IsTimeout(args.Outcome.Exception))
                return ValueTask.FromResult(false);

            // Falls back to the response's request when the context holds none.
            var request = args.Context.GetRequestMessage() ?? args.Outcome.Result?.RequestMessage;
            if (HaystackAskHttp.IsAsk(request))
                return ValueTask.FromResult(false);

            return previousShouldHandle(args);
        };

        // The ask call gets 60s for both its attempt and total budget; other calls get 10s per
        // attempt within 30s.
        options.AttemptTimeout.TimeoutGenerator = args =>
            ValueTask.FromResult(AttemptTimeoutFor(args.Context.GetRequestMessage()!));

        options.TotalRequestTimeout.TimeoutGenerator = args =>
            ValueTask.FromResult(TotalTimeoutFor(args.Context.GetRequestMessage()!));
    }

    public static TimeSpan AttemptTimeoutFor(HttpRequestMessage request)
        => HaystackAskHttp.IsAsk(request) ? HaystackAskHttp.Timeout : DefaultAttemptTimeout;

    public static TimeSpan TotalTimeoutFor(HttpRequestMessage request)
        => HaystackAskHttp.IsAsk(request) ? HaystackAskHttp.Timeout : DefaultTotalTimeout;

    public static bool IsHaystackAsk(HttpRequestMessage request)
        => HaystackAskHttp.IsAsk(request);

    /// <summary>True when the exception chain holds a timeout, not server 5xx or cancel.</summary>
    public static bool IsTimeout(Exception? exception)
        => ExceptionWalk.Any(
            exception,
            e => e is TimeoutRejectedException or TimeoutException);

    /// <summary>
    /// Turns a thrown transport error into a 408 for timeouts or a 503 otherwise, with a small JSON
    /// body tied to the original request.
    /// </summary>
    public static HttpResponseMessage ToTransportFailureResponse(
        HttpRequestMessage request,
        Exception exception)
    {
        var timeout = IsTimeout(exception);
        return new HttpResponseMessage(timeout ? HttpStatusCode.RequestTimeout : HttpStatusCode.ServiceUnavailable)
        {
            RequestMessage = request,
            ReasonPhrase = timeout ? "Timeout" : "Transport Failure",
            Content = new StringContent(timeout ? TimeoutJson : TransportJson, Encoding.UTF8, "application/json")
        };
    }
}

/*
 * Logs each outgoing HTTP request at start and finish with its method, a redacted path, the status
 * and the elapsed milliseconds. Non-fatal network exceptions are turned into a synthetic failure
 * response unless cancellation was requested, and other exceptions are logged and rethrown.
 */
using System.Net.Http;
using System.Diagnostics;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Logging;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

/// <summary>
/// DelegatingHandler that logs request start, completion/failure, and duration for API debugging.
/// </summary>
public sealed class LoggingHandler : DelegatingHandler
{
    private readonly ILogger<LoggingHandler> _logger;

    public LoggingHandler(ILogger<LoggingHandler> logger)
    {
        _logger = logger;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var method = request.Method.Method;
        // The URI is passed through LogUrlRedaction before it reaches any log line.
        var path = LogUrlRedaction.ForLog(request.RequestUri);

        var sw = Stopwatch.StartNew();
        _logger.LogDebug("HTTP {Method} {Path} starting", method, path);

        try
        {
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            sw.Stop();
            var status = (int)response.StatusCode;

            // Server errors log at Error, client errors (400 to 499) at Warning, and everything
            // else at Debug.
            if (status >= 500)
            {
                _logger.LogError("HTTP {Method} {Path} → {StatusCode} in {ElapsedMs}ms",
                    method, path, status, sw.ElapsedMilliseconds);
            }
            else if (status >= 400)
            {
                _logger.LogWarning("HTTP {Method} {Path} → {StatusCode} in {ElapsedMs}ms",
                    method, path, status, sw.ElapsedMilliseconds);
            }
            else
            {
                _logger.LogDebug("HTTP {Method} {Path} → {StatusCode} in {ElapsedMs}ms",
                    method, path, status, sw.ElapsedMilliseconds);
            }

            return response;
        }
        catch (Exception ex) when (NonFatalNetworkException.Is(ex))
        {
            sw.Stop();
            _logger.LogWarning(ex, "HTTP {Method} {Path} failed after {ElapsedMs}ms",
                method, path, sw.ElapsedMilliseconds);
            // A requested cancellation is rethrown so callers still see the cancellation instead
            // of a synthetic response.
            if (cancellationToken.IsCancellationRequested)
            {
                throw;
            }

            // Callers receive an HttpResponseMessage built from the exception instead of an
            // exception.
            return HttpResiliencePolicy.ToTransportFailureResponse(request, ex);
        }
        catch (Exception ex)
        {
            sw.Stop();
            _logger.LogError(ex, "HTTP {Method} {Path} failed after {ElapsedMs}ms",
                method, path, sw.ElapsedMilliseconds);
            // Exceptions not classified as non-fatal network errors propagate unchanged after
            // logging.
            throw;
        }
    }
}

using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Polly.CircuitBreaker;
using Polly.Timeout;
using Refit;

namespace ZaltaNix.Helpers;

/// <summary>
/// Connectivity / transport / resilience-pipeline failures that should route to <see cref="ModalDispatcher"/>
/// rather than the last-resort bugsnag safety net.
/// </summary>
public static class NonFatalNetworkException
{
    /// <summary>
    /// Walks the exception and its inner exceptions; a match at any depth counts as non-fatal.
    /// </summary>
    public static bool Is(Exception exception) => ExceptionWalk.Any(exception, IsCore);

    public static bool IsUnauthorized(Exception exception) => ExceptionWalk.Any(exception, IsAuthReject);

    private static bool IsAuthReject(Exception e)
        => e is ApiException { StatusCode: HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden };

    private static bool IsTransportStatus(Exception e)
        => e is ApiException
        {
            StatusCode: HttpStatusCode.RequestTimeout or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout,
        };

    /// <summary>
    /// A 401 or 403 response also counts as non-fatal here; IsUnauthorized picks out that case
    /// separately.
    /// </summary>
    private static bool IsCore(Exception e) => e
        is TimeoutRejectedException        // Polly pipeline timeout
        or BrokenCircuitException          // Polly circuit breaker open
        or TaskCanceledException
        or OperationCanceledException
        or HttpRequestException
        or SocketException
        or TimeoutException
        or IOException
        or NonJsonApiResponseException
        || IsAuthReject(e)
        || IsTransportStatus(e);
}

/// <summary>Server returned a synthetic/read-timeout error with a non-JSON body (IIS/ARR 502 HTML).</summary>
public sealed class NonJsonApiResponseException(
    HttpStatusCode statusCode,
    string? mediaType,
    string? preview,
    Exception innerException)
    : Exception($"API returned {(int)statusCode} with non-JSON body ({mediaType ?? "unknown media type"}).", innerException)
{
    public HttpStatusCode StatusCode { get; } = statusCode;
    public string? MediaType { get; } = mediaType;
    public string? Preview { get; } = preview;
}

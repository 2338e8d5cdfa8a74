using System.Net.Http;

namespace ZaltaNix.Helpers.OpenTelemetry;

/// <summary>
/// Pure helpers for HTTP client tracing: which requests are instrumented,
/// span naming, and URL/query redaction.
/// </summary>
public static class OpenTelemetryTracePolicy
{
    /// <summary>
    /// True when the request should produce an instrumented client span.
    /// Loopback hosts keep non-OTEL <c>/api</c> calls instrumented
    /// but never the OTLP export paths or the provider host itself.
    /// </summary>
    public static bool ShouldInstrument(HttpRequestMessage request)
    {
        if (request.RequestUri is not Uri url)
        {
            return false;
        }

        return ShouldInstrument(url);
    }

    public static bool ShouldInstrument(Uri url)
    {
        // Relative URIs have no host, leaving only the path check to decide.
        string host = url.IsAbsoluteUri ? (url.Host ?? string.Empty) : string.Empty;
        string path = PathOf(url);
        return ShouldInstrument(host, path);
    }

    public static bool ShouldInstrument(string host, string path)
    {
        // Substring match, so any host containing the collector name, including subdomains, is
        // excluded to stop export calls tracing themselves.
        if (host.Contains("otel.zaltanix.net", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Export paths are excluded for every host by the next check as well, so loopback adds no
        // extra rule here.
        if (IsLocalHost(host) && IsOtlpPath(path))
        {
            return false;
        }

        if (IsOtlpPath(path))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Never includes host, API path, or query string — only the HTTP verb.
    /// Empty-method requests still get a stable safe name.
    /// </summary>
    public static string SpanName(HttpRequestMessage request)
    {
        // A blank verb becomes "HTTP", giving "HTTP HTTP"; a GET gives "HTTP GET".
        string method = request.Method?.Method ?? string.Empty;
        if (string.IsNullOrWhiteSpace(method))
        {
            method = "HTTP";
        }

        return "HTTP " + method;
    }

    /// <summary>
    /// Returns the URL with every sensitive query value replaced
    /// by <c>REDACTED</c> (whole-segment aware; works for absolute and relative
    /// URIs). Anything not otherwise sensitive passes through unchanged.
    /// </summary>
    public static string RedactedUrlString(Uri url)
    {
        try
        {
            if (!url.IsAbsoluteUri)
            {
                return RedactQuery(url.OriginalString);
            }

            UriBuilder builder = new(url);
            if (string.IsNullOrEmpty(builder.Query))
            {
                return builder.Uri.AbsoluteUri;
            }

            // Empty segments from "&&" or a trailing "&" are dropped from the rebuilt query.
            string[] segments = builder.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < segments.Length; i++)
            {
                int eq = segments[i].IndexOf('=');
                // A segment without "=" keeps its bare key and is still redacted as "key=REDACTED"
                // if sensitive.
                string key = eq >= 0 ? segments[i][..eq] : segments[i];
                string value = eq >= 0 ? segments[i][(eq + 1)..] : string.Empty;

                // Only the value is replaced, so "?token=abc&page=2" becomes
                // "?token=REDACTED&page=2".
                segments[i] = IsSensitiveQueryKey(key) ? key + "=REDACTED" : (eq >= 0 ? key + "=" + value : key);
            }

            builder.Query = string.Join('&', segments);
            return builder.Uri.AbsoluteUri;
        }
        catch
        {
            // On failure the whole query is dropped for absolute URIs; relative ones are returned
            // as given.
            return url.IsAbsoluteUri ? url.GetLeftPart(UriPartial.Path) : url.ToString();
        }
    }

    public static readonly HashSet<string> SensitiveQueryKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "token",
        "access_token",
        "refresh_token",
        "signature",
        "sig",
        "key",
        "api_key",
        "apikey",
        "api_token",
        "auth",
        "password",
        "secret",
    };

    /// <summary>Known sensitive keys plus any S3/presigned <c>x-amz-*</c> key.</summary>
    private static bool IsSensitiveQueryKey(string name)
    {
        // Keys are percent-decoded before matching so an encoded "api%5Fkey" is still caught.
        string decoded = Uri.UnescapeDataString(name);
        return SensitiveQueryKeys.Contains(decoded)
               || decoded.StartsWith("x-amz-", StringComparison.OrdinalIgnoreCase);
    }

    private static string RedactQuery(string raw)
    {
        int q = raw.IndexOf('?');
        if (q < 0)
        {
            return raw;
        }

        // Reuse the URI-based redaction path by anchoring the query at a
        // throwaway base URI, then strip the base off again.
        if (!Uri.TryCreate("http://placeholder" + raw[q..], UriKind.Absolute, out Uri? anchored))
        {
            // An unparseable query is replaced wholesale by "?*" rather than risk leaking a value.
            return raw[..q] + "?*";
        }

        string rebuilt = RedactedUrlString(anchored);
        int q2 = rebuilt.IndexOf('?');
        // Only the rebuilt query is taken; the original path text is kept verbatim, e.g.
        // "/a?sig=x" becomes "/a?sig=REDACTED".
        return q2 >= 0 ? raw[..q] + rebuilt[q2..] : raw[..q];
    }

    private static string PathOf(Uri url)
    {
        if (url.IsAbsoluteUri)
        {
            return url.AbsolutePath;
        }

        string original = url.OriginalString;
        int q = original.IndexOf('?');
        // The path is the original text before "?", unnormalized, so "/v1/traces?x" still matches
        // the export check.
        return q >= 0 ? original[..q] : original;
    }

    private static bool IsLocalHost(string host)
    {
        return host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
               || host.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsOtlpPath(string path)
    {
        // Prefix matching also excludes any path beginning with these, such as "/v1/tracesX".
        return path.StartsWith("/v1/traces", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/v1/metrics", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/v1/logs", StringComparison.OrdinalIgnoreCase);
    }
}

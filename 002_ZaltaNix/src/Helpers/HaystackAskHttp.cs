using System.Net.Http;
namespace ZaltaNix.Helpers;

/// <summary>Haystack/P3 ask path segment check.</summary>
public static class HaystackAskHttp
{
    /// <summary>Deadline for <c>POST /api/v1/haystack/ask</c> only.</summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

    /// <summary>
    /// True only for a POST whose path ends in /haystack/ask, matched ignoring case; a null request
    /// or missing URI gives false.
    /// </summary>
    public static bool IsAsk(HttpRequestMessage? request)
    {
        if (request == null || !HttpMethod.Post.Equals(request.Method))
            return false;

        var path = request.RequestUri?.AbsolutePath;

        return !string.IsNullOrEmpty(path) &&
               path.EndsWith("/haystack/ask", StringComparison.OrdinalIgnoreCase);
    }
}

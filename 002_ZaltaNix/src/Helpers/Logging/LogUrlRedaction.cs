/*
 * Strips query strings from URLs before they are logged and appends "?*", so the log shows that
 * parameters existed without their values.
 */
namespace ZaltaNix.Helpers.Logging;

/// <summary>
/// Evita persistir tokens en query string del AbsoluteUri.
/// </summary>
public static class LogUrlRedaction
{
    public static string ForLog(Uri? uri)
    {
        if (uri is null)
        {
            return "";
        }

        try
        {
            var path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
            return string.IsNullOrEmpty(uri.Query) ? path : path + "?*";
        }
        catch
        {
            return "[uri]";
        }
    }

    public static string ForLog(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return "";
        }

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            // A non-absolute string is cut at the first '?'; "api/x?k=v" becomes "api/x?*".
            return url.Contains('?', StringComparison.Ordinal) ? url.Split('?')[0] + "?*" : url;
        }

        return ForLog(uri);
    }
}

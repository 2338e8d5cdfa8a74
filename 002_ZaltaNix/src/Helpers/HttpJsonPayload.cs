using System.Net.Http.Headers;
using System.Text;

namespace ZaltaNix.Helpers;

/// <summary>
/// Sniffs HTTP bytes so a mislabeled JSON endpoint that returns HTML or binary
/// surfaces as a clear error instead of Refit's cryptic parse exception.
/// </summary>
public static class HttpJsonPayload
{
    public static bool MediaTypeLooksJson(MediaTypeHeaderValue? mediaType)
    {
        var t = mediaType?.MediaType;
        if (string.IsNullOrEmpty(t))
            return false;

        // Also matches vendor types such as application/problem+json.
        return t.Equals("application/json", StringComparison.OrdinalIgnoreCase)
               || t.Equals("text/json", StringComparison.OrdinalIgnoreCase)
               || t.EndsWith("+json", StringComparison.OrdinalIgnoreCase);
    }

    public static bool MediaTypeLooksHtml(MediaTypeHeaderValue? mediaType)
    {
        var t = mediaType?.MediaType;
        // Any media type containing "html" counts, for example application/xhtml+xml.
        return !string.IsNullOrEmpty(t) &&
               (t.Contains("html", StringComparison.OrdinalIgnoreCase) ||
                t.Equals("text/html", StringComparison.OrdinalIgnoreCase));
    }

    public static bool MediaTypeLooksBinary(MediaTypeHeaderValue? mediaType)
    {
        var t = mediaType?.MediaType;
        if (string.IsNullOrEmpty(t))
            return false;

        if (t.StartsWith("image/", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("video/", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("audio/", StringComparison.OrdinalIgnoreCase))
            return true;

        return t.Equals("application/octet-stream", StringComparison.OrdinalIgnoreCase)
               || t.Equals("application/pdf", StringComparison.OrdinalIgnoreCase)
               || t.Equals("application/zip", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks only the first significant byte, after skipping an optional UTF-8 BOM and JSON
    /// whitespace, against the characters that can start a JSON value. Empty or all-whitespace
    /// input gives false.
    /// </summary>
    public static bool LooksLikeJson(ReadOnlySpan<byte> utf8)
    {
        var i = 0;
        if (utf8.Length >= 3 && utf8[0] == 0xEF && utf8[1] == 0xBB && utf8[2] == 0xBF)
            i = 3;

        while (i < utf8.Length && (utf8[i] is (byte)' ' or (byte)'\t' or (byte)'\n' or (byte)'\r'))
            i++;

        if (i >= utf8.Length)
            return false;

        var b = utf8[i];
        return b is (byte)'{' or (byte)'[' or (byte)'"' or (byte)'-' or (byte)'0'
               or (byte)'1' or (byte)'2' or (byte)'3' or (byte)'4' or (byte)'5'
               or (byte)'6' or (byte)'7' or (byte)'8' or (byte)'9'
               or (byte)'t' or (byte)'f' or (byte)'n';
    }

    public static string Preview(ReadOnlySpan<byte> utf8, int maxChars = 80)
    {
        // Up to 4 bytes per character are decoded, so maxChars characters fit even in multi-byte
        // UTF-8; a split final character decodes as a replacement character. Example: maxChars 80
        // reads at most 320 bytes.
        var take = Math.Min(utf8.Length, Math.Max(maxChars, 1) * 4);
        var text = Encoding.UTF8.GetString(utf8[..take])
            .Replace('\r', ' ')
            .Replace('\n', ' ')
            .Trim();

        return text.Length <= maxChars
            ? text
            : text[..maxChars] + "…";
    }
}

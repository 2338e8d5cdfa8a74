namespace ZaltaNix.Helpers;

/// <summary>
/// Resolves which relative PDF path a WebView2 navigation asked for,
/// from either a <c>filename</c> or a <c>uri</c> value.
/// </summary>
public static class PresentationWebPdfRequest
{
    /// <summary>
    /// First non-blank value among common query/body keys; null when none is present.
    /// </summary>
    public static string? ResolvePath(
        string? queryFilename,
        string? queryUri,
        string? bodyFilename,
        string? bodyUri)
    {
        // Order sets priority: query before body, and filename before uri within each.
        foreach (string? candidate in new[] { queryFilename, queryUri, bodyFilename, bodyUri })
        {
            if (!string.IsNullOrWhiteSpace(candidate))
            {
                // Trimmed, but otherwise unvalidated; callers must resolve it against the content
                // root.
                return candidate.Trim();
            }
        }

        return null;
    }
}

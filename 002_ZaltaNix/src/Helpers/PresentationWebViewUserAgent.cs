namespace ZaltaNix.Helpers;

/// <summary>
/// Adds a Windows platform token to the WebView2 user agent.
/// </summary>
internal static class PresentationWebViewUserAgent
{
    public const string WindowsToken = "zaltanix-windows";

    /// <summary>
    /// Appends <see cref="WindowsToken"/> once; preserves the base WebView2 UA string.
    /// </summary>
    public static string WithPlatformToken(string? current)
    {
        if (string.IsNullOrEmpty(current))
        {
            return WindowsToken;
        }

        // A case-insensitive check keeps repeated calls from appending the token twice.
        if (current.Contains(WindowsToken, StringComparison.OrdinalIgnoreCase))
        {
            return current;
        }

        // A trailing space is trimmed first so exactly one space separates the token.
        return current.TrimEnd() + " " + WindowsToken;
    }
}

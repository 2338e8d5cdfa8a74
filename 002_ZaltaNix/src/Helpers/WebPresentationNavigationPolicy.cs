using System.Collections.Frozen;

namespace ZaltaNix.Helpers;

/// <summary>Route a navigation target with no WebView2 dependency.</summary>
public readonly struct WebPresentationNavigationPolicy(string localServerUrl)
{
    public string LocalServerUrl { get; } = localServerUrl ?? string.Empty;

    /// <summary>
    /// Order matters. Device schemes are checked first, then any .pdf path (local ones included),
    /// then the local origin before the remote-http test.
    /// </summary>
    public WebPresentationNavigationKind Decision(Uri url)
    {
        // Device deep-links are one stable set checked by role, not a montage of
        // per-scheme string/URL branches.
        if (url.IsAbsoluteUri && !string.IsNullOrEmpty(url.Scheme) && DeviceSchemes.Contains(url.Scheme))
            return WebPresentationNavigationKind.OpenDeviceScheme;

        if (HasPdfPath(url))
            return WebPresentationNavigationKind.OpenPdf;

        // Prefer AbsoluteUri: OriginalString often omits the scheme, and the local
        // check must not silently miss a localhost origin.
        var absolute = url.IsAbsoluteUri ? url.AbsoluteUri : url.OriginalString;

        // The embedded origin stays in-WebView; remote http(s) targets open in the browser.
        if (IsLocalOrigin(LocalServerUrl, absolute))
            return WebPresentationNavigationKind.AllowInWebView;
        if (IsRemoteWebsite(absolute))
            return WebPresentationNavigationKind.OpenBrowser;

        // Anything else, such as about:, data: or file:, stays in the WebView.
        return WebPresentationNavigationKind.AllowInWebView;
    }

    public bool RequiresNetwork(Uri url)
    {
        // file:// assets and the embedded local origin are available without
        // network. Remote web/browser routes still need a connection.
        if (url.IsFile)
            return false;
        // Local origin and file URLs are exempt even when they end in .pdf.
        if (url.IsAbsoluteUri && IsLocalOrigin(LocalServerUrl, url.AbsoluteUri))
            return false;

        var decision = Decision(url);
        return decision is
            WebPresentationNavigationKind.AllowInWebView or
            WebPresentationNavigationKind.OpenBrowser ||
            (decision is WebPresentationNavigationKind.OpenPdf &&
             IsRemoteWebsite(url.IsAbsoluteUri ? url.AbsoluteUri : url.OriginalString));
    }

    public static bool HasPdfPath(Uri url)
        => (url.IsAbsoluteUri ? url.AbsolutePath : url.OriginalString)
            .EndsWith(".pdf", StringComparison.OrdinalIgnoreCase);

    /// <summary>Origin-prefix match for <see cref="WebPresentationNavigationPolicy"/> (separator allowlist).</summary>
    public static bool IsLocalOrigin(string localServerUrl, string absolute) =>
        !string.IsNullOrEmpty(localServerUrl) &&
        (
        absolute.Equals(localServerUrl, StringComparison.OrdinalIgnoreCase) ||
        (absolute.StartsWith(localServerUrl, StringComparison.OrdinalIgnoreCase) &&
         absolute.Length > localServerUrl.Length &&
         absolute[localServerUrl.Length] is '/' or '?' or '#'));

    private static readonly FrozenSet<string> DeviceSchemes = new[]
        { "mailto", "tel", "sms", "facetime", "facetime-audio" }
        .ToFrozenSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The "http" prefix covers https too, but it also matches any scheme that begins with those
    /// letters.
    /// </summary>
    private bool IsRemoteWebsite(string absolute) =>
        absolute.StartsWith("http", StringComparison.OrdinalIgnoreCase) && !IsLocalOrigin(LocalServerUrl, absolute);
}

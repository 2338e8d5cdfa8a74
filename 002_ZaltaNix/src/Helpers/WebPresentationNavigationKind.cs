namespace ZaltaNix.Helpers;

/// <summary>
/// Decides how one WebView navigation is handled: loaded in place, opened as a PDF, or handed to
/// the browser or shell.
/// </summary>
public enum WebPresentationNavigationKind
{
    /// <summary>HTTP(S) / data / about — load in WebView2.</summary>
    AllowInWebView,

    /// <summary>Direct PDF URL (omit navigation, open separately).</summary>
    OpenPdf,

    /// <summary>Leave WebView and open in the browser.</summary>
    OpenBrowser,

    /// <summary>Custom scheme handed off to Windows shell (mailto, tel, …).</summary>
    OpenDeviceScheme,
}

namespace ZaltaNix.Helpers;

/// <summary>
/// HTML preview for the mobile email composer.
/// <para />
/// <b>Layout width:</b> use native 600px — no synthetic shrink viewport or CSS transform.
/// <para />
/// <b>Scroll:</b> the preview is inert (no in-page scrollbars). WPF may forward vertical
/// wheel to Compose for parent-page scroll handoff.
/// </summary>
public static class EmailHtmlPreview
{
    /// <summary>
    /// Pairs with the 600px width forced by InertScript; TryZoomFactor scales against it.
    /// </summary>
    public const double LayoutWidth = 600;

    /// <summary>
    /// Inert preview: no link clicks, no text selection, 600px viewport, no in-page scroll.
    /// </summary>
    public const string InertScript = """
(function () {
    function inject() {
        if (!document.head) return;
        if (document.documentElement.getAttribute('data-ml-inert-preview') === '1') return;
        document.documentElement.setAttribute('data-ml-inert-preview', '1');
        var meta = document.querySelector('meta[name="viewport"]');
        if (!meta) {
            meta = document.createElement('meta');
            meta.setAttribute('name', 'viewport');
            document.head.appendChild(meta);
        }
        meta.setAttribute('content', 'width=600');
        var style = document.createElement('style');
        style.textContent = 'html { width: 600px !important; max-width: 600px !important; } ' +
            'a { pointer-events: none !important; } ' +
            '* { user-select: none !important; } ' +
            'body { margin: 12px 16px !important; }';
        document.head.appendChild(style);
    }
    if (document.readyState === 'loading')
        document.addEventListener('DOMContentLoaded', inject);
    else
        inject();
})();
""";

    /// <summary>
    /// Disables in-page scroll and forwards wheel deltaY to WebView2 host for Compose tunneling.
    /// </summary>
    public const string DisableScrollScript = """
(function () {
    function inject() {
        if (!document.head) return;
        if (document.documentElement.getAttribute('data-ml-no-scroll') === '1') return;
        document.documentElement.setAttribute('data-ml-no-scroll', '1');
        var style = document.createElement('style');
        style.textContent = 'html, body { overflow: hidden !important; overscroll-behavior: none !important; }';
        document.head.appendChild(style);
        document.addEventListener('wheel', function (e) {
            e.preventDefault();
            e.stopPropagation();
            try {
                window.chrome.webview.postMessage(String(e.deltaY));
            } catch (err) {}
        }, { passive: false, capture: true });
    }
    if (document.readyState === 'loading')
        document.addEventListener('DOMContentLoaded', inject);
    else
        inject();
})();
""";

    /// <summary>
    /// Parses a WPF wheel delta from WebView2 <c>PostWebMessageAsString</c> messages.
    /// </summary>
    public static bool TryGetWheelDelta(string? message, out double deltaY)
    {
        deltaY = 0;
        if (string.IsNullOrWhiteSpace(message))
        {
            return false;
        }

        var span = message.AsSpan().Trim();
        // Strips one pair of surrounding quotes as posted JSON strings arrive, e.g. "\"-120\""
        // parses to -120.
        if (span.Length >= 2 && span[0] == '"')
        {
            span = span[1..^1];
        }

        // Invariant culture so "1.5" parses the same under any regional decimal separator.
        return double.TryParse(
            span,
            System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture,
            out deltaY);
    }

    /// <summary>
    /// Calculates WebView2 zoom factor so content preserves native 600px layout width.
    /// </summary>
    /// <param name="actualWidth">Pixels available for the WebView2 host.</param>
    /// <param name="maxZoom">Optional cap (0 = no cap). Avoid caps that clip content.</param>
    public static bool TryZoomFactor(double actualWidth, out double zoomFactor, double maxZoom = 1.0)
    {
        if (actualWidth <= 0)
        {
            zoomFactor = 0;
            return false;
        }

        // Example: 450 px available gives 0.75; 900 px gives 1.5, capped to 1.0 by the default
        // maxZoom.
        zoomFactor = actualWidth / LayoutWidth;
        if (maxZoom > 0 && zoomFactor > maxZoom)
        {
            zoomFactor = maxZoom;
        }

        return true;
    }

    public static string EnsureDocument(string html)
    {
        // Any "<html" substring, even inside text, counts as a full document and skips wrapping.
        if (html.Contains("<html", StringComparison.OrdinalIgnoreCase))
        {
            return html;
        }

        return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"/></head><body>"
               + html
               + "</body></html>";
    }

    /// <summary>Only allow initial about/data content; block link clicks.</summary>
    public static bool ShouldAllowNavigation(string? uri)
    {
        if (string.IsNullOrEmpty(uri))
        {
            return false;
        }

        // Anything else, including http and https links, is refused.
        return uri.StartsWith("about:", StringComparison.OrdinalIgnoreCase)
               || uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase);
    }
}

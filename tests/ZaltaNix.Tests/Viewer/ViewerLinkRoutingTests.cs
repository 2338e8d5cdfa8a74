/*
 * Checks how WebPresentationNavigationPolicy routes each URL a presentation navigates to, judged
 * against the local server's origin. Also checks that PresentationPackPath turns server URLs and
 * relative paths into files only when they exist inside the package folder.
 */
using ZaltaNix.Helpers;

namespace ZaltaNix.Tests.Viewer;

/// <summary>The rules PresentationViewerPage follows for an HTML presentation's links and PDF/video paths.</summary>
public class ViewerLinkRoutingTests
{
    /// <summary>
    /// The local server origin that both the policy and the path resolver treat as the package's
    /// own.
    /// </summary>
    private const string Local = "http://127.0.0.1:1004";

    /// <summary>
    /// Matching is by full origin. Port 10042 shares only a text prefix with 1004, so it goes to
    /// the browser. mailto goes to the device, while about:blank and in-page anchors stay in the
    /// WebView.
    /// </summary>
    [Theory]
    [InlineData("mailto:rep@example.com", WebPresentationNavigationKind.OpenDeviceScheme)]
    [InlineData("http://127.0.0.1:1004/docs/leaflet.pdf", WebPresentationNavigationKind.OpenPdf)]
    [InlineData("http://127.0.0.1:1004/index.html#slide2", WebPresentationNavigationKind.AllowInWebView)]
    [InlineData("https://example.com/page", WebPresentationNavigationKind.OpenBrowser)]
    [InlineData("http://127.0.0.1:10042/index.html", WebPresentationNavigationKind.OpenBrowser)]
    [InlineData("about:blank", WebPresentationNavigationKind.AllowInWebView)]
    public void Decision_RoutesEachLinkKind(string url, WebPresentationNavigationKind expected)
    {
        Assert.Equal(expected, new WebPresentationNavigationPolicy(Local).Decision(new Uri(url)));
    }

    [Fact]
    public void PackagePath_ResolvesLocalServerUrlsInsideThePackageOnly()
    {
        var root = Directory.CreateTempSubdirectory();
        Directory.CreateDirectory(Path.Combine(root.FullName, "docs"));
        var pdf = Path.Combine(root.FullName, "docs", "my leaflet.pdf");
        File.WriteAllText(pdf, "%PDF");
        // A sibling file whose path begins with the root's own path, so a mere prefix match cannot
        // reach it.
        File.WriteAllText(Path.Combine(root.FullName + "-other.pdf"), "%PDF");

        // The %20 in the URL is decoded to match the space in the file name.
        Assert.True(PresentationPackPath.TryResolveNavigation(root.FullName, Local, new Uri(Local + "/docs/my%20leaflet.pdf"), out var full));
        Assert.Equal(pdf, full);
        Assert.True(PresentationPackPath.TryResolve(root.FullName, "/docs/my leaflet.pdf", out _));
        // A path inside the root still fails when no file exists there.
        Assert.False(PresentationPackPath.TryResolve(root.FullName, "docs/missing.pdf", out _));
        // Climbing out with "../" to the sibling is refused.
        Assert.False(PresentationPackPath.TryResolve(root.FullName, "../" + root.Name + "-other.pdf", out _));
        // Only URLs on the local server resolve; the same path on another host does not.
        Assert.False(PresentationPackPath.TryResolveNavigation(root.FullName, Local, new Uri("https://example.com/docs/my%20leaflet.pdf"), out _));
    }
}

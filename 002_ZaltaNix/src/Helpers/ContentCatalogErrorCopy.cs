namespace ZaltaNix.Helpers;

/// <summary>Layout policy for content catalog load failures (full-page vs inline banner).</summary>
public static class ContentCatalogErrorCopy
{
    public enum Layout
    {
        None,
        FullPage,
        InlineBanner,
    }

    /// <param name="hasError">Load failed.</param>
    /// <param name="hasCachedLibrary">Catalog tiles are already on screen (cache or prior success).</param>
    public static Layout Resolve(bool hasError, bool hasCachedLibrary)
    {
        // Cached tiles stay visible with a banner; only an empty screen gets the full-page error.
        if (!hasError)
            return Layout.None;
        return hasCachedLibrary ? Layout.InlineBanner : Layout.FullPage;
    }
}

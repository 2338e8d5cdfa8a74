/*
 * Converts 0-based stored page indices to 1-based display pages and back, both floored at the
 * first page.
 */
namespace ZaltaNix.Helpers;

public static class UserPdfBookmarkPages
{
    /// <summary>User-facing page index (1-based).</summary>
    public static int ToDisplayPage(int pageIndex) => Math.Max(1, pageIndex + 1);

    /// <summary>Storage page index (0-based).</summary>
    public static int ToPageIndex(int displayPage) => Math.Max(0, displayPage - 1);

    /// <summary>
    /// Example: page 12 of a 5-page document gives 5; a page count of 0 gives 1.
    /// </summary>
    public static int ToViewerPage(int storedDisplayPage, int pageCount) =>
        Math.Clamp(storedDisplayPage, 1, Math.Max(1, pageCount));
}

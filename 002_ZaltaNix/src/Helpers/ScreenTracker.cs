namespace ZaltaNix.Helpers;

/// <summary>
/// Current "screen" for structured log enrichment — page TYPE name because
/// ContentRenderer recycles pages via the DI container, so GetType() is stable across the
/// app lifetime while the instance changes on every navigate.
/// </summary>
public static class ScreenTracker
{
    /// <summary>
    /// "unknown" until the first SetScreen; the value is process-wide and last write wins.
    /// </summary>
    public static string CurrentScreen { get; private set; } = "unknown";
    public static void SetScreen(string screen) => CurrentScreen = screen;
}

namespace ZaltaNix.ViewModels;

/// <summary>
/// Zero-based current page clamp for the viewer toolbar.
/// </summary>
public static class PresentationViewerPageBounds
{
    public static int Clamp(int currentPage0, int totalPages)
    {
        // An empty or unknown page count always gives page 0, so the upper bound is never -1.
        if (totalPages <= 0)
            return 0;
        return Math.Clamp(currentPage0, 0, totalPages - 1);
    }

    /// <summary>Returns a new zero-based page after applying <paramref name="delta"/>, or null when not allowed at bounds.</summary>
    public static int? TryStep(int currentPage0, int totalPages, int delta)
    {
        if (delta == 0)
            return null;

        // The target is clamped first; a step that would go past either end and leaves the page as
        // it was returns null.
        var next = Clamp(currentPage0 + delta, totalPages);
        return next != currentPage0 ? next : null;
    }

    /// <summary>True when a step back lands on another page (the same test as TryStep).</summary>
    public static bool CanGoPrevious(int currentPage0, int totalPages) => TryStep(currentPage0, totalPages, -1) is not null;

    public static bool CanGoNext(int currentPage0, int totalPages) => TryStep(currentPage0, totalPages, 1) is not null;
}

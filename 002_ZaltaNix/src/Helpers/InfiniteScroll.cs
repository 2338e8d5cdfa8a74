using System;
using System.Windows.Controls;

namespace ZaltaNix.Helpers;

/// <summary>
/// Decides when a scrollable list has been scrolled within a threshold of its
/// end, which is how the app's infinite-scroll lists trigger their next-page fetch.
/// The caller supplies the threshold in the same units as
/// <see cref="ScrollChangedEventArgs"/>.
/// </summary>
public static class InfiniteScroll
{
    /// <summary>
    /// The default distance from the end, in pixels, at which the next page is requested.
    /// </summary>
    public const double DefaultThresholdPx = 40d;

    /// <summary>
    /// A wider threshold than <see cref="DefaultThresholdPx"/>, so the next page is
    /// requested earlier.
    /// </summary>
    public const double ContactsThresholdPx = 200d;

    /// <summary>
    /// Whether a scroll surface whose vertical extent is <paramref name="extentHeight"/>
    /// has been scrolled within <paramref name="thresholdPx"/> of the bottom.
    /// </summary>
    /// <remarks>
    /// A non-positive extent is treated as "no measured content" and never fires.
    /// </remarks>
    public static bool IsNearEnd(double verticalOffset, double viewportHeight, double extentHeight, double thresholdPx)
    {
        // Before layout the extent is 0, and 0 >= 0 - threshold would otherwise fire a fetch at
        // once.
        if (extentHeight <= 0d)
        {
            return false;
        }

        // Example: offset 560 + viewport 400 = 960 >= extent 1000 - threshold 40, so the list
        // counts as near its end.
        return verticalOffset + viewportHeight >= extentHeight - thresholdPx;
    }

    /// <summary>
    /// Convenience wrapper over the event args a scroll surface raises.
    /// </summary>
    public static bool IsNearEnd(ScrollChangedEventArgs e, double thresholdPx)
    {
        // Throws on null args here so the failure is not a NullReferenceException inside the
        // overload.
        ArgumentNullException.ThrowIfNull(e);

        return IsNearEnd(e.VerticalOffset, e.ViewportHeight, e.ExtentHeight, thresholdPx);
    }
}

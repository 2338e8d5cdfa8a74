using System.Windows;

namespace ZaltaNix.Views.Content.Viewer.Pdf;

/// <summary>
/// Stateful horizontal page gesture for the embedded PDF viewer. One press is
/// captured at a time and resolves on the matching release only.
/// </summary>
public sealed class PdfViewerPageGesture
{
    /// <summary>
    /// Minimum horizontal travel, in device-independent pixels, before a release counts as a page
    /// turn.
    /// </summary>
    public const double MinSwipeDistance = 80d;

    /// <summary>
    /// -1 means no contact is captured; it is only meaningful while _start has a value.
    /// </summary>
    private int _touchId = -1;
    private Point? _start;

    /// <summary>
    /// Returns the page delta for a horizontal swipe, or 0 when the gesture is
    /// ambiguous/too short.
    /// </summary>
    public static int PageDelta(double startX, double startY, double endX, double endY)
    {
        var dx = endX - startX;
        var dy = endY - startY;

        // Short moves are taps or jitter: a 79-pixel drag returns 0, an 80-pixel drag can turn.
        if (Math.Abs(dx) < MinSwipeDistance)
            return 0;

        // Ties go to "not horizontal": dx 100 with dy 100 returns 0, so diagonal scrolls never
        // page.
        if (Math.Abs(dx) <= Math.Abs(dy))
            return 0;

        // Right-to-left swipe (finger moves left) advances to the next page.
        return dx < 0 ? 1 : -1;
    }

    public void Cancel()
    {
        _start = null;
        _touchId = -1;
    }

    /// <summary>
    /// Starts a press. Enabled=false, or a press while another is pending,
    /// cancels instead.
    /// </summary>
    public void TouchDown(int touchId, Point position, bool enabled)
    {
        if (!enabled || _start.HasValue)
        {
            // Any extra contact cancels the pending capture; multi-finger
            // gestures never become page turns.
            Cancel();
            return;
        }
        _start = position;
        _touchId = touchId;
    }

    /// <summary>
    /// Resolves the pending press. Returns the page delta, or 0 when no press
    /// was pending or the release belongs to another contact.
    /// </summary>
    public int TouchUp(int touchId, Point position)
    {
        // A release from a different contact still clears the capture, so a stray finger cannot
        // leave a stale start behind.
        if (!_start.HasValue || touchId != _touchId)
        {
            Cancel();
            return 0;
        }
        var start = _start.Value;
        // Cleared before computing so every release, including this one, leaves the gesture idle
        // for the next press.
        Cancel();
        return PageDelta(start.X, start.Y, position.X, position.Y);
    }
}

using ZaltaNix.Models;

namespace ZaltaNix.Helpers;

/// <summary>
/// Pure rules for mapping a notification row to deep-link navigation (unit-tested without WPF).
/// </summary>
public static class NotificationActivation
{
    /// <summary>True when tapping the notification should open presentation content.</summary>
    public static bool ShouldOpenContent(AppNotificationData? notification) =>
        TryGetOpenPresentationId(notification, out _);

    public static bool TryGetOpenPresentationId(AppNotificationData? notification, out int presentationId)
    {
        // The out value is 0 on every false return.
        presentationId = 0;
        if (notification is null)
            return false;

        // Only these two categories lead to content; the comparison is exact and case-sensitive.
        if (notification.Category is not ("downloadFailed" or "presentationUpdated"))
            return false;

        // A missing, zero or negative id means there is nothing to open.
        if (notification.PresentationId is not { } id || id <= 0)
            return false;

        presentationId = id;
        return true;
    }
}

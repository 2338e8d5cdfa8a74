using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Controls;
using ZaltaNix.Helpers;

namespace ZaltaNix.Views.Congresses;

/// <summary>
/// Congresses-tab navigation that prefers pushing detail pages onto the tab's inner
/// <see cref="FeatureSplitView"/> stack — the back arrow then pops one level instead
/// of jumping the whole shell frame between tabs.
/// </summary>
internal static class CongressesSplitNavigation
{
    /// <summary>
    /// Returns the nearest FeatureSplitView ancestor of the element, or null when the element sits
    /// outside any split.
    /// </summary>
    public static FeatureSplitView? FindSplit(DependencyObject from) =>
        VisualTreeHelpers.FindVisualParent<FeatureSplitView>(from);

    /// <summary>
    /// Pushes a detail page when an enclosing split exists. Returns false when the
    /// caller should fall back to shell navigation.
    /// </summary>
    public static bool TryPush(DependencyObject from, Page page, string detail)
    {
        var split = FindSplit(from);
        if (split is null) return false;
        split.PushDetail(page, detail);
        return true;
    }

    /// <summary>Pops the detail stack when available. Returns false at root.</summary>
    public static bool TryGoBack(DependencyObject from) =>
        FindSplit(from)?.TryGoBack() == true;

    /// <summary>
    /// Pops one level and then reloads the list page if that is what became visible. Returns false
    /// at root or outside a split, and no refresh happens then.
    /// </summary>
    public static bool TryGoBackAndRefreshList(DependencyObject from)
    {
        var split = FindSplit(from);
        // Refresh the list so its rows reflect changes made on the popped page; back navigation
        // is asynchronous, so the shown page is known only once it completes.
        return split is not null && split.TryGoBack(page =>
        {
            if (page is AttendeeListPage list)
                _ = list.ViewModel.LoadAttendeesAsync();
        });
    }

    /// <summary>
    /// Replaces the topmost pushed page with a new one — closes and immediately
    /// reopens the scanner after a successful badge save, for next-attendee
    /// scanning.
    /// </summary>
    public static bool TryReplacePushed(DependencyObject from, Page page, string detail)
    {
        var split = FindSplit(from);
        if (split is null) return false;
        // The result is ignored: at root nothing is popped, and the push still goes ahead, so the
        // stack grows by one instead of being swapped.
        split.TryGoBack();
        split.PushDetail(page, detail);
        return true;
    }

    /// <summary>
    /// Always pushes when inside a split, otherwise falls back to shell
    /// navigation. Used where the fallback is itself acceptable (e.g. opening
    /// the Congresses tab when not already inside it).
    /// </summary>
    public static void PushOrNavigate(DependencyObject from, Page page, string detail)
    {
        if (TryPush(from, page, detail)) return;
        // Only reached when no enclosing split exists.
        ShellNavigation.NavigateTo(from, page, detail);
    }
}

/*
 * Hides any menu section header that has no visible navigation item under it.
 * CollapseEmptySections turns the WPF menu list into three index-based delegates: one reads an
 * entry's kind, one reads its current visibility and one sets it. It passes them to Apply, which
 * walks the list and shows or collapses each header based on the entries after it, up to the next
 * header. Only header visibility is written. Item visibility is read and never changed, so this
 * must run after item visibility has been set.
 */
using System.Collections;
using System.Windows;
using Wpf.Ui.Controls;
using UiNavigationViewItemHeader = Wpf.Ui.Controls.NavigationViewItemHeader;
using UiNavigationViewItem = Wpf.Ui.Controls.NavigationViewItem;

namespace ZaltaNix.Helpers;

/// <summary>
/// WPF-UI's <see cref="NavigationView"/> renders section header text (e.g. "Offline") even
/// when no child items are visible. Hide the header until at least one nav item follows it.
/// </summary>
public static class NavigationViewSectionHeaders
{
    public static void CollapseEmptySections(IList menuItems)
    {
        ArgumentNullException.ThrowIfNull(menuItems);

        Apply(
            menuItems.Count,
            i =>
            {
                // Anything that is neither a header nor a nav item, such as a separator, is Other.
                // Other entries never make a section visible, and they do not end a section
                // either.
                var item = menuItems[i];
                return item switch
                {
                    UiNavigationViewItemHeader => MenuKind.Header,
                    UiNavigationViewItem => MenuKind.NavItem,
                    _ => MenuKind.Other,
                };
            },
            i => (menuItems[i] as UIElement)?.Visibility ?? Visibility.Collapsed,
            (i, visibility) =>
            {
                if (menuItems[i] is UIElement element)
                    element.Visibility = visibility;
            });
    }

    /// <summary>Unit-testable core (no WPF visual tree).</summary>
    public static void Apply(
        int count,
        Func<int, MenuKind> kindAt,
        Func<int, Visibility> visibilityAt,
        Action<int, Visibility> setVisibility)
    {
        ArgumentNullException.ThrowIfNull(kindAt);
        ArgumentNullException.ThrowIfNull(visibilityAt);
        ArgumentNullException.ThrowIfNull(setVisibility);
        if (count < 0)
            throw new ArgumentOutOfRangeException(nameof(count));

        for (var i = 0; i < count; i++)
        {
            if (kindAt(i) != MenuKind.Header)
                continue;

            var hasVisibleChild = false;
            // Scans forward from the header until the next header or the end of the list. Example:
            // [Header A, Item Collapsed, Other, Item Visible, Header B, Item Collapsed] leaves A
            // Visible (the scan stops at index 3) and collapses B. A header that is the last entry
            // has nothing after it and is collapsed.
            for (var j = i + 1; j < count; j++)
            {
                var kind = kindAt(j);
                if (kind == MenuKind.Header)
                    break;
                // Only Visibility.Visible counts. An item that is Hidden leaves its header
                // collapsed, the same as a Collapsed item.
                if (kind == MenuKind.NavItem && visibilityAt(j) == Visibility.Visible)
                {
                    hasVisibleChild = true;
                    break;
                }
            }

            setVisibility(
                i,
                hasVisibleChild ? Visibility.Visible : Visibility.Collapsed);
        }
    }

    public enum MenuKind
    {
        Other,
        Header,
        NavItem,
    }
}

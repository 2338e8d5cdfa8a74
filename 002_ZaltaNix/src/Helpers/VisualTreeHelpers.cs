/*
 * Searches WPF visual and logical trees and returns null when nothing matches. FindVisualParent
 * walks up and returns the nearest ancestor of type T, never the start element. FindVisualChild
 * searches depth-first, testing root itself first and children in index order. FindLogicalChild
 * searches depth-first over logical children and then a ContentControl's Content, with a set of
 * visited nodes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ZaltaNix.Helpers;

public static class VisualTreeHelpers
{
    public static T? FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
    {
        var parentObject = VisualTreeHelper.GetParent(child);
        if (parentObject is null)
            return null;

        if (parentObject is T parent)
            return parent;

        return FindVisualParent<T>(parentObject);
    }

    /// <summary>
    /// Returns true when <paramref name="source"/> lies inside a <see cref="ListViewItem"/>
    /// before escaping into a <see cref="ScrollBar"/>.
    /// </summary>
    public static bool IsListViewItemClick(DependencyObject? source)
    {
        // Walks upward and stops at whichever of ListViewItem or ScrollBar is met first, so the
        // nearer one decides the result.
        while (source is not null)
        {
            if (source is ListViewItem)
                return true;
            if (source is ScrollBar)
                return false;

            source = VisualTreeHelper.GetParent(source);
        }

        return false;
    }

    public static T? FindVisualChild<T>(DependencyObject root) where T : DependencyObject
    {
        // Pre-order search, so the first match in index order wins, even over a match nested
        // deeper in an earlier child.
        if (root is T match)
            return match;

        var count = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = FindVisualChild<T>(VisualTreeHelper.GetChild(root, i));
            if (child is not null)
                return child;
        }

        return null;
    }

    /// <summary>
    /// Resolve a control through WPF logical children (where <c>FindName</c> does not traverse,
    /// e.g. <see cref="ContentControl"/> hosting a <c>UserControl</c>).
    /// </summary>
    public static T? FindLogicalChild<T>(DependencyObject root) where T : DependencyObject
    {
        ArgumentNullException.ThrowIfNull(root);
        return FindLogicalChildCore<T>(root, []);
    }

    private static T? FindLogicalChildCore<T>(DependencyObject root, HashSet<DependencyObject> seen)
        where T : DependencyObject
    {
        // A ContentControl's Content may also be one of its logical children, so a node can be
        // reached twice. The set stops it from being searched again and guards against cycles.
        if (!seen.Add(root))
            return null;

        if (root is T match)
            return match;

        foreach (var child in LogicalTreeHelper.GetChildren(root))
        {
            if (child is not DependencyObject dependencyChild)
                continue;

            var found = FindLogicalChildCore<T>(dependencyChild, seen);
            if (found is not null)
                return found;
        }

        // Content is searched after the logical children, which reaches content that does not
        // appear among the logical children.
        if (root is ContentControl { Content: DependencyObject content })
            return FindLogicalChildCore<T>(content, seen);

        return null;
    }
}

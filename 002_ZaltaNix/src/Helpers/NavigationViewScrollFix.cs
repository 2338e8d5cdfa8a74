using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace ZaltaNix.Helpers;

/// <summary>
/// WPF-UI's NavigationView already hosts every page's <see cref="System.Windows.Controls.Page"/>
/// inside a scrolling ScrollViewer via its ContentPresenter
/// template, so wrapping a second explicit <c>&lt;ScrollViewer&gt;</c> INSIDE each page's XAML
/// produces a nested ScrollViewer-in-ScrollViewer. The outer one then clips the inner one to a
/// fixed viewport height, leaving the inner ScrollViewer's own scrollbar stranded around the
/// middle of the window with the rest of the page cut off below.
/// </summary>
/// <remarks>
/// Call <see cref="Apply"/> from the shell's <c>NavigationView.Navigated</c> handler. It makes
/// the outer "dynamic" ScrollViewer pass-through (so the inner explicit one owns scrolling) and
/// gives the Page <c>CanContentScroll = false</c> so its own mouse-wheel events propagate to the
/// explicit ScrollViewer running content-relative (pixel) scrolling.
/// </remarks>
public static class NavigationViewScrollFix
{
    public static void Apply(NavigationView navView, object page)
    {
        // Turns off item-based scrolling so the page's own ScrollViewer scrolls by pixels.
        if (page is Page wpfPage)
            ScrollViewer.SetCanContentScroll(wpfPage, false);

        var presenter = ShellNavigation.GetContentPresenter(navView);
        // Turning off the presenter's dynamic ScrollViewer leaves the page's ScrollViewer as the
        // only one that scrolls; does nothing when no presenter is found.
        presenter?.SetValue(NavigationViewContentPresenter.IsDynamicScrollViewerEnabledProperty, false);
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Wpf.Ui.Controls;

namespace ZaltaNix.Helpers;

/// <summary>
/// Safe in-shell navigation for WPF-UI NavigationView + per-page Frames (MainWindow content).
/// Prefer page.NavigationService when the visible page is a Frame content; otherwise resolve
/// the correct host for the stale reference (nested Frames vs NavigationView content presenter).
/// </summary>
public static class ShellNavigation
{
    /// <summary>Navigate from a visible page or any control that may be under one.</summary>
    public static bool NavigateTo(DependencyObject? from, Page page, string? detail = null)
    {
        ArgumentNullException.ThrowIfNull(page);

        // Logging happens only after navigation succeeds; the NavigationView overload below logs
        // before trying.
        if (TryNavigate(from, page))
        {
            Logging.NavigationLog.To(page.GetType(), detail);
            return true;
        }

        return false;
    }

    public static bool NavigateTo(NavigationView? navView, Page page, string? detail = null)
    {
        ArgumentNullException.ThrowIfNull(page);

        if (navView is null)
        {
            return false;
        }

        Logging.NavigationLog.To(page.GetType(), detail);
        return NavigateNavView(navView, page);
    }

    public static bool TryGoBack(DependencyObject? from, string fromScreen) =>
        Logging.NavigationLog.TryGoBack(ResolveNavigationService(from), fromScreen);

    public static bool TryGoBackOrNavigate(
        DependencyObject? from,
        string fromScreen,
        Page fallback,
        string? fallbackDetail = null)
    {
        ArgumentNullException.ThrowIfNull(fallback);

        if (TryGoBack(from, fromScreen))
        {
            return true;
        }

        return NavigateTo(from, fallback, fallbackDetail);
    }

    public static async Task TryGoBackOrNavigateAsync(
        DependencyObject? from,
        string fromScreen,
        Func<Task<Page>> fallbackFactory,
        string? fallbackDetail = null)
    {
        ArgumentNullException.ThrowIfNull(fallbackFactory);

        if (TryGoBack(from, fromScreen))
        {
            return;
        }

        // ConfigureAwait(true) keeps the continuation on the UI thread, which WPF navigation
        // needs.
        var fallback = await fallbackFactory().ConfigureAwait(true);
        NavigateTo(from, fallback, fallbackDetail);
    }

    /// <summary>
    /// Best-effort NavigationService for the host that owns <paramref name="from"/>.
    /// </summary>
    public static NavigationService? ResolveNavigationService(DependencyObject? from)
    {
        var page = from as Page;
        // A page hosted in a Frame answers directly; otherwise the nearest Frame above the control
        // is used.
        if (page?.NavigationService is { } direct)
        {
            return direct;
        }

        if (from is null)
        {
            return null;
        }

        return VisualTreeHelpers.FindVisualParent<Frame>(from)?.NavigationService;
    }

    public static bool TryResolveHost(
        DependencyObject? from,
        out Frame? frame,
        out NavigationView? navView)
    {
        frame = null;
        navView = null;
        if (from is null)
        {
            return false;
        }

        frame = VisualTreeHelpers.FindVisualParent<Frame>(from);
        navView = VisualTreeHelpers.FindVisualParent<NavigationView>(from);
        // A Frame found above the control takes precedence over a NavigationView in TryNavigate.
        if (frame is not null || navView is not null)
        {
            return true;
        }

        // Send Email confirm lives on winSimple; from is usually the opener NavigationView.
        navView = VisualTreeHelpers.FindVisualChild<NavigationView>(from)
            ?? VisualTreeHelpers.FindLogicalChild<NavigationView>(from);
        frame = null;
        return navView is not null;
    }

    public static NavigationViewContentPresenter? GetContentPresenter(NavigationView? navView)
    {
        if (navView is null)
        {
            return null;
        }

        return VisualTreeHelpers.FindVisualChild<NavigationViewContentPresenter>(navView);
    }

    /// <summary>The NavigationView's current visible page (for re-entrant nav guards).</summary>
    public static object? GetVisiblePage(NavigationView? navView) =>
        GetContentPresenter(navView)?.Content;

    private static bool TryNavigate(DependencyObject? from, Page page)
    {
        // preserve old behavior when `from` IS the visible Page (native stack).
        if (from is Page host && host.NavigationService is { } direct)
        {
            direct.Navigate(page);
            return true;
        }

        if (!TryResolveHost(from, out var frame, out var navView))
        {
            return false;
        }

        if (frame is not null)
        {
            return NavigateFrame(frame, page);
        }

        return navView is not null && NavigateNavView(navView, page);
    }

    private static bool NavigateNavView(NavigationView navView, Page page)
    {
        var presenter = GetContentPresenter(navView);
        if (presenter is not null)
        {
            // The content presenter is a Frame, so it takes the same Navigate path as other
            // Frames.
            return NavigateFrame(presenter, page);
        }

        // Last resort: surfaces content through the WPF-UI container path instead of plain Frame API.
        return navView.ReplaceContent(page, null);
    }

    private static bool NavigateFrame(Frame frame, Page page)
    {
        // A frame with no NavigationService yet falls back to Frame.Navigate.
        if (frame.NavigationService is not null)
        {
            frame.NavigationService.Navigate(page);
        }
        else
        {
            frame.Navigate(page);
        }

        // Returns true once Navigate is called; it does not report whether navigation later
        // completed or was cancelled.
        return true;
    }
}

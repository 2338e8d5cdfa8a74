using System.Windows;
using System.Windows.Controls;

namespace ZaltaNix.Helpers;

/// <summary>
/// Ensures each ZaltaNix page has a readable default foreground. In WPF, <see cref="Control.Foreground"/>
/// is not inherited from <c>Window.Foreground</c> for property resolution, so a window-only brush can
/// leave page text black on a dark surface.
/// </summary>
public static class PageForegroundFix
{
    private const string PrimaryForegroundResourceKey = "TextFillColorPrimaryBrush";

    private static bool _hooked;

    /// <summary>
    /// Registers a global <see cref="Page"/> <c>Loaded</c> handler so every page missing a local
    /// <see cref="Control.Foreground"/> inherits the theme primary text brush. Idempotent; safe to call from
    /// <see cref="MainWindow"/> construction.
    /// </summary>
    public static void EnsureHooked()
    {
        // The flag is not locked, so this is meant to be called from the UI thread.
        if (_hooked)
            return;
        // The class handler fires for Loaded on every Page, including pages created after this
        // call.
        EventManager.RegisterClassHandler(
            typeof(Page),
            FrameworkElement.LoadedEvent,
            new RoutedEventHandler(OnAnyPageLoaded));
        _hooked = true;
    }

    /// <summary>Applies primary text brush when the page does not set a local foreground.</summary>
    public static void Apply(Page page)
    {
        ArgumentNullException.ThrowIfNull(page);

        // A foreground set in XAML or code is left alone; only pages with no local value get the
        // theme brush.
        if (page.ReadLocalValue(Page.ForegroundProperty) != DependencyProperty.UnsetValue)
            return;

        // A resource reference, not a copied brush, so the text follows theme changes.
        page.SetResourceReference(Page.ForegroundProperty, PrimaryForegroundResourceKey);
    }

    private static void OnAnyPageLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is Page page)
            Apply(page);
    }
}

using System.Windows;
using System.Windows.Media;

namespace ZaltaNix.Helpers;

// Recycle-safe bitmap caching for virtualised repeaters (gallery image buttons, carousel).
//
// WHY: WPF UIElement.CacheMode = BitmapCache gives a subtree a composition layer + a
// reusable render target, but plain CacheMode keeps the rendered bitmap of whatever the
// element showed before a row was recycled.
//
// HOW: CacheMode is reset on DataContextChanged — the signal raised on container
// recycle / ItemsControl.ItemsSource swap. The cache is cleared (null then BitmapCache)
// so a row's old bitmap is not reused.
//
// LIMIT:
//   - ONLY leaf, mostly-static content goes behind this.
//   - Do NOT use RenderAtScale > 1 — the enlarged back-buffer grows memory on recycled rows.
public static class RecycleSafeBitmapCache
{
    /// <summary>
    /// Defaults to false, so elements are untouched until this is set explicitly.
    /// </summary>
    public static readonly DependencyProperty EnabledProperty =
        DependencyProperty.RegisterAttached(
            "Enabled", typeof(bool), typeof(RecycleSafeBitmapCache),
            new PropertyMetadata(false, OnEnabledChanged));

    // One frozen instance shared by every attached element.
    private static readonly BitmapCache Cache = CreateCache();

    public static void SetEnabled(UIElement element, bool value) =>
        element.SetValue(EnabledProperty, value);

    public static bool GetEnabled(UIElement element) => (bool)element.GetValue(EnabledProperty);

    // Single point of truth for the cache's rendering contract.
    //   RenderAtScale = 1   no scale LARGER than 1 (see LIMIT above).
    //   EnableClearType off.
    //   SnapsToDevicePixels true — pixel-align the cached content.
    // Then Freeze, so the shared instance stays immutable.
    private static BitmapCache CreateCache()
    {
        // A frozen Freezable can be shared across threads and elements; one instance serves every
        // row.
        var cache = new BitmapCache
        {
            RenderAtScale = 1.0,
            EnableClearType = false,
            SnapsToDevicePixels = true
        };
        if (cache.CanFreeze) cache.Freeze();
        return cache;
    }

    private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Non-FrameworkElement targets are ignored because DataContextChanged lives on
        // FrameworkElement.
        if (d is not FrameworkElement element) return;

        // Detach any DataContext recompute before flipping, so disabling really goes away.
        element.DataContextChanged -= OnDataContextChanged;

        // The handler is removed first, so toggling true repeatedly still leaves exactly one
        // subscription.
        if ((bool)e.NewValue)
        {
            element.CacheMode = Cache;
            element.DataContextChanged += OnDataContextChanged;
        }
        else
        {
            // Disabling also clears CacheMode, even if it was set by something other than this
            // property.
            element.CacheMode = null;
        }
    }

    private static void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The null assignment in between is what makes the element drop its old render; setting
        // the same instance again would be no change.
        if (sender is not UIElement element) return;

        // Recycle detected: drop the old row's bitmap and start fresh so the recycled
        // row never shows the previous content.
        element.CacheMode = null;
        element.CacheMode = Cache;
    }
}

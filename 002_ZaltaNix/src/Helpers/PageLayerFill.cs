namespace ZaltaNix.Helpers;

using System.Windows.Controls;

/// <summary>
/// Page-level counterpart of WPF-UI's LayerAreaStyle implicit Border style, which hosted pages
/// cannot see because navigation isolates the implicit-style parent chain.
/// </summary>
public static class PageLayerFill
{
    /// <summary>
    /// The key is looked up by SetResourceReference at run time, so a theme switch re-resolves the
    /// brush without reapplying.
    /// </summary>
    private const string LayerFillResourceKey = "LayerFillColorDefaultBrush";

    /// <summary>
    /// Uses the host layer unless the page was deliberately assigned a background.
    /// </summary>
    /// <param name="page">The page whose fill is being restored. Must be non-null.</param>
    public static void Apply(Page page)
    {
        ArgumentNullException.ThrowIfNull(page);

        // A local value means the page set its own background; overwriting it would discard that
        // choice, so only an unset background gets the layer fill.
        if (page.ReadLocalValue(Page.BackgroundProperty) != System.Windows.DependencyProperty.UnsetValue)
        {
            return;
        }

        page.SetResourceReference(Page.BackgroundProperty, LayerFillResourceKey);
    }
}

/*
 * Picks a content-grid data template by the item's runtime type. Folder bands, section headers and
 * presentation cards each map to their own template property, and any other item falls back to the
 * base selector.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Helpers;

public sealed class ContentLibraryTemplateSelector : DataTemplateSelector
{
    public DataTemplate? FoldersTemplate { get; set; }
    public DataTemplate? HeaderTemplate { get; set; }
    public DataTemplate? CardTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object? item, DependencyObject container) =>
        item switch
        {
            ContentGridFoldersBand => FoldersTemplate,
            ContentGridSectionHeader => HeaderTemplate,
            PresentationCardViewModel => CardTemplate,
            _ => base.SelectTemplate(item, container),
        };
}

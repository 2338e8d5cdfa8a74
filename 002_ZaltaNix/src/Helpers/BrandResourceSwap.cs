/*
 * Keeps one brand theme dictionary in a merged-dictionary collection and switches it between the
 * light and dark packs. Apply returns early when the current dictionary already has the target
 * source. Otherwise it replaces the current dictionary at its index, or else the first
 * brand-sourced entry it finds, or else appends a new one. ReplaceOrReuse writes into the same
 * slot, so the order of the other dictionaries is kept.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Wpf.Ui.Appearance;

namespace ZaltaNix.Helpers;

/// <summary>
/// Swaps the merged brand resource dictionary in place (no Clear()) so Wpf.Ui keeps its own themes intact.
/// </summary>
public static class BrandResourceSwap
{
    public const string LightPack = "pack://application:,,,/Themes/Brand.Light.xaml";
    public const string DarkPack = "pack://application:,,,/Themes/Brand.Dark.xaml";

    public static Uri UriFor(ApplicationTheme theme) =>
        new(theme == ApplicationTheme.Dark ? DarkPack : LightPack, UriKind.Absolute);

    /// <summary>
    /// Matches on the file name anywhere in the source, ignoring case, so both relative and pack
    /// URIs count.
    /// </summary>
    public static bool IsBrandSource(string? source) =>
        !string.IsNullOrEmpty(source)
        && (source.Contains("Brand.Light.xaml", StringComparison.OrdinalIgnoreCase)
            || source.Contains("Brand.Dark.xaml", StringComparison.OrdinalIgnoreCase));

    public static ResourceDictionary Apply(
        Collection<ResourceDictionary> merged,
        Uri uri,
        ResourceDictionary? current,
        Func<Uri, ResourceDictionary>? create = null)
    {
        ArgumentNullException.ThrowIfNull(merged);
        ArgumentNullException.ThrowIfNull(uri);

        create ??= u => new ResourceDictionary { Source = u };

        // Sources are compared as original strings, ignoring case.
        if (SourceEquals(current?.Source, uri))
            return current!;

        if (current is not null)
        {
            var index = merged.IndexOf(current);
            if (index >= 0)
                return ReplaceOrReuse(merged, index, uri, current, create);
        }

        // Runs when current is null or no longer in the collection. Only the first brand entry is
        // replaced; any later ones are left as they are.
        for (var i = 0; i < merged.Count; i++)
        {
            var source = merged[i].Source?.OriginalString ?? "";
            if (!IsBrandSource(source))
                continue;

            if (string.Equals(source, uri.OriginalString, StringComparison.OrdinalIgnoreCase))
                return merged[i];

            return ReplaceOrReuse(merged, i, uri, merged[i], create);
        }

        var added = create(uri);
        merged.Add(added);
        return added;
    }

    private static ResourceDictionary ReplaceOrReuse(
        Collection<ResourceDictionary> merged,
        int index,
        Uri uri,
        ResourceDictionary current,
        Func<Uri, ResourceDictionary> create)
    {
        var replacement = create(uri);
        // If the factory hands back the same instance, the collection is not written to.
        if (ReferenceEquals(replacement, current))
            return current;

        merged[index] = replacement;
        return replacement;
    }

    private static bool SourceEquals(Uri? left, Uri right) =>
        left is not null
        && string.Equals(left.OriginalString, right.OriginalString, StringComparison.OrdinalIgnoreCase);
}

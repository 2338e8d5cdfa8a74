using System.Globalization;
using System.Windows.Data;
using Wpf.Ui.Controls;

namespace ZaltaNix.Helpers;

/// <summary>
/// Headings of level 1 and 2 render as Subtitle, deeper headings as BodyStrong, everything else as
/// Body.
/// </summary>
public sealed class HaystackMarkdownTypographyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Order matters: the level test must run before the general heading case or every heading
        // would be BodyStrong.
        if (value is HaystackMarkdownBlock { Kind: HaystackMarkdownKind.Heading, Level: <= 2 })
            return FontTypography.Subtitle;

        if (value is HaystackMarkdownBlock { Kind: HaystackMarkdownKind.Heading })
            return FontTypography.BodyStrong;

        return FontTypography.Body;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

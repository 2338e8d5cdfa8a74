using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ZaltaNix.Helpers;

/// <summary>
/// Colours follow the same labels as the relevance icon; each theme brush has a fixed fallback when
/// the resource is missing.
/// </summary>
public sealed class HaystackRelevanceBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var text = value as string;
        if (string.Equals(text, "direct", StringComparison.OrdinalIgnoreCase))
            return ResourceBrush.Get("SystemFillColorSuccessBrush", Brushes.SeaGreen);

        if (string.Equals(text, "supporting", StringComparison.OrdinalIgnoreCase))
            return ResourceBrush.Get("SystemAccentColorBrush", Brushes.SteelBlue);

        if (string.Equals(text, "tangential", StringComparison.OrdinalIgnoreCase))
            return ResourceBrush.Get("SystemFillColorCautionBrush", Brushes.DarkOrange);

        // Null or unrecognised relevance gets the tertiary text brush, so it stays muted.
        return ResourceBrush.Get("TextFillColorTertiaryBrush", Brushes.Gray);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

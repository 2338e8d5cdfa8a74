using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ZaltaNix.Helpers;

/// <summary>
/// Unlike the relevance converters, this match is case-sensitive: "high" falls through to the
/// neutral brush.
/// </summary>
public sealed class HaystackConfidenceBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => (value as string) switch
        {
            "High" => ResourceBrush.Get("SystemFillColorSuccessBrush", Brushes.SeaGreen),
            "Medium" => ResourceBrush.Get("SystemFillColorCautionBrush", Brushes.DarkOrange),
            "Low" => ResourceBrush.Get("SystemFillColorCriticalBrush", Brushes.IndianRed),
            _ => ResourceBrush.Get("ControlFillColorSecondaryBrush", Brushes.Gray)
        };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

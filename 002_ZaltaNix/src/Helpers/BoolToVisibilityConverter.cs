using System.Windows;
using System.Windows.Data;

namespace ZaltaNix.Helpers;

public sealed class BoolToVisibilityConverter : IValueConverter
{
    /// <summary>Visibility for true; set it to Collapsed (and FalseValue to Visible) to invert.</summary>
    public Visibility TrueValue { get; set; } = Visibility.Visible;

    public Visibility FalseValue { get; set; } = Visibility.Collapsed;

    /// <summary>
    /// Only a boxed true gives TrueValue; null and non-bool values give FalseValue.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
        value is bool b && b ? TrueValue : FalseValue;

    /// <summary>
    /// Any visibility other than TrueValue converts back to false.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
        value is Visibility v && v == TrueValue;
}

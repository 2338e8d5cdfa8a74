/*
 * Shows an element only for a non-null value whose ToString text has a non-whitespace character,
 * so null, "" and "  " all collapse it. ConvertBack throws.
 */
using System.Windows;
using System.Windows.Data;

namespace ZaltaNix.Helpers;

public sealed class NullToVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
        value is not null && !string.IsNullOrWhiteSpace(value.ToString())
            ? Visibility.Visible
            : Visibility.Collapsed;

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
        throw new NotSupportedException();
}

/*
 * Shows an element when the bound region string matches the string parameter, compared ordinally.
 * A parameter starting with "not" inverts the test against the rest of the parameter.
 */
using System.Windows;
using System.Windows.Data;

namespace ZaltaNix.Helpers;

public sealed class RegionToVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value is not string current || parameter is not string target)
            return Visibility.Collapsed;

        // For example, the parameter "notEU" shows the element for "US" and hides it for "EU".
        if (target.StartsWith("not", StringComparison.Ordinal))
            return current != target[3..] ? Visibility.Visible : Visibility.Collapsed;

        return current == target ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
        throw new NotSupportedException();
}

using System.Globalization;
using System.Windows.Data;
using Wpf.Ui.Controls;

namespace ZaltaNix.Helpers;

/// <summary>
/// Only ratings 1 and 5 light a thumb; any other value, including non-int, shows no state.
/// </summary>
public sealed class HaystackRatingToThumbRateConverter : IValueConverter
{
    /// <summary>
    /// Every value other than an int gives None, so a boxed long or string shows as unrated.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not int rating)
            return ThumbRateState.None;

        return rating switch
        {
            1 => ThumbRateState.Disliked,
            5 => ThumbRateState.Liked,
            _ => ThumbRateState.None
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

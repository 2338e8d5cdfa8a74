using System.Globalization;
using System.Windows.Data;

namespace ZaltaNix.Helpers;

/// <summary>
/// Shows a stored timestamp in the user's local time. Stored values are UTC; SQLite hands them back
/// with an unspecified kind, so those are read as UTC too. Anything that is not a date passes through.
/// </summary>
public sealed class AppLocalTimeConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        DateTime { Kind: DateTimeKind.Local } local => local,
        DateTime dt => DateTime.SpecifyKind(dt, DateTimeKind.Utc).ToLocalTime(),
        DateTimeOffset dto => dto.LocalDateTime,
        _ => value,
    };

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

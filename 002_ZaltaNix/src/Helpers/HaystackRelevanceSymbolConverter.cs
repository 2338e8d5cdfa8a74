using System.Globalization;
using System.Windows.Data;
using Wpf.Ui.Controls;

namespace ZaltaNix.Helpers;

/// <summary>
/// Maps relevance labels to icons ignoring case; null or unknown labels fall back to
/// ShieldQuestion24.
/// </summary>
public sealed class HaystackRelevanceSymbolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var text = value as string;
        if (string.Equals(text, "direct", StringComparison.OrdinalIgnoreCase))
            return SymbolRegular.ShieldCheckmark24;

        if (string.Equals(text, "supporting", StringComparison.OrdinalIgnoreCase))
            return SymbolRegular.SparkleMultiple24;

        if (string.Equals(text, "tangential", StringComparison.OrdinalIgnoreCase))
            return SymbolRegular.QuestionCircle24;

        return SymbolRegular.ShieldQuestion24;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

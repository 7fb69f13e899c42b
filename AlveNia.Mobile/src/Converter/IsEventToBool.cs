/*
 * Returns true for every entry that is not a command, including null and non-string values; it is
 * the inverse of IsCommandToBool.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class IsEventToBool : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return !IsCommandToBool.IsCommand(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/*
 * Negates a bound boolean; null or any non-bool value counts as false and so yields true.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class BooleanInverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is not true;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

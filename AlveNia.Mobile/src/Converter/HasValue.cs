/*
 * Reports whether the bound value is non-null; an empty string or a zero still counts as a value.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class HasValue : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value != null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

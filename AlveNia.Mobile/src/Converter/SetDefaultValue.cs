/*
 * Passes the bound value through unless it is null; an empty string is kept and not replaced by
 * the parameter.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class SetDefaultValue : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The parameter stands in for a missing value.
        return value ?? parameter;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/*
 * One-way binding converter that yields true only when the bound value is a byte equal to 1.
 */
using System;
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class IsFailedStateConverter:IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A value that is not a byte becomes null here, and null compared with 1 gives false.
        byte? state = value as byte?;
        return state == 1;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

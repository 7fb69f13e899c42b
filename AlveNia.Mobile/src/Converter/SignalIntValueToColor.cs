/*
 * One-way binding converter that colours a byte reading green above 5, orange-red from 0 to 5, and
 * gray when it is null or not a byte.
 */
using System;
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class SignalIntValueToColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        byte? number = value as byte?;
        if (number != null)
        {
            // A reading of 5 is orange-red and 6 is green, the same cutoff SignalIntToString uses
            // for its half icon.
            return number > 5
                ? Colors.Green
                : Colors.OrangeRed;
        }

        return Colors.Gray;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

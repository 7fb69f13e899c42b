/*
 * Colors a battery level: green above 50, orange from 21 to 50, orange-red at 20 or below, and
 * gray when the value is null or not a byte.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class BatteryLevelToColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (value as byte?) switch
        {
            null => Colors.Gray,
            > 50 => Colors.Green,
            > 20 => Colors.Orange,
            _ => Colors.OrangeRed,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/*
 * Makes text bold for a true value, and plain for false, null or any non-bool value.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class DeviceChangedFont : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? FontAttributes.Bold : FontAttributes.None;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

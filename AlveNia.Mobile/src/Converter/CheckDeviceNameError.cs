using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class CheckDeviceNameError : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The name rule of the device settings: at least 3 characters.
        return value is not string name || name.Trim().Length < 3;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

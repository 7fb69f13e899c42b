/*
 * Colors a device reference light gray when ScanDeviceViewModel.IsInRange accepts its text, and
 * red otherwise, including when the value is null.
 */
using System.Globalization;
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Converter;

public class IsValidDeviceColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value != null && ScanDeviceViewModel.IsInRange(value.ToString()) ? Colors.LightGray : Colors.Red;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

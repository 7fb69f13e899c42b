using System.Globalization;
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Converter;

/// <summary>
/// A device reference in the range the scan page accepts.
/// </summary>
public class IsValidDevice : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value != null && ScanDeviceViewModel.IsInRange(value.ToString());
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

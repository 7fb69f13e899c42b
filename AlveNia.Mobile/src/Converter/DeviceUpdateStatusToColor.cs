/*
 * Colors an update status: lime green when synced, orange for the four pending states, orange-red
 * when not connected, and gray otherwise. DeviceUpdateStatusToIcon groups the same pending states.
 */
using System.Globalization;
using AlveNia.Mobile.Model;

namespace AlveNia.Mobile.Converter;

public class DeviceUpdateStatusToColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            UpdateStatuses.Synced => Colors.LimeGreen,
            UpdateStatuses.Modified or UpdateStatuses.UnSaved or UpdateStatuses.UnSynced or UpdateStatuses.Outdated => Colors.Orange,
            UpdateStatuses.NotConnected => Colors.OrangeRed,
            _ => Colors.Gray,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

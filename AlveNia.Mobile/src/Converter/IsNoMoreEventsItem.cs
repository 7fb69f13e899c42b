using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class IsNoMoreEventsItem : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The row HistoryViewModel adds when there are no older events.
        return value is "No_Event";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class EventHorizontalDirection : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Like a chat: the user's commands on the right, the system's events on the left.
        return IsCommandToBool.IsCommand(value) ? LayoutOptions.End : LayoutOptions.Start;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

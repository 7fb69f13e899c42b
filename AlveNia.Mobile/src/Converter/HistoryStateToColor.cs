/*
 * Colors a history event by matching "Error" and "Warning" exactly and case-sensitively; any other
 * level, or null, is gray.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class HistoryStateToColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Input: the event's Level.
        return (value as string) switch
        {
            "Error" => Colors.OrangeRed,
            "Warning" => Colors.Orange,
            _ => Colors.Gray,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

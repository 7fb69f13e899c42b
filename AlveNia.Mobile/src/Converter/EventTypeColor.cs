/*
 * Fills command events and all other entries with two different colors chosen by
 * IsCommandToBool.IsCommand; MessageBoxTailColor returns the same pair.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class EventTypeColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return IsCommandToBool.IsCommand(value) ? Color.FromArgb("#B8D8C8") : Color.FromArgb("#C8C8C8");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

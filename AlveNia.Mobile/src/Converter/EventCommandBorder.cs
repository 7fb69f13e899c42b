/*
 * Gives command events a colored border and every other entry, including null, a transparent one,
 * as decided by IsCommandToBool.IsCommand.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class EventCommandBorder : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return IsCommandToBool.IsCommand(value) ? Color.FromArgb("#4CAF50") : Colors.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/*
 * Maps a byte valve state to a color: 1 or 3 give white, 2 or 4 give #007fff, and null, 0 or any
 * other value give orange red.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class ValveStateToColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var state = value as byte?;

        return state switch
        {
            1 or 3 => Colors.White,
            2 or 4 => Color.FromArgb("#007fff"),
            _ => Colors.OrangeRed,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

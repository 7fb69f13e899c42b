/*
 * Chooses a glyph with the same case-sensitive level matching as HistoryStateToColor, so a level
 * such as "error" gets the info glyph and a gray color.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class HistoryStateToIcon : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Input: the event's Level. Material glyphs: error, warning, info.
        return (value as string) switch
        {
            "Error" => "\ue000",
            "Warning" => "\ue002",
            _ => "\ue88e",
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

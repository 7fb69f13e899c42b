/*
 * Colors a status glyph string: one glyph gives lime green, another orange, and anything else,
 * including null or a non-string, orange red. ConvertBack throws.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class UpdateStateToColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var glyph = value as string;

        return glyph switch
        {
            "\uE86C" => Colors.LimeGreen,
            "\uE923" => Colors.Orange,
            _ => Colors.OrangeRed,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

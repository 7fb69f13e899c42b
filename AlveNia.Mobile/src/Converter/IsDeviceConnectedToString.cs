/*
 * Returns a glyph string for the connection flag: only true gives the link glyph, and false, null
 * or any other value gives link_off.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class IsDeviceConnectedToString : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Material glyphs: link, link_off.
        return value is true ? "\ue157" : "\ue16f";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

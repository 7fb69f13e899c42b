/*
 * Returns the first color only for a true value; false, null and non-bool values all get the
 * second.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class ButtonEnableToColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? Color.FromArgb("#40A578") : Color.FromArgb("#919191");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/*
 * Builds a Thickness whose only nonzero side is the left; a value that is not a boxed int, such as
 * a double or null, gives zero.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

/// <summary>
/// A left margin of the given width.
/// </summary>
public class IntToThikness : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return new Thickness(value is int left ? left : 0, 0, 0, 0);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/*
 * Shows a date only when the value is a DateTimeOffset other than MinValue; a DateTime, a null or
 * any other type hides it.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class DateVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The "No more events" row carries DateTimeOffset.MinValue.
        return value is DateTimeOffset date && date != DateTimeOffset.MinValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/*
 * Counts five-minute steps, truncating: 1h 12m is 72 minutes and gives 14. Any non-TimeSpan value
 * gives 0.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class TimeSpanToInt5 : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The number of whole 5-minute steps.
        return value is TimeSpan time ? (int)(time.TotalMinutes / 5) : 0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/*
 * Formats a duration compactly: 1h 5m gives "1h 05m", 45m gives "45m", and 26h gives "26h 00m"
 * because total hours are used. Seconds are dropped, and non-TimeSpan values give an empty string.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class TimeSpanToShortForm : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not TimeSpan time)
            return string.Empty;
        return time.TotalHours >= 1 ? $"{(int)time.TotalHours}h {time.Minutes:D2}m" : $"{time.Minutes}m";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

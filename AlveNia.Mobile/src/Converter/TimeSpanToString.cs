/*
 * Shows hours and minutes, but the hh field holds only the hours part without days, so 26h shows
 * as "02:00"; non-TimeSpan values give an empty string.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class TimeSpanToString : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is TimeSpan time ? time.ToString(@"hh\:mm") : string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

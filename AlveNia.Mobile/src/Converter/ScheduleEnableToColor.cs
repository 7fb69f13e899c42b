/*
 * Maps a schedule flag to a color: false gives #FFC23C, and true or null gives gray.
 */
using System;

namespace AlveNia.Mobile.Converter
{
    class ScheduleEnableToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value == null)
            {
                return Colors.Gray;
            }

            // A non-null value that is not a bool throws on this cast.
            if(!(bool)value)
            {
                return Color.FromArgb("#FFC23C");
            }

            return Colors.Gray;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

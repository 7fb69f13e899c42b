/*
 * Picks a FontIcon for a byte valve state with the same grouping as the color and text converters:
 * 0 is a warning, 1 or 3 closed, 2 or 4 open, and anything else not connected.
 */
using System;
using AlveNia.Mobile.Model;

namespace AlveNia.Mobile.Converter
{
    class ValveStateToIcon : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a byte, such as a boxed int, becomes null here and shows as not
            // connected.
            var state = value as byte?;

            if (state == null)
                return FontIcon.StateNotConnected;

            switch ((byte)state)
            {
                case 0:
                    return FontIcon.StateWarning;
                case 1:
                case 3:
                    return FontIcon.StateClosed;
                case 2:
                case 4:
                    return FontIcon.StateOpen;
                default:
                    return FontIcon.StateNotConnected;
            }
        }
        /// <summary>
        /// Throws, so bindings using this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

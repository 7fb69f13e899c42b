/*
 * Two one-way binding converters for status display. The first maps a boolean to green or red, and
 * anything that is not a bool, including null, to orange. The second maps a byte reading to a
 * signal font icon by thresholds.
 */
using System;
using System.Globalization;

namespace AlveNia.Mobile.Converter;

class ServerStateToColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool)
        {
            if ((bool)value)
            {
                return Colors.Green;
            }
            else
            {
                return Colors.Red;
            }
        }
        return Colors.Orange;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

class SignalIntToString : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A value that is not a byte becomes null and falls through to the no-signal icon.
        byte? number = value as byte?;
        if (number != null)
        {
            // Cases are tested in order, so the first threshold passed wins: 80 gives full, 20
            // half, 3 weak, and 0 falls through.
            switch (number)
            {
                case > 50:
                    return Model.FontIcon.SignalFull;
                case > 5:
                    return Model.FontIcon.SignalHalf;
                case > 0:
                    return Model.FontIcon.SignalWeak;
            }
        }
        return Model.FontIcon.NoSignal;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

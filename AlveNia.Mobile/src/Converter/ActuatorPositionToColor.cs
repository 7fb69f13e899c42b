/*
 * Maps an actuator position to a color: #007fff when running, white when stopped, orange-red when
 * disconnected, and gray for anything else, including null. ConvertBack throws.
 */
using System.Globalization;
using AlveNia.Mobile.Model;

namespace AlveNia.Mobile.Converter;

public class ActuatorPositionToColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            ActuatorPositions.Running => Color.FromArgb("#007fff"),
            ActuatorPositions.Stopped => Colors.White,
            ActuatorPositions.Disconnected => Colors.OrangeRed,
            _ => Colors.Gray,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

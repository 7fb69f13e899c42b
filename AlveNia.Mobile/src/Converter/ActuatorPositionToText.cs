/*
 * Turns an actuator position into the localized valve state text from AppResources. Any other
 * value, including null, gets the unknown-state text. Only one-way binding works, because
 * ConvertBack throws.
 */
using System.Globalization;
using AlveNia.Mobile.Model;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.Converter;

public class ActuatorPositionToText : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value switch
        {
            ActuatorPositions.Running => AppResources.Valve_State_Open,
            ActuatorPositions.Stopped => AppResources.Valve_State_Closed,
            ActuatorPositions.Disconnected => AppResources.Valve_State_Not_Connected,
            _ => AppResources.Valve_State_Unknown,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

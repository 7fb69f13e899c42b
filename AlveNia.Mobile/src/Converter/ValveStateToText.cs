/*
 * Turns a byte valve state into localized text from AppResources, grouped like ValveStateToIcon: 0
 * warning, 1 or 3 closed, 2 or 4 open, and null or anything else not connected.
 */
using System.Globalization;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.Converter;

class ValveStateToText : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var state = value as byte?;

        return state switch
        {
            0 => AppResources.Valve_State_Warning,
            1 or 3 => AppResources.Valve_State_Closed,
            2 or 4 => AppResources.Valve_State_Open,
            _ => AppResources.Valve_State_Not_Connected,
        };
    }
    /// <summary>
    /// Throws, so only one-way bindings work.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

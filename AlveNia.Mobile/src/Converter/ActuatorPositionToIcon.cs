/*
 * Maps an actuator position to an icon image. Each position has its own FontIcon glyph, and any
 * other value, including null, gets the warning glyph.
 */
using System.Globalization;
using AlveNia.Mobile.Model;

namespace AlveNia.Mobile.Converter;

/// <summary>
/// An image of the Material font's glyph, so no image files are needed.
/// </summary>
public class ActuatorPositionToIcon : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var glyph = value switch
        {
            ActuatorPositions.Running => FontIcon.StateOpen,
            ActuatorPositions.Stopped => FontIcon.StateClosed,
            ActuatorPositions.Disconnected => FontIcon.StateNotConnected,
            _ => FontIcon.StateWarning,
        };
        // Each call creates a new white source that uses the outlined Material font, which must be
        // registered under this alias for the glyph to render.
        return new FontImageSource { Glyph = glyph, FontFamily = "MaterialIcons-Outlined-Regular", Color = Colors.White };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

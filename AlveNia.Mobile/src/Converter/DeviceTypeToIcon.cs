using System.Globalization;

namespace AlveNia.Mobile.Converter;

/// <summary>
/// A glyph for a Label's text, or the same glyph as an image for an Image's source.
/// </summary>
public class DeviceTypeToIcon : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Material glyphs: water_drop for a valve actuator, power for a contact, help otherwise.
        var glyph = (value as string) switch
        {
            "VAct" => "\ue798",
            "VContact" => "\ue63c",
            _ => "\ue887",
        };
        if (targetType == typeof(string))
            return glyph;
        return new FontImageSource { Glyph = glyph, FontFamily = "MaterialIcons-Outlined-Regular", Color = Colors.White };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

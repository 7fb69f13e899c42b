/*
 * Picks a battery glyph using the same thresholds as BatteryLevelToColor: above 50, 21 to 50, 20
 * or below, and missing. A boxed int rather than a byte counts as missing.
 */
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class BatteryLevelToIcon : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Material glyphs: battery_full, battery_std, battery_alert, battery_unknown.
        return (value as byte?) switch
        {
            null => "\ue1a6",
            > 50 => "\ue1a4",
            > 20 => "\ue1a5",
            _ => "\ue19c",
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/*
 * Picks a glyph for an update status using the same pending group as DeviceUpdateStatusToColor.
 * Unlike the color converter, it gives NotConnected the same fallback glyph as unknown values.
 */
using System.Globalization;
using AlveNia.Mobile.Model;

namespace AlveNia.Mobile.Converter;

public class DeviceUpdateStatusToIcon : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The glyphs UpdateStateToColor knows: check_circle (synced), update (pending); sync_disabled otherwise.
        return value switch
        {
            UpdateStatuses.Synced => "\uE86C",
            UpdateStatuses.Modified or UpdateStatuses.UnSaved or UpdateStatuses.UnSynced or UpdateStatuses.Outdated => "\uE923",
            _ => "\uE628",
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

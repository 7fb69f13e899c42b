namespace AlveNia.Mobile.Converter;

/// <summary>
/// The same battery glyphs: Material's battery glyphs are upright.
/// </summary>
public class BatteryLevelToIconVertical : BatteryLevelToIcon
{
}

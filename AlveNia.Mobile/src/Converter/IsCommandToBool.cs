using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class IsCommandToBool : IValueConverter
{
    /// <summary>
    /// Input: the event's Type; commands are the types that end in "Command".
    /// </summary>
    public static bool IsCommand(object value)
    {
        return value is string type && type.EndsWith("Command", StringComparison.OrdinalIgnoreCase);
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return IsCommand(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

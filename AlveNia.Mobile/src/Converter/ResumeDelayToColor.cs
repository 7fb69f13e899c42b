/*
 * One-way binding converter that colours an entry green when the bound uint equals the number
 * given as converter parameter, and grey otherwise.
 */
using System;
using System.Globalization;

namespace AlveNia.Mobile.Converter;

public class ResumeDelayToColor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        string paramString = parameter as string;
        uint? integerValue = (uint?)value;
        if (integerValue == null || string.IsNullOrEmpty(paramString))
            return Color.FromHex("#919191");

        // For example, value 30 with parameter "30" gives green. uint.Parse throws if the
        // parameter is not an unsigned integer string.
        if (integerValue == uint.Parse(paramString))
            return Color.FromHex("#40A578");
        
        return Color.FromHex("#919191");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

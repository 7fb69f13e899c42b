/*
 * One-way binding converter that turns a Modem into display text, using the assigned or the
 * unassigned resource string.
 */
using System;
using System.Globalization;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.Converter;

public class ModemReferenceToString : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Modem modem =(Modem)value;
        // A null modem or a ModemId of zero or less counts as unassigned; otherwise the modem is
        // the format argument, so its formatted text fills the resource's placeholder.
        return modem != null && modem.ModemId > 0 ? string.Format(AppResources.Project_Modem_Assigned,modem) : AppResources.Project_Modem_Unassigned;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

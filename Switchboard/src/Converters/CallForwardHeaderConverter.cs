/*
 * Header of a phone's call-forward menu item: "Call forward" while no forward is set, else
 * "Remove call forward (number)". The context menus read this header to tell the two apart.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Models;

namespace Switchboard.Converters;

public class CallForwardHeaderConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        string cfw = value as string;
        return string.IsNullOrEmpty(cfw)
            ? StaticTranslations.Instance.Translate("Call forward")
            : StaticTranslations.Instance.Translate("Remove call forward") + " (" + cfw + ")";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

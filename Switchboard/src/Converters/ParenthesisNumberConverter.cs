/*
 * Shows a phone's direct-dial numbers in parentheses, gathered from every phone under the same
 * parent that shares its extension. If gathering fails, the bare extension is shown instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using Models;

namespace Switchboard.Converters;

public class ParenthesisNumberConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var phone = value as IPhoneItem;
        try
        {
            string output = null;

            List<string> allDDIs = new List<string>();
            var list = phone.TryGetParent.Phones.Where(p => p.Extension == phone.Extension).ToList();
            list.ForEach(p => allDDIs.AddRange(p.DDINumbers));

            // Duplicates appear once: two phones on extension 20 holding 11, 12 and 12 give (11,
            // 12). With no numbers at all, output stays null and the result is ().
            foreach (string ddi in allDDIs.Distinct())
            {
                if (output != null) output += ", ";
                output += ddi;
            }

            string numbers = "(";
            numbers += output;
            numbers += ")";

            return numbers;
        }
        catch (Exception ex)
        {
            // Nothing to handle
        }

        return phone?.Extension;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

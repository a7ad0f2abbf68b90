/*
 * Paints a queue cell of the overview by its colour codes: values are the queue's waiting callers
 * and the wall's OverviewLayoutSetting; no range holding the count leaves the cell as it is.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ViewModels;

namespace Communicator.Converters
{
    public class QueueColorCodeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var color = values.Length > 1 && values[0] is int waiting && values[1] is OverviewLayoutSetting settings ? settings.ColorCode(waiting) : null;
            return color == null ? DependencyProperty.UnsetValue : new BrushConverter().ConvertFromString(color);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Converts a width number to a fixed-pixel GridLength and back. Any failure is logged through
 * Logger.LogError and 50 is returned instead.
 */
using Helpers;
using Models;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Switchboard.Converters;

public class GridLengthConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        GridLength result = new GridLength();

        try
        {
            // The cast unboxes only a boxed double; an int or string value throws
            // InvalidCastException, which lands in the catch below.
            double width = value != null ? (double)value : 0;

            result = new GridLength(width);

            double outparsed;
            bool parsed = double.TryParse(value.ToString(), out outparsed);

            if (!parsed || value == null || result.Value < 0 || double.IsNaN(result.Value))
                parsed = false;

            return result;
        }
        catch (Exception ex)
        {
            // Records every input of the failed call, so the log shows which binding sent what.
            var msg = "Value: ";
            msg += value != null ? value.ToString() : "is null";
            msg += " - Gridlenght: ";
            msg += result.ToString();
            msg += " - Targettype: ";
            msg += targetType != null ? targetType.ToString() : "is null";
            msg += " - Parameter: ";
            msg += parameter != null ? parameter.ToString() : "is null";
            msg += " - Culture: ";
            msg += culture != null ? culture.ToString() : "is null";

            Logger.LogError(ex, msg);
            // The fallback is a plain int 50, not a GridLength.
            return 50;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            // Unboxes the GridLength and returns its Value, the number of pixels or star units
            // without the unit type.
            GridLength result = (GridLength)value;
            return result.Value;
        }
        catch (Exception ex)
        {
            string error = "";
            error += value != null ? value.ToString() : "Value is null";
            Logger.LogError(ex, error);
            return 50;
        }
    }
}

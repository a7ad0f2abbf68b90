/*
 * Shortens strings longer than a limit, 50 by default, by keeping their start and appending an
 * ellipsis. Non-string values pass through unchanged.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Switchboard.Converters;

public class TextTrimmingConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value != null && value is string)
        {
            var input = value.ToString();
            int count = 50;

            if(parameter != null)
            {
                var outconvert = 0;
                if ( int.TryParse(parameter.ToString(), out outconvert))
                {
                    count = outconvert;
                }
            }

            if (input.Length > count)
            {
                // Keeps count + 3 characters: a 60-character string with count 50 becomes 53
                // characters plus "...", while a 52-character string keeps all 52 and gains "...".
                input = input.Remove(Math.Min(count + 3, input.Length));
                input += "...";

                return input;
            }
            else
            {
                return input;
            }
        }
        else return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

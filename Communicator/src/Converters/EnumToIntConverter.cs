/*
 * Two-way converter between an enum member and its integer value, with the enum type passed as the
 * converter parameter.
 */
using System;
using System.Windows.Data;

namespace Communicator.Converters
{
    public class EnumToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Enum toReturn = null;

            // Without a Type parameter Convert returns null. With one, the value's text, such as
            // "2" or a member name, is parsed into that enum.
            if (parameter is Type)
            {
                toReturn = (Enum)Enum.Parse((Type)parameter, value.ToString());
            }

            return toReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack gives 0 when no Type parameter is given. Otherwise it parses the value's
            // text and casts the result to int.
            int? toReturn = 0;

            if (parameter is Type)
            {
                toReturn = (int)Enum.Parse((Type)parameter, value.ToString());
            }

            return toReturn;
        }
    }
}

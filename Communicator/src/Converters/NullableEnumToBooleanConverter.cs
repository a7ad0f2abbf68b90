/*
 * Binds a nullable bool to whether the bound enum value equals the member given as the parameter.
 * A null bound value gives null.
 */
using System;
using System.Windows.Data;

namespace Communicator.Converters
{
    public class NullableEnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            return value == null ? ((bool?)null) : value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only true writes the parameter back. False or null returns Binding.DoNothing, so
            // clearing the flag leaves the source unchanged.
            return ((value != null) && value.Equals(true)) ? parameter : Binding.DoNothing;

        }
    }
}

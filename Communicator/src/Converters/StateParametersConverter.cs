/*
 * Packs the employee at index 0 and the chosen new state at index 1 into one ParameterChangeState,
 * so a state change receives both as a single object. Either property is null when its value has
 * another type.
 */
using Models;
using Models.State;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Communicator.Converters
{
    public class StateParametersConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var result = new ParameterChangeState();

            result.Employee = values[0] as EmployeeElement;
            result.NewState = values[1] as EmployeeState;

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { parameter, value };
        }
    }
}

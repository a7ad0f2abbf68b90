/*
 * Packs the employee and the new state from two binding values into one ParameterChangeState
 * object. A value of the wrong type becomes null in it.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Models;
using Models.State;

namespace Switchboard.Converters;

/// <summary>
/// State Converter for Selected Employee and newState
/// </summary>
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
        // Returns the converter parameter and the value as the two source values, in that order.
        return new object[2] { parameter, value };
    }
}

/*
 * Offers the states an employee may switch to. From the state list in the second binding value, it
 * drops the state whose DTO ID matches the employee's current state, and it returns the full list
 * when no employee is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Models;

namespace Switchboard.Converters;

internal class ChangeStateConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        EmployeeElement employee = values[0] as EmployeeElement;
        List<EmployeeState> states = new List<EmployeeState>();

        // If the second value is not a List<EmployeeState>, an empty list is returned.
        if (values[1] is List<EmployeeState>)
        {
            if (employee != null)
            {
                states = (values[1] as List<EmployeeState>).Where(o => o.DTO.ID != employee.StateEntry.State.DTO.ID).ToList();
            }
            else
            {
                states = (values[1] as List<EmployeeState>).ToList();
            }
        }

        return states;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        return new object[1] { value };
    }
}

/*
 * Multi-binding converter that feeds a change-state context menu with the employee states, sorted
 * by ID. It expects the state collection at index 0 and the employee at index 1. Any other case
 * yields null, so the menu gets no items.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Communicator.Converters
{
    class ContextMenuChangeState : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[1] != null)
            {

                var employee = values[1] as EmployeeElement;

                // An employee with no state entry, or with an entry whose state is null, gets no
                // menu items even when the state collection is present.
                if (employee is not null && employee.StateEntry is not null && employee.StateEntry.State is not null)
                {
                    var employeeStateCollection = values[0] as IEnumerable<Models.EmployeeState>;
                    if (employeeStateCollection != null)
                        return employeeStateCollection.OrderBy(x => x.ID).ToList();
                }
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { value };
        }
    }
}

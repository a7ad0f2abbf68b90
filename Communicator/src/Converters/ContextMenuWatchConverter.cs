/*
 * Multi-binding converter that narrows the watch entries at index 0 to those belonging to the
 * employee at index 1, for a watch context menu.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Communicator.Converters
{
    class ContextMenuWatchConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[1] != null)
            {
                var employee = values[1] as EmployeeElement;

                if (employee is not null)
                {
                    try
                    {
                        // The cast and ToList run inside the try. If index 0 is null or is not a
                        // WatchEmployee sequence, the call throws, the catch takes it and the
                        // method returns null.
                        var collection = ((IEnumerable<Models.Settings.WatchEmployee>)values[0]).ToList();
                      
                        if (collection != null)
                        {
                            // Entries are matched by EmployeeID against the employee's ID. Null
                            // entries never match, so the result may be an empty list.
                            return collection.Where(o => o?.EmployeeID == employee.ID)
                                             .ToList();
                        }
                    }
                    catch (Exception ex) { }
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

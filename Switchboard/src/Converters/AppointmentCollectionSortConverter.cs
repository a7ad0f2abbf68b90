/*
 * Flattens the calendar entries of every phone item into one sequence ordered by start time. Input
 * that is not an ObservableCollection<IPhoneItem> passes through unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Models;

namespace Switchboard.Converters;

public class AppointmentCollectionSortConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {

        var collection = value as ObservableCollection<IPhoneItem>;
        if (collection == null) return value;

        // The LINQ query is lazy, so it is evaluated only when the binding target enumerates it.
        return collection.SelectMany(x => x.Calendars).OrderBy(x => x.StartTime);

    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

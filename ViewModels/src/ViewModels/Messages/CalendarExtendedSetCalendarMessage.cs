/*
 * Message carrying an observable collection of calendar items and a name string; the constructor
 * sets both, and both stay settable afterwards.
 */
using System.Collections.ObjectModel;
using Models;

namespace ViewModels.Messages
{
    public class CalendarExtendedSetCalendarMessage
    {
        public CalendarExtendedSetCalendarMessage(ObservableCollection<ICalendarItem> calendars, string name)
        {
            Calendars = calendars;
            Name = name;
        }

        public ObservableCollection<ICalendarItem> Calendars { get; set; }
        public string Name { get; set; }
    }
}

/*
 * Sorts calendar items and planned state schedules together by start time, so a mixed list can be
 * put in time order. Compare turns each object into a DateTime through GetStartDate and compares
 * the two values.
 */
using System;
using System.Collections.Generic;

using Models;

namespace ViewModels
{
    public class AppointmentComparer : IComparer<object>
    {
        public int Compare(object x, object y)
        {
            DateTime dateX = GetStartDate(x);
            DateTime dateY = GetStartDate(y);

            return DateTime.Compare(dateX, dateY);
        }

        /// <summary>
        /// An object of neither type, including null, gets DateTime.MinValue and sorts first. A
        /// schedule without a recurrence uses its planned start, and a recurring one uses its next
        /// start. A missing value in either case also becomes MinValue.
        /// </summary>
        public DateTime GetStartDate(object o)
        {
            DateTime dateX = DateTime.MinValue;

            if (o is ICalendarItem)
            {
                ICalendarItem ical = o as ICalendarItem;
                dateX = ical.StartTime;
            }
            else if (o is EmployeeStateSchedule)
            {
                EmployeeStateSchedule ical = o as EmployeeStateSchedule;
                if (ical.Recurrence == null)
                {
                    dateX = ical.PlannedStartTime.GetValueOrDefault();
                }
                else
                {
                    dateX = ical.NextStartDate.GetValueOrDefault();
                }
            }

            return dateX;
        }
    }
}

/*
 * A line of the list of an employee's coming (scheduled) states.
 */
using System;
using GalaSoft.MvvmLight;
using Helpers;
using Models;

namespace ViewModels
{
    public class FutereStateViewModel : ViewModelBase
    {
        public FutereStateViewModel(EmployeeStateSchedule schedule)
        {
            Schedule = schedule;
        }

        /// <summary>The schedule itself: the parameter of the edit and delete commands.</summary>
        public EmployeeStateSchedule Schedule { get; }

        public string StateName => Schedule.State?.Name;
        public string EndStateName => Schedule.EndState?.Name;
        public DateTime? StartTime => Schedule.NextStartDate;
        public DateTime? EndTime => Schedule.PlannedEndTime;
        public string Description => Schedule.Description;
        public bool IsRecurring => Schedule.Recurrence != null;
        public string RecurrenceText => IsRecurring ? RecurrenceHelper.GetRecurrenceText(Schedule) : string.Empty;
    }
}

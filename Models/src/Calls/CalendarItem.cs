using System;
using Communicator.Services.DTO;

namespace Models
{
    /// <summary>An appointment of an employee (or a public holiday) shown on the employee's phones.</summary>
    public class CalendarItem : ModelBase<CalendarEvent>, ICalendarItem
    {
        private const string HolidayColour = "#B0B0B0";
        private readonly Func<int, string> _colourProvider;

        public CalendarItem(CalendarEvent dto, IDataContext dataContext, Func<int, string> colourProvider, bool isHoliday = false) : base(dto, dataContext)
        {
            _colourProvider = colourProvider;
            IsHoliday = isHoliday;
        }

        public bool IsHoliday { get; }
        public string ID => DTO.ID;
        public string Title => DTO.Title;
        public string BodyText => DTO.BodyText;
        public DateTime StartTime => DTO.StartTime.Kind == DateTimeKind.Utc ? DTO.StartTime.ToLocalTime() : DTO.StartTime;
        public DateTime EndTime => DTO.EndTime.Kind == DateTimeKind.Utc ? DTO.EndTime.ToLocalTime() : DTO.EndTime;
        public CalendarEventStatus EventStatus => DTO.EventStatus;

        /// <summary>The appointment's colour as shown for an employee (the provider's colour of that employee); holidays are grey.</summary>
        public string GetColour(int employeeID)
        {
            return IsHoliday || _colourProvider == null ? HolidayColour : _colourProvider(employeeID);
        }
    }
}

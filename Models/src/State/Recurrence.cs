using System;

namespace Models
{
    /// <summary>
    /// A weekly repeat of a scheduled state: from LocalStartTime to LocalEndTime on the checked week
    /// days, between LocalActiveFromDate and LocalActiveToDate (open-ended when null). Times of day are
    /// kept in the DTO as local times with the time zone; the active dates are kept in UTC.
    /// </summary>
    public class Recurrence : ModelBase<Communicator.Services.DTO.Recurrence>
    {
        public Recurrence(Communicator.Services.DTO.Recurrence dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public TimeSpan LocalStartTime
        {
            get { return DTO.LocalStartTime; }
            set { DTO.LocalStartTime = value; DTO.LocalTimezone = TimeZoneInfo.Local.Id; RaisePropertyChanged(); }
        }

        public TimeSpan LocalEndTime
        {
            get { return DTO.LocalEndTime; }
            set { DTO.LocalEndTime = value; DTO.LocalTimezone = TimeZoneInfo.Local.Id; RaisePropertyChanged(); }
        }

        public DateTime LocalActiveFromDate
        {
            get { return DTO.ActiveFromDate.ToLocalTime().Date; }
            set { DTO.ActiveFromDate = value.Date.ToUniversalTime(); RaisePropertyChanged(); }
        }

        public DateTime? LocalActiveToDate
        {
            get { return DTO.ActiveToDate?.ToLocalTime().Date; }
            set { DTO.ActiveToDate = value?.Date.ToUniversalTime(); RaisePropertyChanged(); }
        }

        public bool Monday { get { return DTO.Monday; } set { DTO.Monday = value; RaisePropertyChanged(); } }
        public bool Tuesday { get { return DTO.Tuesday; } set { DTO.Tuesday = value; RaisePropertyChanged(); } }
        public bool Wednesday { get { return DTO.Wednesday; } set { DTO.Wednesday = value; RaisePropertyChanged(); } }
        public bool Thursday { get { return DTO.Thursday; } set { DTO.Thursday = value; RaisePropertyChanged(); } }
        public bool Friday { get { return DTO.Friday; } set { DTO.Friday = value; RaisePropertyChanged(); } }
        public bool Saturday { get { return DTO.Saturday; } set { DTO.Saturday = value; RaisePropertyChanged(); } }
        public bool Sunday { get { return DTO.Sunday; } set { DTO.Sunday = value; RaisePropertyChanged(); } }

        public bool OccursOn(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Monday: return Monday;
                case DayOfWeek.Tuesday: return Tuesday;
                case DayOfWeek.Wednesday: return Wednesday;
                case DayOfWeek.Thursday: return Thursday;
                case DayOfWeek.Friday: return Friday;
                case DayOfWeek.Saturday: return Saturday;
                default: return Sunday;
            }
        }

        /// <summary>
        /// Start of the first occurrence that has not ended at <paramref name="from"/> (an occurrence
        /// under way counts), or null when no further occurrence falls inside the active dates.
        /// An end time at or before the start time ends on the next day.
        /// </summary>
        public DateTime? NextStart(DateTime from)
        {
            var length = LocalEndTime > LocalStartTime ? LocalEndTime - LocalStartTime : LocalEndTime + TimeSpan.FromDays(1) - LocalStartTime;
            var day = from.Date.AddDays(-1);
            if (day < LocalActiveFromDate) day = LocalActiveFromDate;
            for (int i = 0; i < 9; i++, day = day.AddDays(1))
            {
                if (LocalActiveToDate.HasValue && day > LocalActiveToDate.Value) return null;
                if (!OccursOn(day.DayOfWeek)) continue;
                var start = day + LocalStartTime;
                if (start + length > from) return start;
            }
            return null;
        }
    }
}

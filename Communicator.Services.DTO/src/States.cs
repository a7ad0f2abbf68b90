using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Communicator.Services.DTO
{
    /// <summary>
    /// What happens when a planned state ends: Interval returns to the end state by itself,
    /// Notify asks the employee, SetState has the client open the state-change window.
    /// </summary>
    public enum StateEndStrategy
    {
        Interval,
        Notify,
        SetState
    }

    [DataContract]
    public class EmployeeState
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DefaultColor { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        [DataMember]
        public int Priority { get; set; }
    }

    /// <summary>A period an employee spent, or spends now, in the state StateID (times in UTC).</summary>
    [DataContract]
    public class EmployeeStateEntry
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public int EmployeeID { get; set; }

        [DataMember]
        public int StateID { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public DateTime? PlannedEndTime { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public StateEndStrategy EndStrategy { get; set; }

        [DataMember]
        public int? EndStateID { get; set; }
    }

    [DataContract]
    public class PhoneAction
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Order { get; set; }

        /// <summary>The action that undoes this one (DND off for DND on).</summary>
        [DataMember]
        public int? ReverseActionID { get; set; }

        [DataMember]
        public List<PhoneActionParameter> Parameters { get; set; } = new List<PhoneActionParameter>();
    }

    [DataContract]
    public class PhoneActionParameter
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int PhoneActionID { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>The weekdays and daily hours (local time of LocalTimezone) a schedule repeats on.</summary>
    [DataContract]
    public class Recurrence
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public DateTime ActiveFromDate { get; set; }

        [DataMember]
        public DateTime? ActiveToDate { get; set; }

        [DataMember]
        public TimeSpan LocalStartTime { get; set; }

        [DataMember]
        public TimeSpan LocalEndTime { get; set; }

        [DataMember]
        public string LocalTimezone { get; set; }

        [DataMember]
        public bool Monday { get; set; }

        [DataMember]
        public bool Tuesday { get; set; }

        [DataMember]
        public bool Wednesday { get; set; }

        [DataMember]
        public bool Thursday { get; set; }

        [DataMember]
        public bool Friday { get; set; }

        [DataMember]
        public bool Saturday { get; set; }

        [DataMember]
        public bool Sunday { get; set; }
    }

    /// <summary>
    /// A planned state: StartStateID from PlannedStartTime (or on each Recurrence), then the end
    /// state by EndStrategy, with phone actions run at the begin and the end (times in UTC).
    /// </summary>
    [DataContract]
    public class EmployeeStateSchedule : BaseSaveDTO
    {
        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public int EmployeeID { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public int StartStateID { get; set; }

        [DataMember]
        public int? EndStateID { get; set; }

        [DataMember]
        public StateEndStrategy EndStrategy { get; set; }

        [DataMember]
        public bool? OverrulePriority { get; set; }

        [DataMember]
        public DateTime? PlannedStartTime { get; set; }

        [DataMember]
        public DateTime? PlannedEndTime { get; set; }

        [DataMember]
        public DateTime? NextStartUTC { get; set; }

        [DataMember]
        public Recurrence Recurrence { get; set; }

        [DataMember]
        public List<EmployeeStateScheduleAction> Actions { get; set; } = new List<EmployeeStateScheduleAction>();
    }

    [DataContract]
    public class EmployeeStateScheduleAction
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int PhoneActionID { get; set; }

        [DataMember]
        public string Extension { get; set; }

        /// <summary>True for an action run when the state begins, false for one run when it ends.</summary>
        [DataMember]
        public bool BeginAction { get; set; }

        [DataMember]
        public List<EmployeeStateScheduleParameter> Parameters { get; set; } = new List<EmployeeStateScheduleParameter>();
    }

    [DataContract]
    public class EmployeeStateScheduleParameter
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int PhoneActionParameterID { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>A saved state plan to apply later; EmployeeID null makes it shared by the company.</summary>
    [DataContract]
    public class EmployeeStateScheduleTemplate : BaseSaveDTO
    {
        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public int? EmployeeID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public int StartStateID { get; set; }

        [DataMember]
        public int? EndStateID { get; set; }

        [DataMember]
        public StateEndStrategy EndStrategy { get; set; }

        /// <summary>Time of day the state starts (null: when applied).</summary>
        [DataMember]
        public TimeSpan? StartTime { get; set; }

        /// <summary>Time of day the state ends.</summary>
        [DataMember]
        public TimeSpan? EndTime { get; set; }

        /// <summary>How long the state lasts from its start, instead of an end time.</summary>
        [DataMember]
        public TimeSpan? Duration { get; set; }

        [DataMember]
        public List<EmployeeStateScheduleTemplateAction> Actions { get; set; } = new List<EmployeeStateScheduleTemplateAction>();
    }

    [DataContract]
    public class EmployeeStateScheduleTemplateAction
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int PhoneActionID { get; set; }

        [DataMember]
        public string Extension { get; set; }

        [DataMember]
        public bool BeginAction { get; set; }

        [DataMember]
        public List<EmployeeStateScheduleTemplateParameter> Parameters { get; set; } = new List<EmployeeStateScheduleTemplateParameter>();
    }

    [DataContract]
    public class EmployeeStateScheduleTemplateParameter
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int PhoneActionParameterID { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}

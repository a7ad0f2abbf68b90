using System;
using System.Collections.Generic;
using System.Linq;
using Communicator.Services.DTO;

namespace Models
{
    /// <summary>
    /// A saved recipe for a scheduled state: start state, start/end time of day or a duration, what
    /// happens at the end, and the phone actions. A template without an employee is company-wide (global).
    /// </summary>
    public class StateTemplate : ModelBase<EmployeeStateScheduleTemplate>
    {
        private EnumOnScheduleEnd? _endStrategy;

        public StateTemplate(EmployeeStateScheduleTemplate dto, IDataContext dataContext) : base(dto, dataContext)
        {
            if (DTO.Actions == null) DTO.Actions = new List<EmployeeStateScheduleTemplateAction>();
            StateScheduleTemplateActions = new List<StateScheduleTemplateAction>();
        }

        /// <summary>The action models of the template; filled by the loader and through AddAction/RemoveAction.</summary>
        public List<StateScheduleTemplateAction> StateScheduleTemplateActions { get; private set; }

        public bool IsGlobal => DTO.EmployeeID == null;

        public int Order
        {
            get { return DTO.Order; }
            set { DTO.Order = value; RaisePropertyChanged(); }
        }

        public EmployeeState EndState => DTO.EndStateID.HasValue ? DataContext?.EmployeeStates?.FirstOrDefault(s => s.ID == DTO.EndStateID.Value) : null;

        /// <summary>What happens at the end; OtherState is stored as Interval with no end time and no duration.</summary>
        public EnumOnScheduleEnd EndStragtegy
        {
            get { return _endStrategy ?? StateEnd.FromDTO(DTO.EndStrategy, DTO.EndTime.HasValue || DTO.Duration.HasValue); }
            set
            {
                _endStrategy = value;
                DTO.EndStrategy = StateEnd.ToDTO(value);
                RaisePropertyChanged();
            }
        }

        /// <summary>Today at the template's start time of day.</summary>
        public DateTime? StartTime
        {
            get { return DTO.StartTime.HasValue ? DateTime.Today + DTO.StartTime.Value : (DateTime?)null; }
            set { DTO.StartTime = value?.TimeOfDay; RaisePropertyChanged(); }
        }

        /// <summary>Today at the template's end time of day.</summary>
        public DateTime? EndTime
        {
            get { return DTO.EndTime.HasValue ? DateTime.Today + DTO.EndTime.Value : (DateTime?)null; }
            set { DTO.EndTime = value?.TimeOfDay; RaisePropertyChanged(); }
        }

        /// <summary>Whole hours of the template's duration.</summary>
        public int Hours
        {
            get { return (int)(DTO.Duration ?? TimeSpan.Zero).TotalHours; }
            set { DTO.Duration = Duration(value, Minutes); RaisePropertyChanged(); }
        }

        /// <summary>Minutes of the template's duration beyond the whole hours.</summary>
        public int Minutes
        {
            get { return (DTO.Duration ?? TimeSpan.Zero).Minutes; }
            set { DTO.Duration = Duration(Hours, value); RaisePropertyChanged(); }
        }

        private static TimeSpan? Duration(int hours, int minutes)
        {
            var duration = new TimeSpan(Math.Max(hours, 0), Math.Max(minutes, 0), 0);
            return duration > TimeSpan.Zero ? duration : (TimeSpan?)null;
        }

        public void AddAction(StateScheduleTemplateAction action)
        {
            if (action == null) return;
            if (!StateScheduleTemplateActions.Contains(action)) StateScheduleTemplateActions.Add(action);
            if (!DTO.Actions.Contains(action.DTO)) DTO.Actions.Add(action.DTO);
        }

        public void RemoveAction(StateScheduleTemplateAction action)
        {
            if (action == null) return;
            StateScheduleTemplateActions.Remove(action);
            DTO.Actions.Remove(action.DTO);
        }

        public void ClearBeginActions()
        {
            StateScheduleTemplateActions.Where(a => a.BeginAction).ToList().ForEach(RemoveAction);
            DTO.Actions.RemoveAll(a => a.BeginAction);
        }

        public void ClearEndActions()
        {
            StateScheduleTemplateActions.Where(a => !a.BeginAction).ToList().ForEach(RemoveAction);
            DTO.Actions.RemoveAll(a => !a.BeginAction);
        }

        /// <summary>
        /// Numbers the templates 1, 2, 3... in their present order (ties keep their place) and tells
        /// whether any number changed, so the caller knows to save them.
        /// </summary>
        public static bool UpdateCollectionOrder(IEnumerable<StateTemplate> templates)
        {
            if (templates == null) return false;
            var changed = false;
            var order = 1;
            foreach (var template in templates.Where(t => t != null).OrderBy(t => t.Order).ToList())
            {
                if (template.Order != order)
                {
                    template.Order = order;
                    changed = true;
                }
                order++;
            }
            return changed;
        }
    }

    /// <summary>A phone action of a state template, run on an extension at the start or at the end.</summary>
    public class StateScheduleTemplateAction : ModelBase<EmployeeStateScheduleTemplateAction>
    {
        public StateScheduleTemplateAction(EmployeeStateScheduleTemplateAction dto, IDataContext dataContext) : base(dto, dataContext)
        {
            if (DTO.Parameters == null) DTO.Parameters = new List<EmployeeStateScheduleTemplateParameter>();
            StateTemplateActionParameters = new List<StateTemplateActionParameter>();
        }

        public bool BeginAction => DTO.BeginAction;

        public PhoneAction PhoneAction => DataContext?.PhoneActions?.FirstOrDefault(p => p.DTO.ID == DTO.PhoneActionID);

        /// <summary>The parameter models of the action; filled by the loader.</summary>
        public List<StateTemplateActionParameter> StateTemplateActionParameters { get; private set; }
    }

    public class StateTemplateActionParameter : ModelBase<EmployeeStateScheduleTemplateParameter>
    {
        public StateTemplateActionParameter(EmployeeStateScheduleTemplateParameter dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }
    }
}

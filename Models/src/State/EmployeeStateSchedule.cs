using System;
using System.Collections.Generic;
using System.Linq;
using Communicator.Services.DTO;

namespace Models
{
    /// <summary>
    /// A state planned for an employee: a start state at a start time (or on a weekly recurrence),
    /// what happens when it ends, and the phone actions run at its start and at its end.
    /// </summary>
    public class EmployeeStateSchedule : ModelBase<Communicator.Services.DTO.EmployeeStateSchedule>
    {
        private Recurrence _recurrence;
        private EmployeeState _state;
        private EmployeeState _endState;
        private EnumOnScheduleEnd? _endStrategy;

        public EmployeeStateSchedule(Communicator.Services.DTO.EmployeeStateSchedule dto, IDataContext dataContext) : base(dto, dataContext)
        {
            if (DTO.Actions == null) DTO.Actions = new List<Communicator.Services.DTO.EmployeeStateScheduleAction>();
        }

        public PhoneAction Action { get; set; }

        public StatePhoneActionEnum? PhoneAction { get; set; }

        public EndTypeStateEnum? EndType { get; set; }

        public string Description
        {
            get { return DTO.Description; }
            set { DTO.Description = value; RaisePropertyChanged(); }
        }

        public string Location
        {
            get { return DTO.Location; }
            set { DTO.Location = value; RaisePropertyChanged(); }
        }

        /// <summary>The start state; null (stored as 0) keeps the employee's present state.</summary>
        public int? StartStateID
        {
            get { return DTO.StartStateID; }
            set { DTO.StartStateID = value ?? 0; _state = null; RaisePropertyChanged(); RaisePropertyChanged(nameof(State)); }
        }

        public int? EndStateID
        {
            get { return DTO.EndStateID; }
            set { DTO.EndStateID = value; _endState = null; RaisePropertyChanged(); RaisePropertyChanged(nameof(EndState)); }
        }

        /// <summary>The start state; setting it also sets StartStateID.</summary>
        public EmployeeState State
        {
            get { return _state ?? (_state = FindState(DTO.StartStateID)); }
            set
            {
                _state = value;
                if (value != null) DTO.StartStateID = value.ID;
                RaisePropertyChanged();
            }
        }

        /// <summary>The state set when the schedule ends; setting it also sets EndStateID.</summary>
        public EmployeeState EndState
        {
            get { return _endState ?? (_endState = FindState(DTO.EndStateID)); }
            set
            {
                _endState = value;
                if (value != null) DTO.EndStateID = value.ID;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// What happens at the end. OtherState (keep the state until another is set) is stored as
        /// Interval with no planned end; a value set here is kept as set.
        /// </summary>
        public EnumOnScheduleEnd EndStragtegy
        {
            get { return _endStrategy ?? StateEnd.FromDTO(DTO.EndStrategy, DTO.PlannedEndTime.HasValue || DTO.Recurrence != null); }
            set
            {
                _endStrategy = value;
                DTO.EndStrategy = StateEnd.ToDTO(value);
                RaisePropertyChanged();
            }
        }

        /// <summary>Local start time (kept in UTC in the DTO).</summary>
        public DateTime? PlannedStartTime
        {
            get { return DTO.PlannedStartTime?.ToLocalTime(); }
            set { DTO.PlannedStartTime = value?.ToUniversalTime(); RaisePropertyChanged(); RaisePropertyChanged(nameof(NextStartDate)); }
        }

        /// <summary>Local end time (kept in UTC in the DTO).</summary>
        public DateTime? PlannedEndTime
        {
            get { return DTO.PlannedEndTime?.ToLocalTime(); }
            set { DTO.PlannedEndTime = value?.ToUniversalTime(); RaisePropertyChanged(); }
        }

        public Recurrence Recurrence
        {
            get
            {
                if (DTO.Recurrence == null) return _recurrence = null;
                if (_recurrence == null || _recurrence.DTO != DTO.Recurrence) _recurrence = new Recurrence(DTO.Recurrence, DataContext);
                return _recurrence;
            }
            set
            {
                _recurrence = value;
                DTO.Recurrence = value?.DTO;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(NextStartDate));
            }
        }

        /// <summary>When the schedule starts next: the planned start, or the next occurrence of its recurrence.</summary>
        public DateTime? NextStartDate => Recurrence != null ? Recurrence.NextStart(DateTime.Now) ?? DTO.NextStartUTC?.ToLocalTime() : PlannedStartTime;

        public List<EmployeeStateScheduleAction> ActionsToList()
        {
            return DTO.Actions.Select(a => new EmployeeStateScheduleAction(a, DataContext)).ToList();
        }

        /// <summary>Adds the action unless the schedule already runs the same action on the same extension at the same end.</summary>
        public void AddAction(EmployeeStateScheduleAction action)
        {
            if (action?.DTO == null || DTO.Actions.Any(a => action.SameAs(a))) return;
            DTO.Actions.Add(action.DTO);
            RaisePropertyChanged(nameof(DTO));
        }

        public void AddActionRange(IEnumerable<EmployeeStateScheduleAction> actions)
        {
            foreach (var action in actions) AddAction(action);
        }

        public void ClearBeginActions()
        {
            DTO.Actions.RemoveAll(a => a.BeginAction);
        }

        public void ClearEndActions()
        {
            DTO.Actions.RemoveAll(a => !a.BeginAction);
        }

        public bool BeginActionsContains(int phoneActionID)
        {
            return DTO.Actions.Any(a => a.BeginAction && a.PhoneActionID == phoneActionID);
        }

        public bool EndActionsContains(int phoneActionID)
        {
            return DTO.Actions.Any(a => !a.BeginAction && a.PhoneActionID == phoneActionID);
        }

        public void RaiseState()
        {
            _state = null;
            _endState = null;
            RaisePropertyChanged(nameof(State));
            RaisePropertyChanged(nameof(EndState));
        }

        private EmployeeState FindState(int? id)
        {
            return id.HasValue ? DataContext?.EmployeeStates?.FirstOrDefault(s => s.ID == id.Value) : null;
        }
    }
}

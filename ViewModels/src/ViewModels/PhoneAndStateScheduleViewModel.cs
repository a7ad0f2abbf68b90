/*
 * Drives a WPF form where a user plans a state change for the selected employee contact. The plan
 * covers a start and end time or a weekly recurrence, start and end states, and phone actions to
 * run at the start or at the end on chosen extensions. All edits flow into the one
 * EmployeeStateSchedule held in StateSchedule, which the bound properties read and write. On
 * accept, the checked phones and actions are expanded into schedule actions, the schedule is
 * normalised and sent through the communicator handler, the form is reset, and the employee's
 * planned schedules are reloaded in the background. Templates can prefill the form, and the edit
 * path snapshots the current values and a copy of the schedule so ResetProperties can bring them
 * back. Child windows are opened and closed through Action properties the view assigns, and the
 * BeginAction flag decides whether the shared phone-action window works on the begin lists or the
 * end lists.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using Helpers;
using Models;
using Models.Tree.Abstract;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ViewModels.Globals;
using ViewModels.Handlers;

namespace ViewModels
{
    /// <summary>
    /// Every window callback is invoked with ?.Invoke, so any callback the view leaves null is
    /// skipped. The command still changes the model, but no window opens or closes. Validation
    /// comes from the IDataErrorInfo indexer further down.
    /// </summary>
    public class PhoneAndStateScheduleViewModel : ViewModelBase, IDataErrorInfo
    {

        /// <summary>
        /// GlobalProperty.CurrentContext must already be set, because DataContext and
        /// CommunicatorHandler are read here straight away. _oldStateSchedule starts as an empty
        /// schedule so CancelRepeat and AcceptAction have a destination before any edit snapshot is
        /// taken.
        /// </summary>
        public PhoneAndStateScheduleViewModel(IGlobalProperty globalProperty, IGlobalPhoneControl globalPhoneControl)
        {
            GlobalProperty = globalProperty;
            GlobalPhoneControl = globalPhoneControl;
            _oldStateSchedule = new EmployeeStateSchedule(new Communicator.Services.DTO.EmployeeStateSchedule(), GlobalProperty.CurrentContext.DataContext);
            // Whenever the communicator reports a template change, only the template collections
            // are re-announced; the form itself is not touched.
            GlobalProperty.CurrentContext.CommunicatorHandler.StateTemplateUpdated += CurrentContext_StateTemplateUpdated;
            // The order check runs on a pool thread, so the constructor returns before the
            // template collections are fixed, saved or raised.
            Task.Run(() =>
            {
                //First check and fix order in template collections
                var fixPrivateCollection = StateTemplate.UpdateCollectionOrder(GlobalProperty.PrivateStateTemplateCollection.AsEnumerable());
                // The conditional form always runs the check on the global collection, which a
                // short-circuit || would skip once the private one had changed. The result is true
                // if either collection was reordered.
                fixPrivateCollection = StateTemplate.UpdateCollectionOrder(GlobalProperty.GlobalStateTemplateCollection.AsEnumerable()) ? true : fixPrivateCollection;
                // Templates are written back only when a reorder actually happened.
                if (fixPrivateCollection) GlobalProperty.SaveStateTemplates();
                //Then raise
                GlobalProperty.RaiseStateTemplateCollections();
            });
        }

        /// <summary>
        /// Handler for the communicator's template-updated event; it only re-raises the collections
        /// held by GlobalProperty.
        /// </summary>
        private void CurrentContext_StateTemplateUpdated(object sender, EventArgs e)
        {
            GlobalProperty.RaiseStateTemplateCollections();
        }

        public IGlobalProperty GlobalProperty { get; set; }

        public IGlobalPhoneControl GlobalPhoneControl { get; set; }

        private IContactNode _selectedContact;

        /// <summary>
        /// Falls back to GlobalProperty.SelectedContact only while the own field is null. Once a
        /// contact is held, later changes to the global selection are not seen here until this
        /// property is set to null.
        /// </summary>
        public IContactNode SelectedContact
        {
            get
            {
                if (_selectedContact == null && GlobalProperty.SelectedContact != null) _selectedContact = GlobalProperty.SelectedContact;
                return _selectedContact;
            }
            set
            {
                if (_selectedContact != value)
                {
                    _selectedContact = value;
                    RaisePropertyChanged(() => SelectedContact);
                }
            }
        }

        private EmployeeStateSchedule _oldStateSchedule;
        private EmployeeStateSchedule _stateSchedule;

        /// <summary>
        /// Never returns null. When the field is empty, as after ClearAll sets it to null, a fresh
        /// default schedule is built with the Interval end strategy and StartStateID 2. All the
        /// time, option and recurrence properties below write into whichever instance this returns.
        /// </summary>
        public EmployeeStateSchedule StateSchedule
        {
            get
            {
                if (_stateSchedule == null){
                    _stateSchedule = new EmployeeStateSchedule(new Communicator.Services.DTO.EmployeeStateSchedule()
                    {
                        EndStrategy = Communicator.Services.DTO.StateEndStrategy.Interval,
                        StartStateID = 2
                    }, GlobalProperty.CurrentContext.DataContext);
                }
                return _stateSchedule;
            }
            set
            {
                if (_stateSchedule != value)
                {
                    _stateSchedule = value;
                    RaisePropertyChanged(() => StateSchedule);
                }
            }
        }

        private StateTemplate _selectedTemplate = null;
        /// <summary>
        /// A non-null template is applied to the form through SetStateFromTemplate before the
        /// change is announced. Setting null only clears the selection and leaves the form values
        /// as they are.
        /// </summary>
        public StateTemplate SelectedTemplate
        {
            get
            {
                return _selectedTemplate;
            }
            set
            {
                if (_selectedTemplate != value)
                {
                    _selectedTemplate = value;
                    if (_selectedTemplate != null) SetStateFromTemplate(_selectedTemplate);
                    RaisePropertyChanged(() => SelectedTemplate);
                }
            }
        }

        /// <summary>
        /// Replaced as a whole list by GetEmployeeStateSchedules on a pool thread. Its change
        /// notice is raised separately on the UI thread.
        /// </summary>
        public IList<FutereStateViewModel> FutureStateSchedules { get; set; }

        /// <summary>
        /// Rebuilt from the enum on every read, so bindings get a new list each time the property
        /// is raised.
        /// </summary>
        public List<EnumOnScheduleEnd> ScheduleEndOptions
        {
            get
            {
                return Enum.GetValues(typeof(EnumOnScheduleEnd)).OfType<EnumOnScheduleEnd>().ToList();
            }
        }

        /// <summary>
        /// Snapshot value restored by ResetProperties; it is captured in TemporarySaveProperties
        /// together with the other _old fields.
        /// </summary>
        private EnumOnScheduleEnd _oldScheduleEndOption;
        /// <summary>
        /// Backed by StateSchedule.EndStragtegy, so it follows the current schedule instance.
        /// EndTime is raised too, because the indexer's end-time checks depend on this option.
        /// </summary>
        public EnumOnScheduleEnd SelectedScheduleEndOption
        {
            get
            {
                return StateSchedule.EndStragtegy;
            }
            set
            {
                if (StateSchedule.EndStragtegy != value)
                {
                    StateSchedule.EndStragtegy = value;
                    RaisePropertyChanged(() => SelectedScheduleEndOption);
                    RaisePropertyChanged(() => EndTime);
                }
            }
        }

        private DateTime _oldStartTime;
        /// <summary>
        /// Returns default(DateTime) when PlannedStartTime is unset. The setter compares the
        /// nullable value with the new one, so the first assignment always writes. EndTime is
        /// raised so its validation is redone.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return StateSchedule.PlannedStartTime.GetValueOrDefault();
            }
            set
            {
                if (StateSchedule.PlannedStartTime != value)
                {
                    StateSchedule.PlannedStartTime = value;
                    RaisePropertyChanged(() => StartTime);
                    RaisePropertyChanged(() => EndTime);
                }
            }
        }

        private DateTime? _oldEndTime;
        /// <summary>
        /// Null means no planned end. The form then relies on a recurrence or on the OtherState end
        /// option to pass validation.
        /// </summary>
        public DateTime? EndTime
        {
            get
            {
                return StateSchedule.PlannedEndTime;
            }
            set
            {
                if (StateSchedule.PlannedEndTime != value)
                {
                    StateSchedule.PlannedEndTime = value;
                    // Only the Hours and Minutes parts of the difference reach the text. For
                    // example, start 09:00 and end 10:30 give 1 and 30, and so "In 1 hour and 30
                    // minutes". A null value gives no difference and leaves PeriodeEndText
                    // unchanged.
                    var timeDiff = value - StartTime;
                    if (timeDiff.HasValue) PeriodeEndText = GetEndText(timeDiff.Value.Hours, timeDiff.Value.Minutes);
                    RaisePropertyChanged(() => StartTime);
                    RaisePropertyChanged(() => EndTime);
                }
            }
        }

        private List<EmployeeState> _stateCollection;
        /// <summary>
        /// Built once, on the first read, and cached afterwards. It holds a "Keep existing" entry
        /// with ID -1 first, then the data context's states except the one whose DTO ID is 1,
        /// ordered by ID. SaveStateSchedule turns a chosen -1 into null, and later changes to
        /// EmployeeStates are not picked up.
        /// </summary>
        public IList<EmployeeState> StateCollection
        {
            get
            {
                if (_stateCollection == null)
                {
                    _stateCollection = new List<EmployeeState>();
                    _stateCollection.Add(new EmployeeState(GlobalProperty.CurrentContext.DataContext, new Communicator.Services.DTO.EmployeeState() { Name = "Keep existing", ID = -1 }));
                    _stateCollection.AddRange(GlobalProperty.CurrentContext.DataContext.EmployeeStates.Where(o => o.DTO.ID != 1).OrderBy(o => o.ID));
                } return _stateCollection;
            }
        }

        private bool _oldNoEndDateRecurrence;
        private bool _noEndDateRecurrence;
        /// <summary>
        /// When true, AcceptRepeat clears the recurrence's ActiveToDate. HasEndDateRecurrence is
        /// its inverse and is raised with it.
        /// </summary>
        public bool NoEndDateRecurrence
        {
            get
            {
                return _noEndDateRecurrence;
            }
            set
            {
                if (_noEndDateRecurrence != value)
                {
                    _noEndDateRecurrence = value;
                    RaisePropertyChanged(() => NoEndDateRecurrence);
                    RaisePropertyChanged(() => HasEndDateRecurrence);
                }
            }
        }

        public bool HasEndDateRecurrence
        {
            get
            {
                return !_noEndDateRecurrence;
            }
        }

        /// <summary>
        /// Set by OpenRepeatWindow. It tells CancelRepeat whether to drop a recurrence created for
        /// this dialog or to restore an existing one from the snapshot.
        /// </summary>
        public bool NewRecurrence { get; set; }

        /// <summary>
        /// Recomputed on each read. The view only sees a new value when the code raises it, which
        /// happens after accept, cancel or remove in the repeat window and in SetDefaultValues.
        /// </summary>
        public string RecurrenceText
        {
            get
            {
                return RecurrenceHelper.GetRecurrenceText(StateSchedule);
            }
        }

        private bool _oldHasBeginActions;
        private bool _hasBeginActions;
        /// <summary>
        /// Set true when the begin side gets actions, through AcceptAction, a template or
        /// RaiseProperties. Set false by RemovePhoneAction and SetDefaultValues. CanRemoveActions
        /// reads it while the begin side is active.
        /// </summary>
        public bool HasBeginActions
        {
            get
            {
                return _hasBeginActions;
            }
            set
            {
                if (_hasBeginActions != value)
                {
                    _hasBeginActions = value;
                    RaisePropertyChanged(() => HasBeginActions);
                }
            }
        }

        private bool _oldHasEndActions;
        private bool _hasEndActions;
        /// <summary>
        /// End-side counterpart of HasBeginActions, set and cleared by the same methods when
        /// BeginAction is false.
        /// </summary>
        public bool HasEndActions
        {
            get
            {
                return _hasEndActions;
            }
            set
            {
                if (_hasEndActions != value)
                {
                    _hasEndActions = value;
                    RaisePropertyChanged(() => HasEndActions);
                }
            }
        }

        private string _periodeEndText;
        /// <summary>
        /// Written by the EndTime setter and by CalculateStartTimeAndEndtime. It uses GetEndText,
        /// so it reads like "In 2 hours and 15 minutes".
        /// </summary>
        public string PeriodeEndText
        {
            get
            {
                return _periodeEndText;
            }
            set
            {
                if (_periodeEndText != value)
                {
                    _periodeEndText = value; RaisePropertyChanged(() => PeriodeEndText);
                }
            }
        }

        private bool _isPeriodeTemplate = false;
        /// <summary>
        /// True only after a template with a non-zero hours or minutes duration has been applied.
        /// SaveStateSchedule clears it while a template is selected.
        /// </summary>
        public bool IsPeriodeTemplate
        {
            get
            {
                return _isPeriodeTemplate;
            }
            set
            {
                if (_isPeriodeTemplate != value)
                {
                    _isPeriodeTemplate = value;
                    RaisePropertyChanged(() => IsPeriodeTemplate);
                }
            }
        }


        /// <summary>
        /// Reads the begin phone and action fields directly, so it shows the default label until
        /// those lists exist and have checked items.
        /// </summary>
        public string BeginActionText
        {
            get
            {
                return GetScheduleActionsText(_selectedBeginPhones, _stateEmployeeScheduleBeginActions, "Start action");
            }
        }

        public string EndActionText
        {
            get
            {
                return GetScheduleActionsText(_selectedEndPhones, _stateEmployeeScheduleEndActions, "End action");
            }
        }

        /// <summary>
        /// Returns the label as "extensions - actions", using the checked phones' ExtensionMobile
        /// and the translated names of the checked actions. For example, phones 201 and 202 with
        /// actions A and B give "201, 202 - A, B". The guard makes sure both loops append at least
        /// one item, so each Remove always strips exactly the trailing ", ". In every other case,
        /// including null lists, the translated actionType is returned.
        /// </summary>
        private string GetScheduleActionsText(List<CheckablePhone> phones, List<CheckableEmployeeScheduleAction> actions, string actionType)
        {
            var translator = StaticTranslations.Instance;
            if (actions != null && actions.Any(a => a.IsChecked == true) && phones != null && phones.Any(p => p.IsChecked))
            {
                StringBuilder extensions = new StringBuilder();
                foreach (var s in phones.Where(s => s.IsChecked).Select(s => s.Phone))
                {
                    {
                        extensions.Append(s.ExtensionMobile).Append(", ");
                    }
                }
                // Replaces the last ", " separator before the " - " between extensions and
                // actions.
                extensions.Remove(extensions.Length - 2, 2);
                extensions.Append(" - ");
                foreach (var s in actions.Where(o => o.IsChecked == true))
                {
                    {
                        extensions.Append(translator.Translate(s.Action.PhoneAction.DTO.Name)).Append(", ");
                    }
                }
                extensions.Remove(extensions.Length - 2, 2);
                return extensions.ToString();
            }
            else
            {
                return translator.Translate(actionType);
            }
        }

        private bool _oldBeginAction;
        /// <summary>
        /// True by default and after ClearAll. It picks the side that SelectedPhones,
        /// StateEmployeeScheduleActions, CanRemoveActions, AcceptAction, RemovePhoneAction and
        /// MapPhoneActions work on.
        /// </summary>
        private bool _beginAction = true;
        public bool BeginAction
        {
            get { return _beginAction; }
            set
            {
                if (_beginAction != value)
                {
                    _beginAction = value;
                    RaisePropertyChanged(() => BeginAction);
                }
            }
        }

        /// <summary>
        /// Returns the field without building it, so it is null until StateEmployeeScheduleActions,
        /// SelectedPhones' companion code, a template or UpdateActionsWithStateSchedule has
        /// generated the list.
        /// </summary>
        public List<CheckableEmployeeScheduleAction> StateEmployeeScheduleBeginActions
        {
            get
            {
                return _stateEmployeeScheduleBeginActions;
            }
        }

        public List<CheckableEmployeeScheduleAction> StateEmployeeScheduleEndActions
        {
            get
            {
                return _stateEmployeeScheduleEndActions;
            }
        }

        /// <summary>
        /// Null means the list is not built yet. Several methods set these back to null so the next
        /// access regenerates every action unchecked.
        /// </summary>
        private List<CheckableEmployeeScheduleAction> _stateEmployeeScheduleBeginActions = null;
        private List<CheckableEmployeeScheduleAction> _stateEmployeeScheduleEndActions = null;
        /// <summary>
        /// Builds both lists on demand, then returns the active side in a fixed order of phone
        /// action IDs (3, 1, 5, 4, 7, 6, 10, 11, 8, 9), followed by every other action in its
        /// original order. A new list is returned on each read, but it holds the same item objects,
        /// so toggling a checkbox changes the underlying list.
        /// </summary>
        public List<CheckableEmployeeScheduleAction> StateEmployeeScheduleActions
        {
            get
            {
                if (_stateEmployeeScheduleBeginActions == null)
                {
                    GenerateBeginActions();
                }
                if (_stateEmployeeScheduleEndActions == null)
                {
                    GenerateEndActions();
                }
                List<CheckableEmployeeScheduleAction> result = new List<CheckableEmployeeScheduleAction>();
                var list = BeginAction ? _stateEmployeeScheduleBeginActions : _stateEmployeeScheduleEndActions;
                // FirstOrDefault adds a null entry in this slot when no action has the given ID.
                // Each of the ten lookups always adds exactly one entry.
                result.Add(list.FirstOrDefault(o => o.Action.PhoneAction.DTO.ID == 3));
                result.Add(list.FirstOrDefault(o => o.Action.PhoneAction.DTO.ID == 1));
                result.Add(list.FirstOrDefault(o => o.Action.PhoneAction.DTO.ID == 5));
                result.Add(list.FirstOrDefault(o => o.Action.PhoneAction.DTO.ID == 4));
                result.Add(list.FirstOrDefault(o => o.Action.PhoneAction.DTO.ID == 7));
                result.Add(list.FirstOrDefault(o => o.Action.PhoneAction.DTO.ID == 6));
                result.Add(list.FirstOrDefault(o => o.Action.PhoneAction.DTO.ID == 10));
                result.Add(list.FirstOrDefault(o => o.Action.PhoneAction.DTO.ID == 11));
                result.Add(list.FirstOrDefault(o => o.Action.PhoneAction.DTO.ID == 8));
                result.Add(list.FirstOrDefault(o => o.Action.PhoneAction.DTO.ID == 9));
                // Contains compares references, so each action already placed is skipped. For
                // example, twelve actions that include all ten IDs give the ten in fixed order,
                // then the remaining two in GetPhoneActions order.
                for (int i = 0; i < list.Count; i++)
                {
                    if (!result.Contains(list[i])) result.Add(list[i]);
                }
                return result;
            }
        }

        /// <summary>
        /// Null until generated. The begin and end lists hold separate CheckablePhone objects, so a
        /// phone can be checked for one side and not for the other.
        /// </summary>
        public List<CheckablePhone> _selectedBeginPhones = null;
        public List<CheckablePhone> _selectedEndPhones = null;
        /// <summary>
        /// Begin is built before end. When neither list exists, the begin list comes from the
        /// contact's non-DDI phones, and the end list then copies those phones and their check
        /// states.
        /// </summary>
        public List<CheckablePhone> SelectedPhones
        {
            get
            {
                if (_selectedBeginPhones == null)
                {
                    GenerateBeginPhones();
                }
                if (_selectedEndPhones == null)
                {
                    GenerateEndPhones();
                }
                return BeginAction ? _selectedBeginPhones : _selectedEndPhones;
            }
        }

        /// <summary>
        /// Depends on BeginAction, so the view must re-query it after the side changes;
        /// RaiseProperties raises it.
        /// </summary>
        public bool CanRemoveActions
        {
            get
            {
                if (BeginAction)
                {
                    return HasBeginActions;
                }
                return HasEndActions;
            }
        }

        public List<EnumDuration> PostponeOptions
        {
            get
            {
                return Enum.GetValues(typeof(EnumDuration)).OfType<EnumDuration>().ToList<EnumDuration>();
            }
        }

        private EnumDuration _oldSelectedPostponeOption;
        /// <summary>
        /// Used by AcceptPopupState. Its numeric value is read as a number of minutes unless it
        /// equals NoExtended.
        /// </summary>
        private EnumDuration _selectedPostponeOption;
        public EnumDuration SelectedPostponeOption
        {
            get
            {
                return _selectedPostponeOption;
            }
            set
            {
                if (_selectedPostponeOption != value)
                {
                    _selectedPostponeOption = value;
                    RaisePropertyChanged(() => SelectedPostponeOption);
                }
            }
        }

        private RelayCommand _openRepeatWindowCommand;
        /// <summary>
        /// Lazily created on first read and cached afterwards, like every other command property in
        /// this class.
        /// </summary>
        public RelayCommand OpenRepeatWindowCommand
        {
            get
            {
                if (_openRepeatWindowCommand == null)
                {
                    _openRepeatWindowCommand = new RelayCommand(OpenRepeatWindow);
                }
                return _openRepeatWindowCommand;
            }
        }

        public Action OpenRepeatWindowAction { get; set; }

        /// <summary>
        /// Prepares the recurrence the repeat window edits, then opens the window. A new recurrence
        /// gets default times; an existing one is left as is and only the no-end flag is derived
        /// from it.
        /// </summary>
        private void OpenRepeatWindow()
        {
            if (StateSchedule.Recurrence == null)
            {
                // Copies StartTime without its fraction of a second.
                var start = new DateTime(StartTime.Year, StartTime.Month, StartTime.Day, StartTime.Hour, StartTime.Minute, StartTime.Second);
                var end = EndTime;
                NewRecurrence = true;
                StateSchedule.Recurrence = new Recurrence(new Communicator.Services.DTO.Recurrence(), GlobalProperty.CurrentContext.DataContext);
                var startTime = start;
                var hour = DateTime.Now.Hour;
                StateSchedule.Recurrence.LocalStartTime = startTime.TimeOfDay;
                // The default end is two hours past the current hour, on the hour. For example, at
                // 14:37 it becomes 16:00, and the active period ends tomorrow. Both defaults are
                // replaced below when EndTime is set.
                StateSchedule.Recurrence.LocalEndTime = new TimeSpan(hour + 2, 0, 0);
                StateSchedule.Recurrence.LocalActiveFromDate = startTime.Date;
                StateSchedule.Recurrence.LocalActiveToDate = DateTime.Now.Date.AddDays(1);
                if (end.HasValue)
                {
                    var endTime = new DateTime(end.Value.Year, end.Value.Month, end.Value.Day, end.Value.Hour, end.Value.Minute, end.Value.Second);
                    StateSchedule.Recurrence.LocalEndTime = endTime.TimeOfDay;
                    StateSchedule.Recurrence.LocalActiveToDate = endTime.Date;
                }
                // A newly created recurrence always starts out with no end date, even when EndTime
                // gave it an ActiveToDate.
                NoEndDateRecurrence = true;
            }
            else
            {
                NewRecurrence = false;
                // An existing recurrence counts as having no end date exactly when its
                // ActiveToDate is null.
                NoEndDateRecurrence = !StateSchedule.Recurrence.LocalActiveToDate.HasValue;
            }
            OpenRepeatWindowAction?.Invoke();
        }

        private RelayCommand _acceptRepeatCommand;
        public RelayCommand AcceptRepeatCommand
        {
            get
            {
                if (_acceptRepeatCommand == null)
                {
                    _acceptRepeatCommand = new RelayCommand(AcceptRepeat);
                }
                return _acceptRepeatCommand;
            }
        }

        public Action CloseRepeatWindowAction { get; set; }

        /// <summary>
        /// Expects StateSchedule.Recurrence to be non-null, as OpenRepeatWindow guarantees before
        /// the window opens. On a failed check the window stays open, with whatever changes were
        /// already made.
        /// </summary>
        private void AcceptRepeat()
        {
            // Test requires at least one weekday to be ticked.
            if (!Test(StateSchedule.Recurrence))
            {
                MessageHandler.ShowErrorMessage("Invalid repeat", "Missing repeating days");
                return;
            }
            // The end date is cleared before the time check below, so it stays cleared even if
            // that check then rejects the input.
            if (NoEndDateRecurrence)
            {
                StateSchedule.Recurrence.LocalActiveToDate = null;
            }
            if (EndTime != null && EndTime < StartTime)
            {
                MessageHandler.ShowErrorMessage("Invalid repeat", "Enddate has to be after startdate");
                return;
            }
            // The window closes first; then the summary text and the end-time validation are
            // refreshed.
            CloseRepeatWindowAction?.Invoke();
            RaisePropertyChanged(() => RecurrenceText);
            RaisePropertyChanged(() => EndTime);
        }

        private RelayCommand _cancelRepeatCommand;
        public RelayCommand CancelRepeatCommand
        {
            get
            {
                if (_cancelRepeatCommand == null)
                {
                    _cancelRepeatCommand = new RelayCommand(CancelRepeat);
                }
                return _cancelRepeatCommand;
            }
        }

        /// <summary>
        /// A recurrence created for this dialog is dropped. An existing one gets its times and
        /// weekdays copied back from _oldStateSchedule.
        /// </summary>
        private void CancelRepeat()
        {
            if (NewRecurrence)
            {
                StateSchedule.Recurrence = null;
            }
            else
            {
                // When either schedule lacks a recurrence, MapRecurrence sets the snapshot's
                // recurrence to null instead and leaves the current one unchanged.
                MapRecurrence(_oldStateSchedule, ref _stateSchedule);
            }
            RaisePropertyChanged(() => StateSchedule);
            CloseRepeatWindowAction?.Invoke();
            RaisePropertyChanged(() => RecurrenceText);
            RaisePropertyChanged(() => EndTime);
        }

        private RelayCommand _removeRepeatCommand;
        public RelayCommand RemoveRepeatCommand
        {
            get
            {
                if (_removeRepeatCommand == null)
                {
                    _removeRepeatCommand = new RelayCommand(RemoveRepeat);
                }
                return _removeRepeatCommand;
            }
        }

        /// <summary>
        /// Drops the recurrence whether it was new or existing. SaveStateSchedule then keeps the
        /// planned start and end times, which it would clear if a recurrence were present.
        /// </summary>
        private void RemoveRepeat()
        {
            StateSchedule.Recurrence = null;
            CloseRepeatWindowAction?.Invoke();
            RaisePropertyChanged(() => RecurrenceText);
            RaisePropertyChanged(() => EndTime);
        }

        private RelayCommand _clearStateCommand;
        public RelayCommand ClearStateCommand
        {
            get
            {
                if (_clearStateCommand == null)
                {
                    _clearStateCommand = new RelayCommand(ClearAll);
                }
                return _clearStateCommand;
            }
        }

        public Action ClearSelectionsAction { get; set; }

        /// <summary>
        /// Resets the form to a blank schedule. StateSchedule is nulled first, so SetDefaultValues
        /// writes into a freshly built default. Nulling the template does not apply anything. The
        /// phone and action lists are nulled so they are regenerated unchecked from the contact's
        /// current phones. ClearSelectionsAction lets the view reset its own controls.
        /// </summary>
        private void ClearAll()
        {
            StateSchedule = null;
            SelectedTemplate = null;
            BeginAction = true;
            _selectedBeginPhones = null;
            _selectedEndPhones = null;
            _stateEmployeeScheduleBeginActions = null;
            _stateEmployeeScheduleEndActions = null;
            SetDefaultValues();
            RaiseProperties();
            ClearSelectionsAction?.Invoke();
        }

        private RelayCommand _acceptStateCommand;
        public RelayCommand AcceptStateCommand
        {
            get
            {
                if (_acceptStateCommand == null)
                {
                    _acceptStateCommand = new RelayCommand(AcceptState);
                }
                return _acceptStateCommand;
            }
        }

        /// <summary>
        /// HasErrors reads the last message the indexer produced. On success the schedule is saved
        /// and CancelStateAction is invoked to leave the form.
        /// </summary>
        private void AcceptState()
        {
            if (!HasErrors())
            {
                SaveStateSchedule();
                CancelStateAction?.Invoke();
            }
        }

        /// <summary>
        /// Requires SelectedContact to be an EmployeeElement, because the "as" cast is dereferenced
        /// for its ID. The steps run in order: normalise state IDs, rebuild actions from the
        /// checkbox lists, let the end option and the recurrence strip fields, flag overrule
        /// priority, then save, reset and reload.
        /// </summary>
        private void SaveStateSchedule()
        {
            StateSchedule.DTO.CompanyID = GlobalProperty.CurrentCompany.Id;
            StateSchedule.DTO.EmployeeID = (SelectedContact as EmployeeElement).ID;
            // A selected template clears the period flag.
            if (IsPeriodeTemplate && _selectedTemplate != null)
            {
                IsPeriodeTemplate = false;
            }
            // The "Keep existing" entry of StateCollection carries ID -1. It is sent as null,
            // meaning no state change at that point.
            if (StateSchedule.StartStateID == -1) StateSchedule.StartStateID = null;
            if (StateSchedule.EndStateID == -1) StateSchedule.EndStateID = null;
            // Actions are rebuilt only for lists that were built. Otherwise the actions already on
            // the schedule are kept unchanged.
            if (_stateEmployeeScheduleBeginActions != null)
            {
                StateSchedule.ClearBeginActions();
                AddActionsToState(StateSchedule, _stateEmployeeScheduleBeginActions, _selectedBeginPhones);
            }
            if (_stateEmployeeScheduleEndActions != null)
            {
                StateSchedule.ClearEndActions();
                AddActionsToState(StateSchedule, _stateEmployeeScheduleEndActions, _selectedEndPhones);
            }
            // With the OtherState end option the schedule has no planned end, and the end actions
            // are dropped even if they were just added above.
            if (SelectedScheduleEndOption == EnumOnScheduleEnd.OtherState)
            {
                StateSchedule.PlannedEndTime = null;
                StateSchedule.ClearEndActions();
            }

            // A recurrence takes precedence over the one-off planned times, so both are cleared.
            if (StateSchedule.Recurrence != null)
            {
                StateSchedule.PlannedStartTime = null;
                StateSchedule.PlannedEndTime = null;
            }

            // A start that is now or already past marks the schedule as overruling priority. For
            // example, a start of 10:00 submitted at 10:02 sets it.
            if (StateSchedule.PlannedStartTime != null && StateSchedule.PlannedStartTime <= DateTime.Now)
            {
                StateSchedule.DTO.OverrulePriority = true;
            }

            GlobalProperty.CurrentContext.CommunicatorHandler.SaveEmployeeStateSchedule(StateSchedule.DTO);
            // SelectedContact survives ClearAll, so the reload below still targets the same
            // employee.
            ClearAll();
            GetEmployeeStateSchedules(SelectedContact as EmployeeElement);
        }

        /// <summary>
        /// True when Error is non-empty. Error only holds the result of the most recent indexer
        /// call.
        /// </summary>
        public bool HasErrors()
        {
            return !String.IsNullOrEmpty(this.Error);
        }

        /// <summary>
        /// Adds one schedule action for each pair of checked phone and checked action. For example,
        /// two checked phones and three checked actions add six actions. Each one carries the
        /// phone's Extension and the action's PhoneActionID, flag and parameters. Null phones add
        /// nothing.
        /// </summary>
        private void AddActionsToState(EmployeeStateSchedule state, IList<CheckableEmployeeScheduleAction> list, IEnumerable<CheckablePhone> phones)
        {
            if (phones != null)
            {
                foreach (var phone in phones)
                {
                    if (phone.IsChecked)
                    {
                        foreach (var action in list)
                        {
                            if (action.IsChecked == true)
                            {
                                state.AddAction(new EmployeeStateScheduleAction(new Communicator.Services.DTO.EmployeeStateScheduleAction() { BeginAction = action.Action.DTO.BeginAction, ID = action.Action.DTO.ID, Extension = phone.Phone.Extension, Parameters = action.Action.DTO.Parameters.ToList(), PhoneActionID = action.Action.DTO.PhoneActionID }, action.Action.DataContext));
                            }
                        }
                    }
                }
            }
        }

        private RelayCommand _cancelStateCommand;
        public RelayCommand CancelStateCommand
        {
            get
            {
                if (_cancelStateCommand == null)
                {
                    _cancelStateCommand = new RelayCommand(CancelState);
                }
                return _cancelStateCommand;
            }
        }

        public Action CancelStateAction { get; set; }

        /// <summary>
        /// Discards every change, then lets the view close the form.
        /// </summary>
        private void CancelState()
        {
            ClearAll();
            CancelStateAction?.Invoke();
        }

        private RelayCommand _openPhoneBeginActionEditWindowCommand;
        public RelayCommand OpenPhoneBeginActionEditWindowCommand
        {
            get
            {
                if (_openPhoneBeginActionEditWindowCommand == null)
                {
                    _openPhoneBeginActionEditWindowCommand = new RelayCommand(OpenPhoneBeginActionEditWindow);
                }
                return _openPhoneBeginActionEditWindowCommand;
            }
        }

        public Action OpenPhoneActionEditWindowAction { get; set; }

        /// <summary>
        /// BeginAction is set before the window opens so its bindings read the begin lists.
        /// </summary>
        private void OpenPhoneBeginActionEditWindow()
        {
            BeginAction = true;
            OpenPhoneActionEditWindowAction?.Invoke();
        }

        private RelayCommand _openPhoneEndActionEditWindowCommand;
        public RelayCommand OpenPhoneEndActionEditWindowCommand
        {
            get
            {
                if (_openPhoneEndActionEditWindowCommand == null)
                {
                    _openPhoneEndActionEditWindowCommand = new RelayCommand(OpenPhoneEndActionEditWindow);
                }
                return _openPhoneEndActionEditWindowCommand;
            }
        }

        private void OpenPhoneEndActionEditWindow()
        {
            // Switches the shared window to the end lists before it opens.
            BeginAction = false;
            OpenPhoneActionEditWindowAction?.Invoke();
        }

        private RelayCommand<CheckableEmployeeScheduleAction> _changePhoneAction;
        /// <summary>
        /// The command body runs through RelayCommandHelper; whether it can execute is decided by
        /// the same helper.
        /// </summary>
        public RelayCommand<CheckableEmployeeScheduleAction> ChangePhoneAction
        {
            get
            {
                if (_changePhoneAction == null)
                {
                    _changePhoneAction = new RelayCommand<CheckableEmployeeScheduleAction>(
                        async action => await RelayCommandHelper.RunMethodAsync(() => ChangePhoneAction, _changePhoneAction, () => OnChangePhoneAction(action), 30),
                        action => RelayCommandHelper.GetCanExecuteBool(() => ChangePhoneAction));
                }
                return _changePhoneAction;
            }
        }

        /// <summary>
        /// Toggles the item in place. Because StateEmployeeScheduleActions returns the same
        /// objects, the change shows up in the begin or end list directly.
        /// </summary>
        private void OnChangePhoneAction(CheckableEmployeeScheduleAction action)
        {
            action.IsChecked = !action.IsChecked;
        }


        private RelayCommand _acceptActionCommand;
        public RelayCommand AcceptActionCommand
        {
            get
            {
                if (_acceptActionCommand == null)
                {
                    _acceptActionCommand = new RelayCommand(AcceptAction);
                }
                return _acceptActionCommand;
            }
        }

        public Action CloseActionWindowAction { get; set; }

        /// <summary>
        /// Requires at least one checked phone on the active side. The checkbox lists themselves
        /// are what SaveStateSchedule later turns into schedule actions; this method only syncs the
        /// snapshot, sets the Has flag and refreshes the labels.
        /// </summary>
        private void AcceptAction()
        {
            if (!SelectedPhones.Any(o => o.IsChecked))
            {
                MessageHandler.ShowErrorMessage("Missing phones", "Please select at least one phone");
                return;
            }
            // Copies the actions from StateSchedule into _oldStateSchedule, for the side chosen by
            // BeginAction.
            MapPhoneActions(StateSchedule, ref _oldStateSchedule);
            if (BeginAction)
            {
                HasBeginActions = true;
                RaisePropertyChanged(() => BeginActionText);
                RaisePropertyChanged(() => StateEmployeeScheduleBeginActions);
            }
            else
            {
                HasEndActions = true;
                RaisePropertyChanged(() => EndActionText);
                RaisePropertyChanged(() => StateEmployeeScheduleEndActions);
            }
            CloseActionWindowAction?.Invoke();
        }

        private RelayCommand _cancelActionCommand;
        public RelayCommand CancelActionCommand
        {
            get
            {
                if (_cancelActionCommand == null)
                {
                    _cancelActionCommand = new RelayCommand(CancelAction);
                }
                return _cancelActionCommand;
            }
        }

        /// <summary>
        /// Only re-raises the label, list and schedule notifications so the view reads the current
        /// values, then closes the window.
        /// </summary>
        private void CancelAction()
        {
            if (BeginAction)
            {
                RaisePropertyChanged(() => BeginActionText);
                RaisePropertyChanged(() => StateEmployeeScheduleBeginActions);
            }
            else
            {
                RaisePropertyChanged(() => EndActionText);
                RaisePropertyChanged(() => StateEmployeeScheduleEndActions);
            }
            RaisePropertyChanged(() => StateSchedule);
            CloseActionWindowAction?.Invoke();
        }

        private RelayCommand _removePhoneActionCommand;
        public RelayCommand RemovePhoneActionCommand
        {
            get
            {
                if (_removePhoneActionCommand == null)
                {
                    _removePhoneActionCommand = new RelayCommand(RemovePhoneAction);
                }
                return _removePhoneActionCommand;
            }
        }

        /// <summary>
        /// Clears the active side on the schedule and nulls its list, so the next access
        /// regenerates that side with every action unchecked.
        /// </summary>
        private void RemovePhoneAction()
        {
            if (BeginAction)
            {
                StateSchedule.ClearBeginActions();
                _stateEmployeeScheduleBeginActions = null;
                HasBeginActions = false;
                RaisePropertyChanged(() => BeginActionText);
                RaisePropertyChanged(() => StateEmployeeScheduleBeginActions);
            }
            else
            {
                StateSchedule.ClearEndActions();
                _stateEmployeeScheduleEndActions = null;
                HasEndActions = false;
                RaisePropertyChanged(() => EndActionText);
                RaisePropertyChanged(() => StateEmployeeScheduleEndActions);
            }
            CloseActionWindowAction?.Invoke();
        }


        private RelayCommand _acceptPopupStateCommand;
        public RelayCommand AcceptPopupStateCommand
        {
            get
            {
                if (_acceptPopupStateCommand == null)
                {
                    _acceptPopupStateCommand = new RelayCommand(AcceptPopupState);
                }
                return _acceptPopupStateCommand;
            }
        }

        public Action ClosePopupWindowAction { get; set; }

        /// <summary>
        /// Saves or postpones a state straight from the popup. Only begin actions are rebuilt here.
        /// Any exception is logged and swallowed, leaving the popup open and the form uncleared.
        /// </summary>
        private void AcceptPopupState()
        {
            try
            {
                if (SelectedContact.IsEmployee)
                {
                    if (!StateSchedule.PlannedStartTime.HasValue)
                    {
                        // A missing start is set one minute in the past so the schedule counts as
                        // already started. For example, at 12:00 it becomes 11:59.
                        StateSchedule.PlannedStartTime = DateTime.Now.AddMinutes(-1);
                    }
                    StateSchedule.DTO.CompanyID = GlobalProperty.CurrentCompany.Id;
                    StateSchedule.DTO.EmployeeID = (SelectedContact as EmployeeElement).ID;
                    // A null end state is sent as 0.
                    StateSchedule.EndStateID = !StateSchedule.EndStateID.HasValue ? 0 : StateSchedule.EndStateID;
                    if (_stateEmployeeScheduleBeginActions != null)
                    {
                        StateSchedule.ClearBeginActions();
                        AddActionsToState(StateSchedule, _stateEmployeeScheduleBeginActions, _selectedBeginPhones);
                    }
                    // NoExtended saves the DTO directly. Any other option calls PostponeState with
                    // the stateID passed to SetStateDTOID, not with the schedule.
                    if (SelectedPostponeOption == EnumDuration.NoExtended)
                    {
                        GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(StateSchedule.DTO);
                    }
                    else
                    {
                        var time = StateSchedule.PlannedStartTime.Value;
                        // The option's numeric value is added as minutes and the result converted
                        // to UTC. For example, an option with value 15 moves 11:59 local to 12:14
                        // local before conversion.
                        time = time.AddMinutes((int)SelectedPostponeOption);
                        var UTCTime = time.ToUniversalTime();
                        GlobalProperty.CurrentContext.CommunicatorHandler.PostponeState(stateID, UTCTime);
                    }
                    ClearAll();
                    ClosePopupWindowAction?.Invoke();
                }
                else
                {
                    // A contact that is not an employee shows an error, and nothing is saved or
                    // cleared.
                    MessageHandler.ShowErrorMessage("Invalid state", "The selected contact is not a proper employee");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "AcceptPopupState");
            }
        }


        /// <summary>
        /// Guards DeleteStateScheduleCommand against a second run while one deletion is awaited.
        /// The command's CanExecute returns false while it is set.
        /// </summary>
        private bool _isDeleteStateScheduleInProcess;
        private RelayCommand<EmployeeStateSchedule> _deleteStateScheduleCommand;
        public RelayCommand<EmployeeStateSchedule> DeleteStateScheduleCommand
        {
            get
            {
                if (_deleteStateScheduleCommand == null)
                {
                    _deleteStateScheduleCommand = new RelayCommand<EmployeeStateSchedule>(
                        async (schedule) =>
                        {
                            // Returns early if a deletion is already running. Raising
                            // CanExecuteChanged after setting the flag disables the bound control.
                            if (_isDeleteStateScheduleInProcess) return;
                            _isDeleteStateScheduleInProcess = true;
                            _deleteStateScheduleCommand.RaiseCanExecuteChanged();
                            try
                            {
                                await DeleteStateSchedule(schedule.DTO);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex, "DeleteStateScheduleCommand");
                            }
                            // Reached after the catch as well, so a failed deletion still
                            // re-enables the command.
                            _isDeleteStateScheduleInProcess = false;
                            _deleteStateScheduleCommand.RaiseCanExecuteChanged();
                        },
                        schedule => !_isDeleteStateScheduleInProcess
                        );
                }
                return _deleteStateScheduleCommand;
            }
        }

        private RelayCommand<EmployeeStateSchedule> _editStateScheduleCommand;
        public RelayCommand<EmployeeStateSchedule> EditStateScheduleCommand
        {
            get
            {
                if (_editStateScheduleCommand == null)
                {
                    _editStateScheduleCommand = new RelayCommand<EmployeeStateSchedule>(EditStateSchedule);
                }
                return _editStateScheduleCommand;
            }
        }

        /// <summary>
        /// Receives the schedule chosen in the list. This class does not load it into the form
        /// itself.
        /// </summary>
        public Action<EmployeeStateSchedule> EditStateScheduleAction { get; set; }

        private void EditStateSchedule(EmployeeStateSchedule schedule)
        {
            EditStateScheduleAction?.Invoke(schedule);
        }

        private string _error;
        /// <summary>
        /// Returns the value cached by the last indexer call and does no validation of its own.
        /// </summary>
        public string Error
        {
            get
            {
                return _error;
            }
        }
        /// <summary>
        /// Only StartTime and EndTime are validated, and a later check overwrites an earlier
        /// message. So with no recurrence, no start and no end, the result is "Starttime". Any
        /// other property name resets the cached error to empty, so HasErrors reflects whichever
        /// property the binding queried last.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                string error = string.Empty;
                if (propertyName == "EndTime" || propertyName == "StartTime")
                {
                    // End-time rules apply only when the schedule ends at a planned time, not
                    // under OtherState.
                    if (SelectedScheduleEndOption != EnumOnScheduleEnd.OtherState)
                    {
                        if (StateSchedule.PlannedEndTime == null && StateSchedule.Recurrence == null)
                        {
                            error = "Endtime is missing";
                        }
                        if (EndTime != null && EndTime < StartTime)
                        {
                            error = "Endtime cannot be before starttime";
                        }
                    }
                    // A recurrence stands in for a missing start time.
                    if (StateSchedule.Recurrence == null && StateSchedule.PlannedStartTime == null)
                    {
                        error = "Starttime";
                    }
                }
                _error = error;
                return error;
            }
        }

        private RelayCommand _openEditTemplatedCommand;
        public RelayCommand OpenEditTemplatedCommand
        {
            get
            {
                if (_openEditTemplatedCommand == null)
                {
                    _openEditTemplatedCommand = new RelayCommand(OpenEditTemplatesView);
                }
                return _openEditTemplatedCommand;
            }
        }

        public Action OpenEditTemplatesAction { get; set; }

        private void OpenEditTemplatesView()
        {
            OpenEditTemplatesAction?.Invoke();
        }

        private RelayCommand _acceptEditedStateScheduleCommand;
        public RelayCommand AcceptEditedStateScheduleCommand
        {
            get
            {
                if (_acceptEditedStateScheduleCommand == null)
                {
                    _acceptEditedStateScheduleCommand = new RelayCommand(AcceptEditedStateSchedule);
                }
                return _acceptEditedStateScheduleCommand;
            }
        }
        public Action CloseEditStateScheduleWindowAction { get; set; }

        /// <summary>
        /// Applies an edit by removing the stored schedule, blocking until removal and reload
        /// finish, then saving the edited copy as a new record. SaveStateSchedule already clears
        /// the form; OnViewLoaded resets it again and reloads the list.
        /// </summary>
        private void AcceptEditedStateSchedule()
        {
            if (!HasErrors())
            {
                DeleteStateSchedule(StateSchedule.DTO).Wait();
                StateSchedule.DTO.ID = 0; //Reset ID so new will be inserted into DB
                SaveStateSchedule();
                CloseEditStateScheduleWindowAction?.Invoke();
                OnViewLoaded();
            }
        }

        private RelayCommand _cancelEditedStateScheduleCommand;
        public RelayCommand CancelEditedStateScheduleCommand
        {
            get
            {
                if (_cancelEditedStateScheduleCommand == null)
                {
                    _cancelEditedStateScheduleCommand = new RelayCommand(CancelEditedStateSchedule);
                }
                return _cancelEditedStateScheduleCommand;
            }
        }

        private void CancelEditedStateSchedule()
        {
            CloseEditStateScheduleWindowAction?.Invoke();
        }

        private RelayCommand _deleteEditedStateScheduleCommand;
        public RelayCommand DeleteEditedStateScheduleCommand
        {
            get
            {
                if (_deleteEditedStateScheduleCommand == null)
                {
                    _deleteEditedStateScheduleCommand = new RelayCommand(DeleteEditedStateSchedule);
                }
                return _deleteEditedStateScheduleCommand;
            }
        }

        /// <summary>
        /// The removal is not awaited, so the window closes while removal and reload are still
        /// running on a pool thread.
        /// </summary>
        private void DeleteEditedStateSchedule()
        {
            DeleteStateSchedule(StateSchedule.DTO);
            CloseEditStateScheduleWindowAction?.Invoke();
        }

        /// <summary>
        /// Removes the DTO and refreshes the list on a pool thread. The refresh starts its own task
        /// and does not wait for it.
        /// </summary>
        private Task DeleteStateSchedule(Communicator.Services.DTO.EmployeeStateSchedule DTO)
        {
            return Task.Run(() =>
            {
                GlobalProperty.CurrentContext.CommunicatorHandler.RemoveDTO(DTO);
                GetEmployeeStateSchedules(SelectedContact as EmployeeElement);
            });
        }

        /// <summary>
        /// True when at least one weekday is ticked on the recurrence. A null recurrence is not
        /// handled.
        /// </summary>
        public bool Test(Recurrence recurrence)
        {
            return recurrence.Monday || recurrence.Tuesday || recurrence.Wednesday || recurrence.Thursday || recurrence.Friday || recurrence.Saturday || recurrence.Sunday;
        }

        /// <summary>
        /// Creates one unchecked begin item for every phone action, in DTO.Order. Each item gets
        /// parameters with ID -1 and no value, and is given the list it belongs to.
        /// </summary>
        private void GenerateBeginActions()
        {
            _stateEmployeeScheduleBeginActions = new List<CheckableEmployeeScheduleAction>();
            var list = GetPhoneActions();
            list.ForEach(o => _stateEmployeeScheduleBeginActions.Add(new CheckableEmployeeScheduleAction(GlobalProperty, false, new EmployeeStateScheduleAction(
                new Communicator.Services.DTO.EmployeeStateScheduleAction()
                {
                    BeginAction = true,
                    Parameters = MapPhoneParameter(o.DTO.Parameters),
                    PhoneActionID = o.DTO.ID,
                }, GlobalProperty.CurrentContext.DataContext), _stateEmployeeScheduleBeginActions)));
        }

        /// <summary>
        /// Same as GenerateBeginActions, but with BeginAction false and filling the end list.
        /// </summary>
        private void GenerateEndActions()
        {
            _stateEmployeeScheduleEndActions = new List<CheckableEmployeeScheduleAction>();
            var list = GetPhoneActions();
            list.ForEach(o => _stateEmployeeScheduleEndActions.Add(new CheckableEmployeeScheduleAction(GlobalProperty, false, new EmployeeStateScheduleAction(
                new Communicator.Services.DTO.EmployeeStateScheduleAction()
                {
                    BeginAction = false,
                    Parameters = MapPhoneParameter(o.DTO.Parameters),
                    PhoneActionID = o.DTO.ID,
                }, GlobalProperty.CurrentContext.DataContext), _stateEmployeeScheduleEndActions)));
        }

        /// <summary>
        /// The order here sets the order of the trailing items in StateEmployeeScheduleActions and
        /// the order of names in the action labels.
        /// </summary>
        private List<PhoneAction> GetPhoneActions()
        {
            return GlobalProperty.CurrentContext.DataContext.PhoneActions.OrderBy(x => x.DTO.Order).ToList();
        }

        /// <summary>
        /// Does nothing when the begin list exists. Otherwise it copies the end list's phones and
        /// check states if that list exists, or takes the contact's non-DDI phones unchecked.
        /// </summary>
        private void GenerateBeginPhones()
        {
            if (_selectedBeginPhones == null)
            {
                _selectedBeginPhones = new List<CheckablePhone>();
                if (_selectedEndPhones == null)
                {
                    var list = SelectedContact.PhonesAllMine.Where(p => p.IsDDINumber == false);
                    list.ToList().ForEach(o => _selectedBeginPhones.Add(new CheckablePhone(o, false)));
                }
                else
                {
                    _selectedEndPhones.ToList().ForEach(p => _selectedBeginPhones.Add(new CheckablePhone(p.Phone, p.IsChecked)));
                }
            }
        }
        /// <summary>
        /// Mirror of GenerateBeginPhones for the end list, copying from the begin list when that
        /// one exists.
        /// </summary>
        private void GenerateEndPhones()
        {
            if (_selectedEndPhones == null)
            {
                _selectedEndPhones = new List<CheckablePhone>();
                if (_selectedBeginPhones == null)
                {
                    var list = SelectedContact.PhonesAllMine.Where(p => p.IsDDINumber == false);
                    list.ToList().ForEach(o => _selectedEndPhones.Add(new CheckablePhone(o, false)));
                }
                else
                {
                    _selectedBeginPhones.ToList().ForEach(p => _selectedEndPhones.Add(new CheckablePhone(p.Phone, p.IsChecked)));
                }
            }
        }

        private void UpdateActionsWithStateSchedule()
        {
            UpdateActionsWithStateSchedule(StateSchedule);
        }

        /// <summary>
        /// Unchecks every begin and end action, then checks those whose PhoneActionID the schedule
        /// holds on that side. Extensions play no part in this match.
        /// </summary>
        private void UpdateActionsWithStateSchedule(EmployeeStateSchedule schedule)
        {
            if (StateEmployeeScheduleBeginActions == null)
            {
                GenerateBeginActions();
            }
            foreach (var item in StateEmployeeScheduleBeginActions)
            {
                item.IsChecked = false;
            }
            foreach (var item in StateEmployeeScheduleBeginActions)
            {
                if (schedule.BeginActionsContains(item.Action.DTO.PhoneActionID))
                {
                    item.IsChecked = true;
                }
            }

            if (StateEmployeeScheduleEndActions == null)
            {
                GenerateEndActions();
            }
            foreach (var item in StateEmployeeScheduleEndActions)
            {
                item.IsChecked = false;
            }
            foreach (var item in StateEmployeeScheduleEndActions)
            {
                if (schedule.EndActionsContains(item.Action.DTO.PhoneActionID))
                {
                    item.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Restores the values captured by TemporarySaveProperties. StateSchedule is replaced
        /// first, because the EndTime, StartTime and end-option setters write into it. A null
        /// snapshot leaves a fresh default schedule.
        /// </summary>
        public void ResetProperties()
        {
            if (_oldStateSchedule != null)
            {
                // CopyEmployeeStateSchedule replaces this instance with a new copy, so
                // StateSchedule does not become the snapshot object itself and later resets still
                // have it to copy from.
                EmployeeStateSchedule schedule = new EmployeeStateSchedule(_oldStateSchedule.DTO, _oldStateSchedule.DataContext);
                CopyEmployeeStateSchedule(_oldStateSchedule, ref schedule);
                StateSchedule = schedule;
            }
            else
            {
                StateSchedule = null;
            }
            EndTime = _oldEndTime;
            HasBeginActions = _oldHasBeginActions;
            HasEndActions = _oldHasEndActions;
            NoEndDateRecurrence = _oldNoEndDateRecurrence;
            SelectedScheduleEndOption = _oldScheduleEndOption;
            StartTime = _oldStartTime;
            BeginAction = _oldBeginAction;
            SelectedPostponeOption = _oldSelectedPostponeOption;
            RaiseProperties();
        }

        /// <summary>
        /// Captures the current form values and a copy of the current schedule, then makes a new
        /// copy of schedule the edited instance. The form's setters therefore write to that copy
        /// rather than to the instance passed in.
        /// </summary>
        private void TemporarySaveProperties(EmployeeStateSchedule schedule)
        {
            _oldEndTime = EndTime;
            _oldHasBeginActions = HasBeginActions;
            _oldHasEndActions = HasEndActions;
            _oldNoEndDateRecurrence = NoEndDateRecurrence;
            _oldScheduleEndOption = SelectedScheduleEndOption;
            _oldStartTime = StartTime;
            _oldBeginAction = BeginAction;
            _oldSelectedPostponeOption = SelectedPostponeOption;
            EmployeeStateSchedule newSchedule = new EmployeeStateSchedule(schedule.DTO, schedule.DataContext);
            CopyEmployeeStateSchedule(schedule, ref newSchedule);
            CopyEmployeeStateSchedule(StateSchedule, ref _oldStateSchedule);
            StateSchedule = newSchedule;
        }

        /// <summary>
        /// Call this when the edit window loads. It snapshots the form, then checks the phones and
        /// actions that match the schedule.
        /// </summary>
        public void OnEditStateScheduleViewLoaded(EmployeeStateSchedule schedule)
        {
            TemporarySaveProperties(schedule);
            RaiseProperties(schedule);
        }

        /// <summary>
        /// Resets the form, applies the defaults (again after ClearAll) and starts reloading the
        /// contact's schedules.
        /// </summary>
        public void OnViewLoaded()
        {
            ClearAll();
            SetDefaultValues();
            GetEmployeeStateSchedules(SelectedContact as EmployeeElement);
        }

        /// <summary>
        /// Reading StateSchedule here recreates a default schedule after ClearAll. The template
        /// field is cleared directly so the SelectedTemplate setter does not run.
        /// </summary>
        private void SetDefaultValues()
        {
            StartTime = GetDateTimeNow();
            SelectedScheduleEndOption = EnumOnScheduleEnd.OtherState;
            StateSchedule.Recurrence = null;
            RaisePropertyChanged(() => RecurrenceText);
            HasBeginActions = false;
            HasEndActions = false;
            _stateEmployeeScheduleBeginActions = null;
            _stateEmployeeScheduleEndActions = null;
            _selectedBeginPhones = null;
            _selectedEndPhones = null;
            RaisePropertyChanged(() => BeginActionText);
            RaisePropertyChanged(() => EndActionText);
            _selectedTemplate = null;
            IsPeriodeTemplate = false;
        }

        /// <summary>
        /// Fetches on a pool thread and assigns the list there, then raises FutureStateSchedules on
        /// the UI thread. A null contact yields an empty list.
        /// </summary>
        private void GetEmployeeStateSchedules(EmployeeElement contact)
        {
            Task.Run(() =>
            {
                if (contact != null)
                {
                    List<FutereStateViewModel> list = new List<FutereStateViewModel>();
                    foreach (var schedule in GlobalProperty.CurrentContext.CommunicatorHandler.GetEmployeeStateSchedules(contact.ID))
                    {
                        list.Add(new FutereStateViewModel(schedule));
                    }
                    FutureStateSchedules = list;
                }
                else
                {
                    FutureStateSchedules = new List<FutereStateViewModel>();
                }
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    RaisePropertyChanged(() => FutureStateSchedules);
                });
            });
        }

        /// <summary>
        /// Turns action parameters into schedule parameters, each with ID -1, the source
        /// parameter's ID and a null value. A null input gives an empty list.
        /// </summary>
        public List<Communicator.Services.DTO.EmployeeStateScheduleParameter> MapPhoneParameter(List<Communicator.Services.DTO.PhoneActionParameter> parameters)
        {
            List<Communicator.Services.DTO.EmployeeStateScheduleParameter> result = new List<Communicator.Services.DTO.EmployeeStateScheduleParameter>();
            if (parameters == null) return result;
            parameters.ForEach(o => result.Add(new Communicator.Services.DTO.EmployeeStateScheduleParameter()
            {
                ID = -1,
                PhoneActionParameterID = o.ID,
                Value = null
            }));
            return result;
        }

        /// <summary>
        /// Copies the start and end times and the seven weekday flags between existing recurrences.
        /// If either recurrence is null, the source's recurrence is set to null instead. A null
        /// schedule on either side does nothing.
        /// </summary>
        public void MapRecurrence(EmployeeStateSchedule source, ref EmployeeStateSchedule destination)
        {
            if (source != null && destination != null)
            {
                if (source.Recurrence != null && destination.Recurrence != null)
                {
                    destination.Recurrence.LocalEndTime = source.Recurrence.LocalEndTime;
                    destination.Recurrence.LocalStartTime = source.Recurrence.LocalStartTime;
                    destination.Recurrence.Monday = source.Recurrence.Monday;
                    destination.Recurrence.Tuesday = source.Recurrence.Tuesday;
                    destination.Recurrence.Wednesday = source.Recurrence.Wednesday;
                    destination.Recurrence.Thursday = source.Recurrence.Thursday;
                    destination.Recurrence.Friday = source.Recurrence.Friday;
                    destination.Recurrence.Saturday = source.Recurrence.Saturday;
                    destination.Recurrence.Sunday = source.Recurrence.Sunday;
                }
                else
                {
                    source.Recurrence = null;
                }
            }
        }

        /// <summary>
        /// Clears only the side chosen by BeginAction on destination, then appends every action
        /// that source lists through ActionsToList.
        /// </summary>
        public void MapPhoneActions(EmployeeStateSchedule source, ref EmployeeStateSchedule destination)
        {
            if (source != null && destination != null)
            {
                if (BeginAction)
                {
                    destination.ClearBeginActions();
                    destination.AddActionRange(source.ActionsToList());
                }
                else
                {
                    destination.ClearEndActions();
                    destination.AddActionRange(source.ActionsToList());
                }
            }
        }

        /// <summary>
        /// The incoming destination is never read. It is replaced by a new schedule over a fresh
        /// DTO in the source's DataContext, then filled from the action, recurrence, states and
        /// scalar fields of both the DTO and the model. source.DTO.Actions must be non-null.
        /// </summary>
        private void CopyEmployeeStateSchedule(EmployeeStateSchedule source, ref EmployeeStateSchedule destination)
        {
            destination = new EmployeeStateSchedule(new Communicator.Services.DTO.EmployeeStateSchedule(), source.DataContext);
            if (source.Action != null)
            {
                if (destination.Action == null) destination.Action = new PhoneAction(source.Action.DTO, source.Action.DataContext);
                destination.Action.DTO.ID = source.Action.DTO.ID;
                destination.Action.DTO.Name = source.Action.DTO.Name;
                destination.Action.DTO.Parameters = source.Action.DTO.Parameters.ToList();
                destination.Action.DTO.ReverseActionID = source.Action.DTO.ReverseActionID;
                destination.Action = new PhoneAction(source.Action.DTO, source.Action.DataContext);
            }

            // Recurrence fields are written on the model, on its DTO and on the schedule DTO's
            // recurrence. The source's DTO.Recurrence must therefore be set whenever its
            // Recurrence is.
            if (source.Recurrence != null)
            {
                if (destination.Recurrence == null) destination.Recurrence = new Recurrence(new Communicator.Services.DTO.Recurrence(), source.Recurrence.DataContext);
                destination.Recurrence.DTO.ActiveFromDate = source.Recurrence.DTO.ActiveFromDate;
                destination.Recurrence.DTO.ActiveToDate = source.Recurrence.DTO.ActiveToDate;
                destination.Recurrence.DTO.Friday = source.Recurrence.Friday;
                destination.Recurrence.DTO.ID = source.Recurrence.DTO.ID;
                destination.Recurrence.DTO.LocalEndTime = source.Recurrence.DTO.LocalEndTime;
                destination.Recurrence.DTO.LocalStartTime = source.Recurrence.DTO.LocalStartTime;
                destination.Recurrence.DTO.LocalTimezone = source.Recurrence.DTO.LocalTimezone;
                destination.Recurrence.DTO.Monday = source.Recurrence.DTO.Monday;
                destination.Recurrence.DTO.Saturday = source.Recurrence.DTO.Saturday;
                destination.Recurrence.DTO.Sunday = source.Recurrence.DTO.Sunday;
                destination.Recurrence.DTO.Thursday = source.Recurrence.DTO.Thursday;
                destination.Recurrence.DTO.Tuesday = source.Recurrence.DTO.Tuesday;
                destination.Recurrence.DTO.Wednesday = source.Recurrence.DTO.Wednesday;
                destination.Recurrence.Friday = source.Recurrence.Friday;
                destination.Recurrence.LocalActiveFromDate = source.Recurrence.LocalActiveFromDate;
                destination.Recurrence.LocalActiveToDate = source.Recurrence.LocalActiveToDate;
                destination.Recurrence.LocalEndTime = source.Recurrence.LocalEndTime;
                destination.Recurrence.LocalStartTime = source.Recurrence.LocalStartTime;
                destination.Recurrence.Monday = source.Recurrence.Monday;
                destination.Recurrence.Saturday = source.Recurrence.Saturday;
                destination.Recurrence.Sunday = source.Recurrence.Sunday;
                destination.Recurrence.Thursday = source.Recurrence.Thursday;
                destination.Recurrence.Tuesday = source.Recurrence.Tuesday;
                destination.Recurrence.Wednesday = source.Recurrence.Wednesday;
                destination.DTO.Recurrence.ActiveFromDate = source.DTO.Recurrence.ActiveFromDate;
                destination.DTO.Recurrence.ActiveToDate = source.DTO.Recurrence.ActiveToDate;
                destination.DTO.Recurrence.Friday = source.DTO.Recurrence.Friday;
                destination.DTO.Recurrence.ID = source.DTO.Recurrence.ID;
                destination.DTO.Recurrence.LocalEndTime = source.DTO.Recurrence.LocalEndTime;
                destination.DTO.Recurrence.LocalStartTime = source.DTO.Recurrence.LocalStartTime;
                destination.DTO.Recurrence.LocalTimezone = source.DTO.Recurrence.LocalTimezone;
                destination.DTO.Recurrence.Monday = source.DTO.Recurrence.Monday;
                destination.DTO.Recurrence.Saturday = source.DTO.Recurrence.Saturday;
                destination.DTO.Recurrence.Sunday = source.DTO.Recurrence.Sunday;
                destination.DTO.Recurrence.Thursday = source.DTO.Recurrence.Thursday;
                destination.DTO.Recurrence.Tuesday = source.DTO.Recurrence.Tuesday;
                destination.DTO.Recurrence.Wednesday = source.DTO.Recurrence.Wednesday;
            }

            if (source.State != null)
            {
                if (destination.State == null) destination.State = new EmployeeState(source.State.DataContext, source.State.DTO);
                destination.State.DTO.DefaultColor = source.State.DTO.DefaultColor;
                destination.State.DTO.ID = source.State.DTO.ID;
                destination.State.DTO.IsDefault = source.State.DTO.IsDefault;
                destination.State.DTO.Name = source.State.DTO.Name;
                destination.State.DTO.Priority = source.State.DTO.Priority;
            }

            if (source.EndState != null)
            {
                if (destination.EndState == null) destination.EndState = new EmployeeState(source.EndState.DataContext, source.EndState.DTO);
                destination.EndState.DTO.DefaultColor = source.EndState.DTO.DefaultColor;
                destination.EndState.DTO.ID = source.EndState.DTO.ID;
                destination.EndState.DTO.IsDefault = source.EndState.DTO.IsDefault;
                destination.EndState.DTO.Name = source.EndState.DTO.Name;
                destination.EndState.DTO.Priority = source.EndState.DTO.Priority;
            }

            destination.Description = source.Description;
            // A new list of the same action objects, so adding to or clearing the copy's list
            // leaves the source's list unchanged.
            destination.DTO.Actions = source.DTO.Actions.ToList();
            destination.DTO.CompanyID = source.DTO.CompanyID;
            destination.DTO.Description = source.DTO.Description;
            destination.DTO.EmployeeID = source.DTO.EmployeeID;
            destination.DTO.EndStateID = source.DTO.EndStateID;
            destination.DTO.EndStrategy = source.DTO.EndStrategy;
            destination.DTO.ID = source.DTO.ID;
            destination.DTO.Location = source.DTO.Location;
            destination.DTO.OverrulePriority = source.DTO.OverrulePriority;
            destination.DTO.PlannedEndTime = source.DTO.PlannedEndTime;
            destination.DTO.PlannedStartTime = source.DTO.PlannedStartTime;
            destination.DTO.StartStateID = source.DTO.StartStateID;
            //EndState
            destination.EndStateID = source.EndStateID;
            destination.EndStragtegy = source.EndStragtegy;
            destination.EndType = source.EndType;
            destination.Location = source.Location;
            destination.PhoneAction = source.PhoneAction;
            destination.PlannedEndTime = source.PlannedEndTime;
            destination.PlannedStartTime = source.PlannedStartTime;
            destination.StartStateID = source.StartStateID;
        }

        /// <summary>
        /// Raises everything for the current schedule, plus the planned-schedules list.
        /// </summary>
        public void RaiseProperties()
        {
            RaiseProperties(StateSchedule);
            RaisePropertyChanged(() => FutureStateSchedules);
        }

        /// <summary>
        /// Syncs the checkboxes to schedule, then raises every bound property. Any exception is
        /// logged and swallowed.
        /// </summary>
        public void RaiseProperties(EmployeeStateSchedule schedule)
        {
            try
            {
                // The getter is read only to make sure both phone lists are built.
                if (SelectedPhones == null){}
                // A phone is checked on either side when any action of the schedule, begin or end,
                // uses its extension and the phone is not a DDI number. Each such match also sets
                // that side's Has flag.
                if (_selectedBeginPhones != null)
                {
                    foreach (var select in _selectedBeginPhones)
                    {
                        select.IsChecked = false;
                        var sel = schedule.DTO.Actions;
                        foreach (var item in sel)
                        {
                            if (item.Extension == select.Phone.Extension && select.Phone.IsDDINumber == false)
                            {
                                select.IsChecked = true;
                                HasBeginActions = true;
                            }
                        }
                    }
                }

                if (_selectedEndPhones != null)
                {
                    foreach (var select in _selectedEndPhones)
                    {
                        select.IsChecked = false;
                        var sel = schedule.DTO.Actions;
                        foreach (var item in sel)
                        {
                            if (item.Extension == select.Phone.Extension && select.Phone.IsDDINumber == false)
                            {
                                select.IsChecked = true;
                                HasEndActions = true;
                            }
                        }
                    }
                }
                // The getter is read only to make sure both action lists are built.
                if (StateEmployeeScheduleActions == null){}
                if (_stateEmployeeScheduleBeginActions != null) UpdateActionsWithStateSchedule(schedule);
                RaisePropertyChanged(() => SelectedContact);
                RaisePropertyChanged(() => StateSchedule);
                RaisePropertyChanged(() => StateEmployeeScheduleActions);
                RaisePropertyChanged(() => SelectedTemplate);
                GlobalProperty.RaiseStateTemplateCollections();
                RaisePropertyChanged(() => FutureStateSchedules);
                RaisePropertyChanged(() => ScheduleEndOptions);
                RaisePropertyChanged(() => SelectedPhones);
                RaisePropertyChanged(() => PostponeOptions);
                RaisePropertyChanged(() => RecurrenceText);
                RaisePropertyChanged(() => StartTime);
                RaisePropertyChanged(() => EndTime);
                RaisePropertyChanged(() => SelectedScheduleEndOption);
                RaisePropertyChanged(() => StateEmployeeScheduleBeginActions);
                RaisePropertyChanged(() => StateEmployeeScheduleEndActions);
                RaisePropertyChanged(() => CanRemoveActions);
                RaisePropertyChanged(() => HasEndActions);
                RaisePropertyChanged(() => HasBeginActions);
                RaisePropertyChanged(() => BeginActionText);
                RaisePropertyChanged(() => EndActionText);
                StateSchedule.RaiseState();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "RaiseProperties(EmployeeStateSchedule schedule)");
            }
        }

        /// <summary>
        /// Current local time without its fraction of a second. For example, 10:15:42.731 becomes
        /// 10:15:42.000.
        /// </summary>
        private DateTime GetDateTimeNow()
        {
            var now = DateTime.Now;
            return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, 0);
        }

        /// <summary>
        /// Needs a template, a schedule and a selected contact; otherwise nothing changes. It
        /// copies the states, texts and times, then the template's phone actions.
        /// </summary>
        public void SetStateFromTemplate(StateTemplate template)
        {
            if (template != null && StateSchedule != null && SelectedContact != null)
            {
                StateSchedule.StartStateID = template.DTO.StartStateID;
                StateSchedule.Description = template.DTO.Description;
                StateSchedule.Location = template.DTO.Location;
                CalculateStartTimeAndEndtime(template);
                // The end state object is cleared; only EndStateID is set from the template.
                StateSchedule.EndState = null;
                if (template.EndState != null)
                {
                    StateSchedule.EndStateID = template.EndState.ID;
                }
                SelectedScheduleEndOption = template.EndStragtegy;
                // A non-null end state ID of 0 or less is replaced by the ID of StateCollection's
                // first entry, the "Keep existing" item built there. A null ID is kept.
                if (StateSchedule.EndStateID <= 0 && StateSchedule.EndStateID != null)
                {
                    if (StateCollection.Any())
                    {
                        StateSchedule.EndStateID = StateCollection.First().ID;
                    }
                }
                SetPhoneActionsFromTemplateToState(template);
                RaisePropertyChanged(() => StateSchedule);
                RaisePropertyChanged(() => SelectedScheduleEndOption);
            }
        }

        /// <summary>
        /// Sets the start from the template, or to now. It then sets the end from the template,
        /// pushing it forward so it falls after the start. A template duration overrides that end,
        /// and with neither end nor duration the end is one hour after the start.
        /// </summary>
        private void CalculateStartTimeAndEndtime(StateTemplate template)
        {
            IsPeriodeTemplate = false;
            if (template.StartTime != null)
            {
                StartTime = template.StartTime.Value;
                // A template start more than five minutes in the past moves one day ahead.
                // PlannedStartTime already equals StartTime here, so a template 08:00 applied at
                // 10:00 becomes 08:00 the next day.
                if (StartTime < DateTime.Now.AddMinutes(-5))
                {
                    StartTime = StateSchedule.PlannedStartTime.Value.AddDays(1);
                }
            }
            else
            {
                StartTime = GetDateTimeNow();
            }
            // Written straight to the schedule, so the EndTime setter does not run and
            // PeriodeEndText is not updated.
            StateSchedule.PlannedEndTime = template.EndTime;
            // An end before the start moves ahead a day, and a second day if still needed. For
            // example, start 22:00 and end 06:00 on the same day become 06:00 the next day.
            if (EndTime != null && EndTime < StartTime)
            {
                EndTime = EndTime.Value.AddDays(1);
                if (EndTime < StartTime)
                {
                    //Won't accept afternoon, so we set it to next day
                    EndTime = EndTime.Value.AddDays(1);
                }
            }
            // The duration counts from the start. For example, start 09:15 with 1 hour 30 minutes
            // gives an end of 10:45, sets IsPeriodeTemplate and the text "In 1 hour and 30
            // minutes".
            if (template.Hours > 0 || template.Minutes > 0)
            {
                var endTimeHour = StartTime;
                if (template.Hours > 0)
                {
                    endTimeHour = endTimeHour.AddHours(template.Hours);
                }
                if (template.Minutes > 0)
                {
                    endTimeHour = endTimeHour.AddMinutes(template.Minutes);
                }
                EndTime = endTimeHour;
                IsPeriodeTemplate = true;
                PeriodeEndText = GetEndText(template.Hours, template.Minutes);
            }
            else if (template.EndTime == null)
            {
                EndTime = StartTime.AddHours(1);
            }
        }

        /// <summary>
        /// The hours part appears only when hours is above 0, with the singular form for 1; the
        /// minutes part always appears. For example, (2, 0) gives "In 2 hours and 0 minutes" and
        /// (0, 45) gives "In 45 minutes", with each word translated.
        /// </summary>
        private string GetEndText(int hours, int minutes)
        {
            var translation = StaticTranslations.Instance;
            StringBuilder builder = new StringBuilder();
            builder.Append(translation.Translate("In")).Append(" ");
            if (hours > 0)
            {
                string text = hours == 1 ? "hour" : "hours";
                builder.Append(hours).Append(" ").Append(translation.Translate(text));
                builder.Append(" ").Append(translation.Translate("and")).Append(" ");
            }
            var text2 = minutes == 1 ? "minute" : "minutes";
            builder.Append(minutes).Append(" ").Append(translation.Translate(text2));
            return builder.ToString();
        }


        /// <summary>
        /// Runs only when the template has actions. It creates the missing phone and action lists,
        /// then applies the template to the begin side and then to the end side.
        /// </summary>
        public void SetPhoneActionsFromTemplateToState(StateTemplate template)
        {
            if (template.StateScheduleTemplateActions.Any())
            {
                if (_selectedBeginPhones == null)
                {
                    _selectedBeginPhones = new List<CheckablePhone>();
                }
                if (_stateEmployeeScheduleBeginActions == null)
                {
                    GenerateBeginActions();
                }
                SetPhoneActionsFromTemplateToState(template, true, _selectedBeginPhones, _stateEmployeeScheduleBeginActions);
                if (_selectedEndPhones == null)
                {
                    _selectedEndPhones = new List<CheckablePhone>();
                }
                if (_stateEmployeeScheduleEndActions == null)
                {
                    GenerateEndActions();
                }
                SetPhoneActionsFromTemplateToState(template, false, _selectedEndPhones, _stateEmployeeScheduleEndActions);
            }
        }

        /// <summary>
        /// Rebuilds phones unchecked from SelectedContact.Phones, keeping the same list object so
        /// SelectedPhones and the labels read it. It then checks each template action of this side
        /// together with the phone that has the matching extension, or the default phone.
        /// </summary>
        private void SetPhoneActionsFromTemplateToState(StateTemplate template, bool beginAction, List<CheckablePhone> phones, List<CheckableEmployeeScheduleAction> actionList)
        {
            phones.Clear();
            var list = SelectedContact.Phones;
            list.ToList().ForEach(o => phones.Add(new CheckablePhone(o, false)));
            var templateActions = template.StateScheduleTemplateActions.Where(a => a.BeginAction == beginAction);
            if (templateActions.Any())
            {
                foreach (var templateAction in templateActions)
                {
                    // Matched by PhoneAction ID; null when no generated action has that ID.
                    CheckableEmployeeScheduleAction ceActions = actionList.Where(a => a.Action.PhoneAction.DTO.ID == templateAction.DTO.PhoneActionID).FirstOrDefault();
                    var phonesInSchedule = phones.Where(p => p.Phone.Extension == templateAction.DTO.Extension);
                    CheckablePhone mPhone = phonesInSchedule.FirstOrDefault();
                    // No phone matched the saved extension, so the employee's default extension is
                    // tried.
                    if (mPhone == null)
                    {
                        //If mPhone == null no saved phone was valid, get user's current selected phone
                        mPhone = GetDefaultPhone(phones);
                    }
                    // Only when both the action and a phone are found are they checked. Earlier
                    // check states in actionList are not cleared first.
                    if (ceActions != null && mPhone != null)
                    {
                        ceActions.IsChecked = true;
                        mPhone.IsChecked = true;
                    }
                    // The side's flag is set and its label raised for every template action, even
                    // one that found no match.
                    if (beginAction)
                    {
                        HasBeginActions = true;
                        RaisePropertyChanged(() => BeginActionText);
                    }
                    else
                    {
                        HasEndActions = true;
                        RaisePropertyChanged(() => EndActionText);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the communicator for the employee's default extension. If there is none, it falls
        /// back to the first phone's extension and returns the phone with that extension, or null
        /// when nothing matches or the list is empty.
        /// </summary>
        private CheckablePhone GetDefaultPhone(List<CheckablePhone> phones)
        {
            string defaultExtention = string.Empty;
            Task<string> defaultExtentionTask = GlobalProperty.CurrentContext.CommunicatorHandler.GetDefaultExtensionAsync((SelectedContact as EmployeeElement).ID);
            // Blocks the calling thread for up to two seconds; a slower answer is ignored.
            defaultExtentionTask.Wait(new TimeSpan(0, 0, 2));
            if (defaultExtentionTask.IsCompleted)
            {
                defaultExtention = defaultExtentionTask.Result;
            }
            if (string.IsNullOrEmpty(defaultExtention) && phones.Any())
            {
                defaultExtention = phones.First().Phone.Extension;
            }
            return phones.Where(p => p.Phone.Extension == defaultExtention).FirstOrDefault();
        }

        /// <summary>
        /// Stores the ID that AcceptPopupState passes to PostponeState on the postpone path.
        /// </summary>
        public void SetStateDTOID(int DTOStateID)
        {
            stateID = DTOStateID;
        }
        /// <summary>
        /// Stays -1 until SetStateDTOID is called.
        /// </summary>
        private int stateID = -1;
    }
}

/*
 * A view model for listing, creating, editing, deleting and reordering state templates, and for
 * choosing phone actions that run at the start and end of a template's schedule. The selected
 * template sits in EditStateTemplate. The edit commands call BeginEdit on it and rebuild checkable
 * lists of phone actions and phones for both the start and end side. BeginAction picks which side
 * the action window works on, and Accept, Cancel or Remove settle that side. OkEditStateTemplate
 * then writes every checked phone and action pair into the template, saves it through
 * CommunicatorHandler and reloads the list. Windows open and close only through the Action
 * delegates that the view assigns.
 */
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using Models;
using EmployeeState = Models.EmployeeState;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ViewModels.Globals;
using GalaSoft.MvvmLight.CommandWpf;
using ViewModels.Handlers;
using Helpers;

namespace ViewModels
{
    public class StateTemplatesViewModel : ViewModelBase
    {
        public StateTemplatesViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
            // Any template update from the handler re-normalizes both collections' ordering and
            // refreshes their bindings.
            GlobalProperty.CurrentContext.CommunicatorHandler.StateTemplateUpdated += CurrentContext_StateTemplateUpdated;
            Task.Run(() =>
            {
                // Ordering is normalized off the UI thread at startup. The global call is written
                // on the left of the || so it always runs; with the operands swapped, a change in
                // the private list would skip the global one.
                var privateChanged = StateTemplate.UpdateCollectionOrder(GlobalProperty.PrivateStateTemplateCollection.AsEnumerable());
                var globalChanged = StateTemplate.UpdateCollectionOrder(GlobalProperty.GlobalStateTemplateCollection.AsEnumerable()) || privateChanged;
                if (globalChanged)
                    GlobalProperty.SaveStateTemplates();

                GlobalProperty.RaiseStateTemplateCollections();
            });
        }

        public IGlobalProperty GlobalProperty { get; private set; }

        public IContactNode SelectedContact { get { return GlobalProperty.SelectedContact; } }

        private StateTemplate _editStateTemplate;
        public StateTemplate EditStateTemplate
        {
            get
            {
                return _editStateTemplate;
            }
            set
            {
                // Setting the same instance again raises nothing, so bindings are not refreshed.
                if (_editStateTemplate != value)
                {
                    _editStateTemplate = value;
                    // A template whose name is the literal default is shown under its translated
                    // form. This rewrites the DTO name, so a later save stores the translated
                    // text.
                    if (_editStateTemplate != null && _editStateTemplate.DTO.Name == "New template")
                    {
                        _editStateTemplate.DTO.Name = StaticTranslations.Instance.Translate("New template");
                    }
                    RaisePropertyChanged(() => EditStateTemplate);
                    // CanEditGlobal depends on the selected template, so it is raised together
                    // with it.
                    RaisePropertyChanged(() => CanEditGlobal);
                }
            }
        }

        public bool CanCreateGlobalTemplate
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.TemplateCompanyWideWriteEdit);
            }
        }

        /// <summary>
        /// A private template can always be edited. A global one, or no selection at all, needs the
        /// company-wide template right.
        /// </summary>
        public bool CanEditGlobal
        {
            get
            {
                if (EditStateTemplate != null && !EditStateTemplate.IsGlobal)
                {
                    return true;
                }
                return GlobalProperty.HaveAccess(Functions.TemplateCompanyWideWriteEdit);
            }
        }

        /// <summary>
        /// Used only for change detection in the setter; the getter rebuilds it from the DTO on
        /// every read.
        /// </summary>
        private bool? _isGlobalTemplate;
        public bool IsGlobalTemplate
        {
            get
            {
                if (EditStateTemplate != null)
                {
                    // A template counts as global exactly when its DTO has no EmployeeID.
                    _isGlobalTemplate = EditStateTemplate.DTO.EmployeeID == null;
                }
                else
                {
                    _isGlobalTemplate = false;
                }
                return _isGlobalTemplate.GetValueOrDefault();
            }
            set
            {
                // Writes the choice straight into the DTO: null makes the template global, and the
                // current employee's ID makes it private.
                if (EditStateTemplate != null)
                {
                    if (value)
                    {
                        EditStateTemplate.DTO.EmployeeID = null;
                    }
                    else
                    {
                        EditStateTemplate.DTO.EmployeeID = GlobalProperty.Employee.ID;
                    }
                }
                if (_isGlobalTemplate != value)
                {
                    _isGlobalTemplate = value;
                    RaisePropertyChanged(() => IsGlobalTemplate);
                }
            }
        }

        /// <summary>
        /// Starts true, so the action lists and phones resolve to the start side until an end-side
        /// command switches it.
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

        public IEnumerable<EmployeeState> StateCollection
        {
            get
            {
                // Hides the state named "Not registered" and builds a new list, sorted by ID, on
                // every read.
                return GlobalProperty.CurrentContext.DataContext.EmployeeStates.Where(o => o.Name != "Not registered").OrderBy(x => x.ID).ToList();
            }
        }

        /// <summary>
        /// This and the timing properties below forward to EditStateTemplate, so they need a
        /// template to be selected before they are read or bound.
        /// </summary>
        public DateTime? StartTime
        {
            get
            {
                return EditStateTemplate.StartTime;
            }
            set
            {
                if (EditStateTemplate.StartTime != value)
                {
                    EditStateTemplate.StartTime = value;
                    RaisePropertyChanged(() => StartTime);
                }
            }
        }

        public DateTime? EndTime
        {
            get
            {
                return EditStateTemplate.EndTime;
            }
            set
            {
                if (EditStateTemplate.EndTime != value)
                {
                    EditStateTemplate.EndTime = value;
                    RaisePropertyChanged(() => EndTime);
                }
            }
        }

        public int Minutes
        {
            get
            {
                return EditStateTemplate.Minutes;
            }
            set
            {
                if (EditStateTemplate.Minutes != value)
                {
                    EditStateTemplate.Minutes = value;
                    RaisePropertyChanged(() => Minutes);
                    // HasEndTime is computed from Hours and Minutes, so it must be raised whenever
                    // either one changes.
                    RaisePropertyChanged(() => HasEndTime);
                }
            }
        }

        public int Hours
        {
            get
            {
                return EditStateTemplate.Hours;
            }
            set
            {
                if (EditStateTemplate.Hours != value)
                {
                    EditStateTemplate.Hours = value;
                    RaisePropertyChanged(() => Hours);
                    RaisePropertyChanged(() => HasEndTime);
                }
            }
        }

        public bool HasEndTime
        {
            get
            {
                // True only when both parts are zero. For example, Hours 0 and Minutes 15 gives
                // false, and 0 and 0 gives true.
                return Hours == 0 && Minutes == 0;
            }
        }

        public List<EnumOnScheduleEnd> ScheduleEndOptions
        {
            get
            {
                // Lists every value of the enum, in declaration order, as a new list on each read.
                return Enum.GetValues(typeof(EnumOnScheduleEnd)).OfType<EnumOnScheduleEnd>().ToList();
            }
        }

        public EnumOnScheduleEnd SelectedScheduleEndOption
        {
            get
            {
                return EditStateTemplate.EndStragtegy;
            }
            set
            {
                if (EditStateTemplate.EndStragtegy != value)
                {
                    EditStateTemplate.EndStragtegy = value;
                    RaisePropertyChanged(() => SelectedScheduleEndOption);
                    // EndTime is raised as well so that its bindings re-read it after the end
                    // strategy changes.
                    RaisePropertyChanged(() => EndTime);
                }
            }
        }

        /// <summary>
        /// Checkable entries for the start-side actions, created on first access and refilled by
        /// GenerateScheduleTemplateActions.
        /// </summary>
        private List<CheckableScheduleTemplateAction> _stateEmployeeScheduleBeginActions;
        public List<CheckableScheduleTemplateAction> StateEmployeeScheduleBeginActions
        {
            get
            {
                if (_stateEmployeeScheduleBeginActions == null)
                {
                    _stateEmployeeScheduleBeginActions = new List<CheckableScheduleTemplateAction>();
                }
                return _stateEmployeeScheduleBeginActions;
            }
        }

        private List<CheckableScheduleTemplateAction> _stateEmployeeScheduleEndActions;
        public List<CheckableScheduleTemplateAction> StateEmployeeScheduleEndActions
        {
            get
            {
                if (_stateEmployeeScheduleEndActions == null)
                {
                    _stateEmployeeScheduleEndActions = new List<CheckableScheduleTemplateAction>();
                }
                return _stateEmployeeScheduleEndActions;
            }
        }

        public List<CheckableScheduleTemplateAction> StateEmployeeScheduleActions
        {
            get
            {
                // Reads the backing fields directly, so this is null for a side whose list has not
                // yet been created by its getter or by NewStateTemplate.
                return BeginAction ? _stateEmployeeScheduleBeginActions : _stateEmployeeScheduleEndActions;
            }
        }

        private List<CheckablePhone> _selectedBeginPhones;
        public List<CheckablePhone> SelectedBeginPhones
        {
            get
            {
                if (_selectedBeginPhones == null)
                {
                    _selectedBeginPhones = new List<CheckablePhone>();
                }
                return _selectedBeginPhones;
            }
        }
        private List<CheckablePhone> _selectedEndPhones;
        public List<CheckablePhone> SelectedEndPhones
        {
            get
            {
                if (_selectedEndPhones == null)
                {
                    _selectedEndPhones = new List<CheckablePhone>();
                }
                return _selectedEndPhones;
            }
        }

        /// <summary>
        /// Returns the phone list for the side chosen by BeginAction, creating it if needed.
        /// </summary>
        public List<CheckablePhone> SelectedPhones
        {
            get
            {
                if (BeginAction)
                {
                    return SelectedBeginPhones;
                }
                else
                {
                    return SelectedEndPhones;
                }
            }
        }

        /// <summary>
        /// Wraps one schedule action with a tri-state check and editable parameters. It keeps a
        /// link to the list it belongs to so it can update its reverse action's check.
        /// </summary>
        public class CheckableScheduleTemplateAction : ObservableObject
        {
            public CheckableScheduleTemplateAction(IGlobalProperty globalProperty, bool? isChecked, StateScheduleTemplateAction action, List<CheckableScheduleTemplateAction> parentList)
            {
                Constructor(isChecked, action, globalProperty, parentList);
            }

            /// <summary>
            /// IsChecked is assigned before ParentList and Action, so the reverse-action logic in
            /// the setter is skipped during construction.
            /// </summary>
            private void Constructor(bool? isChecked, StateScheduleTemplateAction action, IGlobalProperty globalProperty, List<CheckableScheduleTemplateAction> parentList)
            {
                IsChecked = isChecked;
                Parameters = new List<StateTemplateActionParameterInfo>();
                // Each DTO parameter is wrapped for display, with its name resolved through the
                // data context.
                action.DTO.Parameters.ForEach(o => Parameters.Add(new StateTemplateActionParameterInfo(globalProperty, new StateTemplateActionParameter(o, globalProperty.CurrentContext.DataContext))));
                Action = action;
                ParentList = parentList;
            }

            private List<CheckableScheduleTemplateAction> ParentList { get; set; }

            private bool? _isChecked;
            public bool? IsChecked
            {
                get
                {
                    return _isChecked;
                }
                set
                {
                    // Checking this entry sets its reverse action to null, which is indeterminate.
                    // Unchecking sets the reverse to false. The reverse is the entry whose
                    // PhoneAction ID equals this action's ReverseActionID.
                    if (ParentList != null)
                    {
                        if (value.GetValueOrDefault() == true)
                            ParentList.FirstOrDefault(o => o.Action.PhoneAction.DTO.ID == Action.PhoneAction.DTO.ReverseActionID)?.SetIsChecked(null);
                        else
                            ParentList.FirstOrDefault(o => o.Action.PhoneAction.DTO.ID == Action.PhoneAction.DTO.ReverseActionID)?.SetIsChecked(false);
                    }
                    _isChecked = value;
                    RaisePropertyChanged(() => IsChecked);
                }
            }

            public StateScheduleTemplateAction Action { get; set; }

            public List<StateTemplateActionParameterInfo> Parameters { get; set; }

            /// <summary>
            /// Sets the check and raises the change without touching the reverse action, so two
            /// linked entries cannot keep updating each other.
            /// </summary>
            public void SetIsChecked(bool? value)
            {
                _isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }

        /// <summary>
        /// Exposes one action parameter's display name and its editable value.
        /// </summary>
        public class StateTemplateActionParameterInfo
        {
            public StateTemplateActionParameterInfo(IGlobalProperty globalProperty, StateTemplateActionParameter parameter)
            {
                GlobalProperty = globalProperty;
                Parameter = parameter;
            }

            IGlobalProperty GlobalProperty { get; set; }
            StateTemplateActionParameter Parameter { get; set; }

            public string Name
            {
                get
                {
                    // Looks up the parameter definition by ID on every read; a matching entry must
                    // exist in PhoneActionParameterCollection.
                    return GlobalProperty.CurrentContext.DataContext.PhoneActionParameterCollection.FirstOrDefault(o => o.DTO.ID == Parameter.DTO.PhoneActionParameterID).DTO.Name;
                }
            }

            public string Value
            {
                get
                {
                    return Parameter.DTO.Value;
                }
                set
                {
                    // Edits go directly into the underlying DTO.
                    Parameter.DTO.Value = value;
                }
            }
        }

        /// <summary>
        /// A phone of the selected contact together with whether start or end actions should run on
        /// it.
        /// </summary>
        public class CheckablePhone
        {
            public CheckablePhone(IPhoneItem phone, bool isChecked)
            {
                IsChecked = isChecked;
                Phone = phone;
            }

            public bool IsChecked { get; set; }

            public IPhoneItem Phone { get; set; }
        }

        #region Commands

        #region NewStateTemplateCommand

        RelayCommand _newStateTemplateCommand;

        public RelayCommand NewStateTemplateCommand
        {
            get
            {
                if (_newStateTemplateCommand == null)
                {
                    _newStateTemplateCommand = new RelayCommand(NewStateTemplate);
                }
                return _newStateTemplateCommand;
            }
        }

        public Action OpenEditStateTemplate { get; set; }

        /// <summary>
        /// Creates a template for the selected contact and company, places it at the end of its
        /// collection, then opens it for editing.
        /// </summary>
        private void NewStateTemplate()
        {
            var newEST = new EmployeeStateScheduleTemplate();
            // The selected contact is cast to the employee model to take its ID, so the new
            // template starts with an owner.
            newEST.EmployeeID = ((ModelBase<Communicator.Services.DTO.Employee>)GlobalProperty.SelectedContact).DTO.ID;
            newEST.CompanyID = GlobalProperty.CurrentCompany.DTO.ID;
            newEST.Actions = new List<EmployeeStateScheduleTemplateAction>();
            var newStateTemplate = new StateTemplate(newEST, GlobalProperty.CurrentContext.DataContext);
            var list = newStateTemplate.IsGlobal ? GlobalProperty.GlobalStateTemplateCollection : GlobalProperty.PrivateStateTemplateCollection;
            // The new template goes after the highest existing order. For example, orders 1, 2 and
            // 5 give 6; an empty list gives 1.
            newStateTemplate.Order = 1 + (list.Any() ? list.Max(t => t.Order) : 0);
            GlobalProperty.CurrentContext.DataContext.StateTemplates.Add(newStateTemplate);
            // A failure while reordering or saving is only logged, and editing of the new template
            // still goes ahead.
            try
            {
                var changed = StateTemplate.UpdateCollectionOrder(list);
                if (changed)
                    GlobalProperty.SaveStateTemplates();
                GlobalProperty.RaiseStateTemplateCollections();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }
            EditStateTemplate = newStateTemplate;
            EditStateTemplate.BeginEdit();
            // Fresh lists are created so that nothing from a previously edited template carries
            // over before the lists are regenerated.
            _stateEmployeeScheduleBeginActions = new List<CheckableScheduleTemplateAction>();
            _stateEmployeeScheduleEndActions = new List<CheckableScheduleTemplateAction>();
            GenerateScheduleTemplateAction();
            if (OpenEditStateTemplate != null)
            {
                OpenEditStateTemplate();
            }
        }

        #endregion

        #region RemoveStateTemplateCommand

        RelayCommand _removeStateTemplateCommand;

        public RelayCommand RemoveStateTemplateCommand
        {
            get
            {
                if (_removeStateTemplateCommand == null)
                {
                    _removeStateTemplateCommand = new RelayCommand(RemoveStateTemplate);
                }
                return _removeStateTemplateCommand;
            }
        }

        private void RemoveStateTemplate()
        {
            try
            {
                // Does nothing when no template is selected. After the DTO is removed, the list is
                // reloaded and the selection cleared.
                if (EditStateTemplate != null)
                {
                    GlobalProperty.CurrentContext.CommunicatorHandler.RemoveDTO(EditStateTemplate.DTO);
                    LoadStateTemplates();
                    EditStateTemplate = null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }
        }

        #endregion

        #region EditStateTemplateCommand

        RelayCommand _editStateTemplateCommand;

        public RelayCommand EditStateTemplateCommand
        {
            get
            {
                if (_editStateTemplateCommand == null)
                {
                    _editStateTemplateCommand = new RelayCommand(SetEditStateTemplate);
                }
                return _editStateTemplateCommand;
            }
        }

        public void SetEditStateTemplate()
        {
            // BeginEdit comes before the lists are built and the window opens, which gives the
            // template's own cancel something to return to.
            if (EditStateTemplate != null)
            {
                EditStateTemplate.BeginEdit();
                GenerateScheduleTemplateAction();
                if (OpenEditStateTemplate != null)
                {
                    OpenEditStateTemplate();
                }
            }
        }

        /// <summary>
        /// Rebuilds both sides from the template. Each Has flag is true when at least one action on
        /// that side ends up checked. It needs a selected contact with a default extension.
        /// </summary>
        public void GenerateScheduleTemplateAction()
        {
            GenerateScheduleTemplateActions(StateEmployeeScheduleBeginActions, EditStateTemplate, SelectedContact.DefaultExtension.Extension, SelectedBeginPhones, true);
            HasBeginActions = StateEmployeeScheduleBeginActions.Any(a => a.IsChecked.GetValueOrDefault());

            GenerateScheduleTemplateActions(StateEmployeeScheduleEndActions, EditStateTemplate, SelectedContact.DefaultExtension.Extension, SelectedEndPhones, false);
            HasEndActions = StateEmployeeScheduleEndActions.Any(a => a.IsChecked.GetValueOrDefault());
        }

        #endregion

        #region OpenEditWindowCommand

        RelayCommand _openPhoneBeginActionEditWindowCommand;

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

        private void OpenPhoneBeginActionEditWindow()
        {
            // Switches the action window to the start side. Every template action, start and end,
            // gets BeginEdit so CancelAction can undo changes made in the window.
            BeginAction = true;
            foreach (var o in EditStateTemplate.StateScheduleTemplateActions)
            {
                o.BeginEdit();
            }
            if (OpenPhoneActionEditWindowAction != null)
            {
                OpenPhoneActionEditWindowAction();
            }
        }

        /// <summary>
        /// Rebuilds one side's checkable actions and phones. It first adds one unchecked entry per
        /// known phone action, in Order, each with the default extension and blank parameters. It
        /// then checks the entries and phones that match the template's stored actions for that
        /// side.
        /// </summary>
        public void GenerateScheduleTemplateActions(List<CheckableScheduleTemplateAction> scheduleTemplateActions, StateTemplate stateTemplate, string defaultExtension, List<CheckablePhone> selectedPhones, bool beginAction)
        {
            scheduleTemplateActions.Clear();
            List<Models.PhoneAction> phoneActions = GetPhoneActions();
            // Every entry gets the same list as its parent, so the reverse-action linking in
            // IsChecked can find its partner.
            phoneActions.ForEach(o => scheduleTemplateActions.Add(new CheckableScheduleTemplateAction(GlobalProperty, false, new StateScheduleTemplateAction(new EmployeeStateScheduleTemplateAction { BeginAction = beginAction, Extension = defaultExtension, Parameters = MapPhoneParameter(o.DTO.Parameters), PhoneActionID = o.DTO.ID }, GlobalProperty.CurrentContext.DataContext), scheduleTemplateActions)));

            selectedPhones.Clear();
            // Offers all of the contact's phones except DDI numbers, each unchecked.
            SelectedContact.PhonesAllMine.Where(x => !x.IsDDINumber).ToList().ForEach(o => selectedPhones.Add(new CheckablePhone(o, false)));
            foreach (var action in stateTemplate.StateScheduleTemplateActions.Where(t => t.BeginAction == beginAction))
            {
                var scheduleTemplateAction = scheduleTemplateActions.Where(a => a.Action.PhoneAction.DTO.ID == action.DTO.PhoneActionID).FirstOrDefault();
                var phone = selectedPhones.Where(p => p.Phone.Extension == action.DTO.Extension).FirstOrDefault();
                // A stored action is shown only when both its phone action and its extension are
                // still offered. The entry then takes the stored action, keeping its ID and
                // parameters. Setting IsChecked true here also sets the reverse entry to
                // indeterminate.
                if (scheduleTemplateAction != null && phone != null)
                {
                    scheduleTemplateAction.Action = action;
                    scheduleTemplateAction.IsChecked = true;
                    phone.IsChecked = true;
                }
            }

            RaisePropertyChanged(() => BeginActionText);
            RaisePropertyChanged(() => EndActionText);

        }

        private List<Models.PhoneAction> GetPhoneActions()
        {
            // Sorted by each action's Order so that the checklist keeps a fixed sequence.
            return GlobalProperty.CurrentContext.DataContext.PhoneActions.OrderBy(x => x.DTO.Order).ToList();
        }

        /// <summary>
        /// Builds blank parameters for a new action: ID -1, the definition's ID, and a null value.
        /// A null input gives an empty list.
        /// </summary>
        public List<EmployeeStateScheduleTemplateParameter> MapPhoneParameter(List<Communicator.Services.DTO.PhoneActionParameter> parameters)
        {
            var result = new List<EmployeeStateScheduleTemplateParameter>();
            if (parameters == null)
                return result;

            parameters.ForEach(
                    o => result.Add(
                        new EmployeeStateScheduleTemplateParameter()
                        {
                            ID = -1,
                            PhoneActionParameterID = o.ID,
                            Value = null
                        }));

            return result;
        }

        RelayCommand _openPhoneEndActionEditWindowCommand;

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
            // Same as the start-side command, but selects the end side.
            BeginAction = false;
            foreach (var o in EditStateTemplate.StateScheduleTemplateActions)
            {
                o.BeginEdit();
            }
            if (OpenPhoneActionEditWindowAction != null)
            {
                OpenPhoneActionEditWindowAction();
            }
        }

        #endregion

        #region CancelActionCommand

        public Action CloseActionWindowAction { get; set; }

        RelayCommand _cancelActionCommand;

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

        private void CancelAction()
        {
            // Reverts every template action through CancelEdit, then refreshes only the side that
            // was being edited.
            foreach (var o in EditStateTemplate.StateScheduleTemplateActions)
            {
                o.CancelEdit();
            }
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
            RaisePropertyChanged(() => EditStateTemplate);
            if (CloseActionWindowAction != null)
            {
                CloseActionWindowAction();
            }
        }

        #endregion

        #region AcceptActionCommand

        RelayCommand _acceptActionCommand;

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

        private void AcceptAction()
        {
            // The window stays open until at least one phone on the current side is checked.
            if (!SelectedPhones.Any(o => o.IsChecked == true))
            {
                MessageHandler.ShowErrorMessage("Missing phones", "Please select at least one phone");
            }
            else
            {
                if (BeginAction)
                {
                    // Marks the side as having actions whether or not any action is checked. The
                    // template itself is changed only in OkEditStateTemplate.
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
                if (CloseActionWindowAction != null)
                {
                    CloseActionWindowAction();
                }
            }
        }

        #endregion

        #region ActionText

        public string BeginActionText
        {
            get
            {
                // Reads the backing fields, so before the lists exist this gives the translated
                // placeholder.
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
        /// Builds a summary such as "201, 202 - A, B" from the checked phones' ExtensionMobile
        /// values and the translated names of the checked actions. If either side has nothing
        /// checked, it returns the translated actionType instead.
        /// </summary>
        private string GetScheduleActionsText(IList<CheckablePhone> phones, IList<CheckableScheduleTemplateAction> actions, string actionType)
        {
            var staticTranslations = StaticTranslations.Instance;
            if (actions != null &&
                   actions.Any(a => a.IsChecked.GetValueOrDefault()) &&
                   phones != null &&
                   phones.Any(p => p.IsChecked))
            {
                var sb = new StringBuilder();
                foreach (var phone in phones.Where(s => s.IsChecked).Select(s => s.Phone))
                {
                    sb.Append(phone.ExtensionMobile).Append(", ");
                }
                // Removes the trailing ", ". The guard above ensures at least one phone and one
                // action were appended, so the builder is long enough.
                sb.Remove(sb.Length - 2, 2);
                sb.Append(" - ");
                foreach (var action in actions.Where(o => o.IsChecked.GetValueOrDefault()))
                {
                    sb.Append(staticTranslations.Translate(action.Action.PhoneAction.DTO.Name)).Append(", ");
                }
                sb.Remove(sb.Length - 2, 2);
                return sb.ToString();
            }
            else
            {
                return staticTranslations.Translate(actionType);
            }
        }

        #endregion

        private bool _hasBeginActions;
        public bool HasBeginActions
        {
            get { return _hasBeginActions; }
            set
            {
                if (_hasBeginActions != value)
                {
                    _hasBeginActions = value;
                    RaisePropertyChanged(() => HasBeginActions);
                }
            }
        }

        private bool _hasEndActions;
        public bool HasEndActions
        {
            get { return _hasEndActions; }
            set
            {
                if (_hasEndActions != value)
                {
                    _hasEndActions = value;
                    RaisePropertyChanged(() => HasEndActions);
                }
            }
        }

        #region RemovePhoneAction

        RelayCommand _removePhoneActionCommand;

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
        /// Deletes the template's actions for the current side, then regenerates both sides so the
        /// checklists match what is left in the template.
        /// </summary>
        private void RemovePhoneAction()
        {
            if (BeginAction)
            {
                EditStateTemplate.ClearBeginActions();
                HasBeginActions = false;
                RaisePropertyChanged(() => BeginActionText);
                RaisePropertyChanged(() => StateEmployeeScheduleBeginActions);
            }
            else
            {
                EditStateTemplate.ClearEndActions();
                HasEndActions = false;
                RaisePropertyChanged(() => EndActionText);
                RaisePropertyChanged(() => StateEmployeeScheduleEndActions);
            }
            GenerateScheduleTemplateAction();
            if (CloseActionWindowAction != null)
            {
                CloseActionWindowAction();
            }
        }

        #endregion

        #region OkEditStateTemplateCommand

        public Action CloseEditStateTemplate { get; set; }

        RelayCommand _okEditStateTemplateCommand;

        public RelayCommand OkEditStateTemplateCommand
        {
            get
            {
                if (_okEditStateTemplateCommand == null)
                {
                    _okEditStateTemplateCommand = new RelayCommand(OkEditStateTemplate);
                }
                return _okEditStateTemplateCommand;
            }
        }

        /// <summary>
        /// Commits the edit and saves. For a global template the owner is cleared, and the checked
        /// choices replace the template's actions on both sides.
        /// </summary>
        public void OkEditStateTemplate()
        {
            EditStateTemplate.EndEdit();
            var est = EditStateTemplate.DTO;
            if (IsGlobalTemplate)
                est.EmployeeID = null;

            // StartTime is a time of day. When its minute matches the clock's current minute, it
            // is moved back one minute; only the minute is compared. For example, 08:30 at 14:30
            // becomes 08:29.
            if (est.StartTime.HasValue && est.StartTime.Value.Minutes == DateTime.Now.Minute)
                est.StartTime = est.StartTime.Value.Subtract(new TimeSpan(0, 0, 1, 0));

            // A missing end state is stored as 0.
            if (!est.EndStateID.HasValue)
                est.EndStateID = 0;

            // The getters create their lists, so both branches always run.
            if (StateEmployeeScheduleBeginActions != null)
            {
                AddActionsToState(EditStateTemplate, _stateEmployeeScheduleBeginActions, true, SelectedBeginPhones);
            }
            if (StateEmployeeScheduleEndActions != null)
            {
                AddActionsToState(EditStateTemplate, _stateEmployeeScheduleEndActions, false, SelectedEndPhones);
            }

            // Saves, reloads the template list, then closes the edit window.
            GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(est);
            LoadStateTemplates();
            if (CloseEditStateTemplate != null)
            {
                CloseEditStateTemplate();
            }
        }

        /// <summary>
        /// Replaces one side's actions with one new action for every checked phone and checked
        /// action pair. For example, two phones and three actions give six actions.
        /// </summary>
        private void AddActionsToState(StateTemplate state, IList<CheckableScheduleTemplateAction> list, bool beginAction, IEnumerable<CheckablePhone> phones)
        {
            // The template's existing actions for this side are dropped first, so unchecked pairs
            // disappear.
            RemoveOldActionsOnState(state, beginAction);
            foreach (var phone in phones.Where(p => p.IsChecked))
            foreach (var action in list)
            {
                if (action.IsChecked.GetValueOrDefault())
                {
                    var dto = action.Action.DTO;
                    // The action's ID is kept only for the phone whose extension it was loaded
                    // for; every other phone gets ID 0. For example, an action with ID 17 on
                    // extension 201 keeps 17 on 201 and gets 0 on 202. ToList copies the list, but
                    // the parameter objects in it are shared.
                    state.AddAction(new StateScheduleTemplateAction(new EmployeeStateScheduleTemplateAction { ID = dto.Extension == phone.Phone.Extension ? dto.ID : 0, BeginAction = dto.BeginAction, Extension = phone.Phone.Extension, Parameters = dto.Parameters.ToList(), PhoneActionID = dto.PhoneActionID }, action.Action.DataContext));
                }
            }
        }

        private void RemoveOldActionsOnState(StateTemplate state, bool beginAction)
        {
            // ToList takes a snapshot first, so removing actions does not change the sequence
            // being walked.
            state.StateScheduleTemplateActions.Where(s => s.BeginAction == beginAction).ToList().ForEach(a => state.RemoveAction(a));
        }

        #endregion

        #region CancelEditStateTemplateCommand

        RelayCommand _cancelEditStateTemplateCommand;

        public RelayCommand CancelEditStateTemplateCommand
        {
            get
            {
                if (_cancelEditStateTemplateCommand == null)
                {
                    _cancelEditStateTemplateCommand = new RelayCommand(CancelEditStateTemplate);
                }
                return _cancelEditStateTemplateCommand;
            }
        }

        public void CancelEditStateTemplate()
        {
            // Drops the selection and reloads the templates before closing the edit window.
            EditStateTemplate = null;
            LoadStateTemplates();
            if (CloseEditStateTemplate != null)
            {
                CloseEditStateTemplate();
            }
        }

        #endregion

        #region AddToOrderCommand

        RelayCommand _addToOrderCommand;

        public RelayCommand AddToOrderCommand
        {
            get
            {
                return _addToOrderCommand ?? (_addToOrderCommand = new RelayCommand(async () =>
                {
                    // The actual work runs through RelayCommandHelper, which also supplies the
                    // command's CanExecute state.
                    await RelayCommandHelper.RunMethodAsync(() => AddToOrderCommand, _addToOrderCommand, () => AddToOrder(), 30);
                }, () => RelayCommandHelper.GetCanExecuteBool(() => AddToOrderCommand)));
            }
        }

        /// <summary>
        /// Moves the selected template one place later by swapping order values with the template
        /// in the same scope that comes next. For example, 3 and 4 become 4 and 3. If there is no
        /// neighbour, nothing changes.
        /// </summary>
        private void AddToOrder()
        {
            if (EditStateTemplate != null)
            {
                var templateToMoveDown = GlobalProperty.CurrentContext.DataContext.StateTemplates.FirstOrDefault(o => o.IsGlobal == EditStateTemplate.IsGlobal && o.Order == EditStateTemplate.Order + 1);
                if (templateToMoveDown != null)
                {
                    templateToMoveDown.Order--;
                    EditStateTemplate.Order++;
                    // Both templates are saved and the collection re-normalized on a background
                    // task, after the in-memory orders have already been swapped.
                    Task.Run(() =>
                    {
                        GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(EditStateTemplate.DTO);
                        GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(templateToMoveDown.DTO);
                        StateTemplate.UpdateCollectionOrder(EditStateTemplate.IsGlobal ? GlobalProperty.GlobalStateTemplateCollection : GlobalProperty.PrivateStateTemplateCollection);
                        GlobalProperty.RaiseStateTemplateCollections();
                    });
                }
                RaisePropertyChanged(() => EditStateTemplate);
            }
        }

        #endregion

        #region SubToOrderCommand

        RelayCommand _subToOrderCommand;

        public RelayCommand SubToOrderCommand
        {
            get
            {
                return _subToOrderCommand ?? (_subToOrderCommand = new RelayCommand(async () =>
                {
                    await RelayCommandHelper.RunMethodAsync(() => SubToOrderCommand, _subToOrderCommand, () => SubToOrder(), 30);
                }, () => RelayCommandHelper.GetCanExecuteBool(() => SubToOrderCommand)));
            }
        }

        /// <summary>
        /// Mirror of AddToOrder: swaps with the template in the same scope whose order is one
        /// lower.
        /// </summary>
        private void SubToOrder()
        {
            if (EditStateTemplate != null)
            {
                var templateToMoveUp = GlobalProperty.CurrentContext.DataContext.StateTemplates.FirstOrDefault(o => o.IsGlobal == EditStateTemplate.IsGlobal && o.Order == EditStateTemplate.Order - 1);
                if (templateToMoveUp != null)
                {
                    templateToMoveUp.Order++;
                    EditStateTemplate.Order--;
                    Task.Run(() =>
                    {
                        GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(EditStateTemplate.DTO);
                        GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(templateToMoveUp.DTO);
                        StateTemplate.UpdateCollectionOrder(EditStateTemplate.IsGlobal ? GlobalProperty.GlobalStateTemplateCollection : GlobalProperty.PrivateStateTemplateCollection);
                        GlobalProperty.RaiseStateTemplateCollections();
                    });
                }
                RaisePropertyChanged(() => EditStateTemplate);
            }
        }
        #endregion

        #endregion

        public void OnLoadView()
        {
        }

        /// <summary>
        /// Asks the handler to fetch templates again. Nothing happens when no contact is selected.
        /// </summary>
        void LoadStateTemplates()
        {
            if (GlobalProperty.SelectedContact != null)
            {
                GlobalProperty.CurrentContext.CommunicatorHandler.GetStateTemplates();
            }
        }

        /// <summary>
        /// Unlike the constructor, this only re-normalizes ordering in memory and raises the
        /// collections. It does not save.
        /// </summary>
        private void CurrentContext_StateTemplateUpdated(object sender, EventArgs e)
        {
            StateTemplate.UpdateCollectionOrder(GlobalProperty.GlobalStateTemplateCollection);
            StateTemplate.UpdateCollectionOrder(GlobalProperty.PrivateStateTemplateCollection);
            GlobalProperty.RaiseStateTemplateCollections();
        }
    }
}

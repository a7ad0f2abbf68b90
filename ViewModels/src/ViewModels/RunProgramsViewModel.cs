/*
 * Backs the WPF screens that list, add, edit, delete and test "run programs": rules that open a
 * URL, file, script or web request in response to phone events, scoped to the user, to chosen
 * locations or to chosen employees. The user edits copies of the selected program's values held in
 * this view model. SaveEdit validates them, asks about selections that will be dropped, writes the
 * values back into the RunProgram's DTO, saves it through the communicator handler and reloads the
 * list. Views supply the Action properties that open and close windows and clear selection
 * controls. AttachEvents must run before testing a web request if the test should use live caller
 * data from the last call that began.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using Models;
using Communicator.Services.DTO.RunProgramDTOs;
using Models.ViewValidationRules;
using Models.ViewValidation;
using BackendService.Contracts.Enums.RunProgramSettings;
using System.Globalization;
using ViewModels.Globals;
using ViewModels.Handlers;
using Newtonsoft.Json;
using System.Text;
using ViewModels.Events;
using static ViewModels.Events.PhoneItemAvailableEventArgs;
using Helpers;
using System.Net;
using Enums = BackendService.Contracts.Enums;

namespace ViewModels
{
    /// <summary>
    /// Also serves as the WPF IDataErrorInfo source, so the view can ask for per-field errors
    /// through the string indexer.
    /// </summary>
    public class RunProgramsViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Locations picked in the edit window; it is only kept on save when ScopeType is
        /// Locations.
        /// </summary>
        private ObservableCollection<CompanyLocationNode> _selectedCompanyLocations;
        private ObservableCollection<EmployeeElement> _employeeElemets;
        /// <summary>
        /// Employees picked in the edit window; it is only kept on save when ScopeType is
        /// Employees.
        /// </summary>
        private ObservableCollection<EmployeeElement> _selectedEmployeeElements;
        private List<EmployeeElement> _employees;
        /// <summary>
        /// Nullable; FillSelectedRunProgram stores Personal when it is null.
        /// </summary>
        private ScopeType? _scopeType;
        private bool isOpen;
        private RunProgram _selectedRunProgram;
        private ProgramType _choice;
        private bool _isAutomatic;
        private string _name;
        private bool _DNDorPauseON;
        private bool _useTimedExpiration;
        private int _timedExpirationSec;
        private PhoneEventDirectionType _phoneEventDirectionType;
        private PhoneEventOriginType _phoneEventOriginType;
        private PhoneStatusType? _phoneStatusType;
        private UrlExecutionType _urlAction;
        private WebRequestMethodType _webRequestMethodType;
        private string _uri;
        private string _webRequestHeader;
        private string _webRequestBody;
        private string _parameter;
        private RelayCommand _closeEditWindowCommand;
        private RelayCommand _closeWindowCommand;
        private RelayCommand _addCommand;
        private RelayCommand _editCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _okEditCommand;
        private RelayCommand<string> _addPrefixCommand;
        private RelayCommand<string> _copyToClipBoardCommand;
        private RelayCommand _testWebRequestCommand;
        /// <summary>
        /// Arguments of the most recent call-begin event, or null when no call is active or no
        /// event has arrived yet; MakeWebRequestAsync reads caller data from it.
        /// </summary>
        private PhoneItemAvailableEventArgs _lastPhoneItemAvailableEventArgs;

        /// <summary>
        /// GlobalProperty must be assigned before EmployeeElements, because the Employees getter
        /// reads the current context through GlobalProperty.
        /// </summary>
        public RunProgramsViewModel(IGlobalProperty globalPropery)
        {
            SelectedCompanyLocations = new ObservableCollection<CompanyLocationNode>();
            SelectedEmployeeElements = new ObservableCollection<EmployeeElement>();

            GlobalProperty = globalPropery;
            EmployeeElements = new ObservableCollection<EmployeeElement>(Employees.OrderBy(x => x.Name));
        }

        /// <summary>
        /// Yields null when the handler is some other IRunProgramHandler implementation.
        /// </summary>
        public RunProgramHandler CastToConcreteRunProgramHandler(IRunProgramHandler instance) => instance as RunProgramHandler;

        #region Public Properties
        /// <summary>
        /// Re-evaluated on each read; nothing here raises a change notification for it.
        /// </summary>
        public bool HaveEditDeleteAccess { get => GlobalProperty.HaveAccess(Functions.RunPrograms_EditAndDeletePrivateRunrule); }
        /// <summary>
        /// False when nothing is selected, because the null-conditional comparison yields false;
        /// the SelectedRunProgram setter raises a change for this property too.
        /// </summary>
        public bool IsSelectedPrivate { get => SelectedRunProgram?.ScopeType == Enums.RunProgramSettings.ScopeType.Personal; }
        public ObservableCollection<CompanyLocationNode> SelectedCompanyLocations { get => _selectedCompanyLocations; set { _selectedCompanyLocations = value; RaisePropertyChanged(() => SelectedCompanyLocations); } }
        public ObservableCollection<EmployeeElement> EmployeeElements { get => _employeeElemets; set { _employeeElemets = value; RaisePropertyChanged(() => EmployeeElements); } }
        public ObservableCollection<EmployeeElement> SelectedEmployeeElements { get => _selectedEmployeeElements; set { _selectedEmployeeElements = value; RaisePropertyChanged(() => SelectedEmployeeElements); } }
        /// <summary>
        /// A fresh list is built from the current context on every get. It keeps only contact
        /// elements that are EmployeeElement with a positive DTO ID that are neither speed-dial
        /// contacts nor hidden.
        /// </summary>
        public List<EmployeeElement> Employees
        {
            get =>
                GlobalProperty
                .CurrentContext
                .DataContext
                .ContactElements
                .Where(c => c is EmployeeElement)
                .Cast<EmployeeElement>()
                .Where(e => e.DTO.ID > 0 && !e.IsSpeedDialContact && !e.IsHidden).ToList();
            set => _employees = value;
        }
        /// <summary>
        /// Notifies only when the value actually changes, so setting the same scope twice raises
        /// one event.
        /// </summary>
        public ScopeType? ScopeType { get => _scopeType; set { if (_scopeType != value) { _scopeType = value; RaisePropertyChanged(() => ScopeType); } } }
        /// <summary>
        /// A new sorted list is built on each read, so callers see locations added to the data
        /// context since the last read.
        /// </summary>
        public List<CompanyLocationNode> Locations { get => GlobalProperty.CurrentContext.DataContext.Locations.OrderBy(l => l.Name).ToList(); }
        public System.Action OpenEmployeeCombo;

        public IGlobalProperty GlobalProperty { get; set; }

        public bool IsOpen
        {
            get { return isOpen; }
            set { if (isOpen != value) { isOpen = value; RaisePropertyChanged(() => IsOpen); } }
        }

        public RunProgram SelectedRunProgram
        {
            get { return _selectedRunProgram; }
            // Raising IsSelectedPrivate here keeps the view's private-scope state in step with the
            // selection.
            set { if (_selectedRunProgram != value) { _selectedRunProgram = value; RaisePropertyChanged(() => SelectedRunProgram); RaisePropertyChanged(() => IsSelectedPrivate); } }
        }

        /// <summary>
        /// Sorted by Uri rather than by Name; a new list is built on each read, so
        /// RaisePropertyChanged for RunPrograms is enough to refresh the view.
        /// </summary>
        public IEnumerable<RunProgram> RunPrograms { get => GlobalProperty.CurrentContext.DataContext.RunPrograms.OrderBy(x => x.Uri).ToList(); }

        public IList<PhoneEventOriginType> EventCollection
        {
            // Lists every member of the enum, so new enum values show up in the choices without
            // further code.
            get { return Enum.GetValues(typeof(PhoneEventOriginType)).Cast<PhoneEventOriginType>().ToList(); }
        }

        /// <summary>
        /// Lets code outside the class force a refresh after it changes the collection's contents
        /// without replacing the collection.
        /// </summary>
        public void RaiseSelectedCompanyLocationsChangedEvent() => RaisePropertyChanged(() => SelectedCompanyLocations);

        public IList<PhoneStatusType> ActionCollection
        {
            get { return Enum.GetValues(typeof(PhoneStatusType)).Cast<PhoneStatusType>().ToList(); }
        }

        public IList<PhoneEventDirectionType> InOutCollection
        {
            get { return Enum.GetValues(typeof(PhoneEventDirectionType)).Cast<PhoneEventDirectionType>().ToList(); }
        }

        public ProgramType Choice
        {
            get { return _choice; }
            set { if (_choice != value) { _choice = value; RaisePropertyChanged(() => Choice); } }
        }

        /// <summary>
        /// Set by AddRunProgram (true) and EditRunProgram (false); nothing in this class reads it.
        /// </summary>
        public bool IsNewRunProgram { get; set; }
        public string CallerName
        {
            // Each of these tag properties returns a fixed literal string; the value never changes
            // and no change is raised for it.
            get { return "<%CallerName%>"; }
        }

        public string CallerNumber
        {
            get { return "<%CallerNumber%>"; }
        }

        public string OwnName
        {
            get { return "<%OwnName%>"; }
        }

        public string OwnNumber
        {
            get { return "<%OwnNumber%>"; }
        }
        
        public string OwnEmail
        {
            get { return "<%OwnEmail%>"; }
        }
        
        public string Date
        { get { return "<%Date%>"; } }

        public string Time
        { get { return "<%Time%>"; } }

        /// <summary>
        /// The property name and the tag text differ; the tag returned is "&lt;%DateTime%&gt;".
        /// </summary>
        public string DateAndTime
        { get { return "<%DateTime%>"; } }

        public string OwnCallerId
        { get { return "<%OwnCallerId%>"; } }

        public bool InternalBrowserAccess
        {
            // Re-evaluated on each read through the access check for the internal browser
            // function.
            get { return GlobalProperty.HaveAccess(Functions.InternalBrowserAccess); }
        }

        public bool IsAutomatic
        {
            get { return _isAutomatic; }
            set { if (_isAutomatic != value) { _isAutomatic = value; RaisePropertyChanged(() => IsAutomatic); } }
        }

        public string Name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; RaisePropertyChanged(() => Name); } }
        }

        public bool DNDorPauseON
        {
            get { return _DNDorPauseON; }
            set { if (_DNDorPauseON != value) { _DNDorPauseON = value; RaisePropertyChanged(() => DNDorPauseON); } }
        }

        public bool UseTimedExpiration
        {
            get { return _useTimedExpiration; }
            set { if (_useTimedExpiration != value) { _useTimedExpiration = value; RaisePropertyChanged(() => UseTimedExpiration); } }
        }

        public int TimedExpirationSec
        {
            get { return _timedExpirationSec; }
            set { if (_timedExpirationSec != value) { _timedExpirationSec = value; RaisePropertyChanged(() => TimedExpirationSec); } }
        }

        public PhoneEventDirectionType PhoneEventDirectionType
        {
            get { return _phoneEventDirectionType; }
            set { if (_phoneEventDirectionType != value) { _phoneEventDirectionType = value; RaisePropertyChanged(() => PhoneEventDirectionType); } }
        }

        public PhoneEventOriginType PhoneEventOriginType
        {
            get { return _phoneEventOriginType; }
            set { if (_phoneEventOriginType != value) { _phoneEventOriginType = value; RaisePropertyChanged(() => PhoneEventOriginType); } }
        }

        public PhoneStatusType? PhoneStatusType
        {
            get { return _phoneStatusType; }
            // Changing the status also recomputes DNDorPauseON: it becomes true only for
            // DoNotDisturb or Pause, and false for null or any other status.
            set
            {
                if (_phoneStatusType != value)
                {
                    _phoneStatusType = value; RaisePropertyChanged(() => PhoneStatusType);
                    DNDorPauseON = _phoneStatusType == Enums.RunProgramSettings.PhoneStatusType.DoNotDisturb || _phoneStatusType == Enums.RunProgramSettings.PhoneStatusType.Pause;
                }
            }
        }

        public UrlExecutionType UrlAction
        {
            get { return _urlAction; }
            set { if (_urlAction != value) { _urlAction = value; RaisePropertyChanged(() => UrlAction); } }
        }

        public WebRequestMethodType WebRequestMethodType
        {
            get { return _webRequestMethodType; }
            set { if (_webRequestMethodType != value) { _webRequestMethodType = value; RaisePropertyChanged(() => WebRequestMethodType); } }
        }

        public string Uri
        {
            get { return _uri; }
            set { if (_uri != value) { _uri = value; RaisePropertyChanged(() => Uri); } }
        }

        public string WebRequestHeader
        {
            get { return _webRequestHeader; }
            set { if (_webRequestHeader != value) { _webRequestHeader = value; RaisePropertyChanged(() => WebRequestHeader); } }
        }

        public string WebRequestBody
        {
            get { return _webRequestBody; }
            set { if (_webRequestBody != value) { _webRequestBody = value; RaisePropertyChanged(() => WebRequestBody); } }
        }

        public string Parameter
        {
            get { return _parameter; }
            set { if (_parameter != value) { _parameter = value; RaisePropertyChanged(() => Parameter); } }
        }

        /// <summary>
        /// The view assigns these callbacks; a null callback is skipped wherever it is invoked.
        /// </summary>
        public Action CloseEditWindowAction { get; set; }

        public Action CloseWindowAction { get; set; }

        public Action UpdateData { get; set; }

        public Action<string> AddPrefixAction { get; set; }
        #endregion

        #region Command Properties
        /// <summary>
        /// Each command is created on first read and cached in its field, so later reads and
        /// bindings get the same instance. Both running the action and CanExecute go through
        /// RelayCommandHelper, keyed by an expression that points to the command property.
        /// </summary>
        public RelayCommand CloseEditWindowCommand
        {
            get
            {
                if (_closeEditWindowCommand == null)
                {
                    _closeEditWindowCommand = new RelayCommand(
                        async () =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => CloseEditWindowCommand, _closeEditWindowCommand, () => CloseEditWindow());
                    }, () => RelayCommandHelper.GetCanExecuteBool(() => CloseEditWindowCommand));
                }

                return _closeEditWindowCommand;
            }
        }

        public RelayCommand CloseWindowCommand
        {
            get
            {
                if (_closeWindowCommand == null)
                {
                    _closeWindowCommand = new RelayCommand(
                        async () =>
                        {
                            await RelayCommandHelper.RunMethodAsync(() => CloseWindowCommand, _closeWindowCommand, () => CloseWindow());
                        }, () => RelayCommandHelper.GetCanExecuteBool(() => CloseWindowCommand));
                }

                return _closeWindowCommand;
            }
        }

        public RelayCommand AddCommand
        {
            get
            {
                if (_addCommand == null)
                {
                    _addCommand = new RelayCommand(
                        async () =>
                        {
                            await RelayCommandHelper.RunMethodAsync(() => AddCommand, _addCommand, () => AddRunProgram());
                        }, () => RelayCommandHelper.GetCanExecuteBool(() => AddCommand));
                }

                return _addCommand;
            }
        }

        public RelayCommand EditCommand
        {
            get
            {
                if (_editCommand == null)
                {
                    _editCommand = new RelayCommand(
                        async () =>
                        {
                            await RelayCommandHelper.RunMethodAsync(() => EditCommand, _editCommand, () => EditRunProgram());
                        }, () => RelayCommandHelper.GetCanExecuteBool(() => EditCommand));
                }

                return _editCommand;
            }
        }

        public RelayCommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    _deleteCommand = new RelayCommand(
                        async () =>
                        {
                            // The delete and save actions are async and are awaited inside the
                            // helper call instead of being left to run on their own.
                            await RelayCommandHelper.RunMethodAsync(() => DeleteCommand, _deleteCommand, async () => await DeleteRunProgram());
                        }, () => RelayCommandHelper.GetCanExecuteBool(() => DeleteCommand));
                }

                return _deleteCommand;
            }
        }

        public RelayCommand OkEditCommand
        {
            get
            {
                if (_okEditCommand == null)
                {
                    _okEditCommand = new RelayCommand(
                        async () =>
                        {
                            await RelayCommandHelper.RunMethodAsync(() => OkEditCommand, _okEditCommand, async () => await SaveEdit());
                        }, () => RelayCommandHelper.GetCanExecuteBool(() => OkEditCommand));
                }

                return _okEditCommand;
            }
        }

        public RelayCommand<string> AddPrefixCommand
        {
            get
            {
                if (_addPrefixCommand == null)
                {
                    // The command parameter is passed through to the action, for example a tag
                    // string to insert or copy.
                    _addPrefixCommand = new RelayCommand<string>(
                        async (para) =>
                        {
                            await RelayCommandHelper.RunMethodAsync(() => AddPrefixCommand, _addPrefixCommand, () => AddPrefixText(para));
                        }, (para) => RelayCommandHelper.GetCanExecuteBool(() => AddPrefixCommand));
                }

                return _addPrefixCommand;
            }
        }

        public RelayCommand<string> CopyToClipBoardCommand
        {
            get
            {
                if (_copyToClipBoardCommand == null)
                {
                    _copyToClipBoardCommand = new RelayCommand<string>(
                        async (para) =>
                        {
                            await RelayCommandHelper.RunMethodAsync(() => CopyToClipBoardCommand, _copyToClipBoardCommand, () => CopyToClipBoard(para));
                        }, (para) => RelayCommandHelper.GetCanExecuteBool(() => CopyToClipBoardCommand));
                }

                return _copyToClipBoardCommand;
            }
        }
         
        public RelayCommand TestWebRequestCommand
        {
            get
            {
                if (_testWebRequestCommand == null)
                {
                    _testWebRequestCommand = new RelayCommand(
                        async () =>
                        {
                            // Runs a test request using the values currently in the edit fields,
                            // not the saved RunProgram.
                            await RelayCommandHelper.RunMethodAsync(() => TestWebRequestCommand, _testWebRequestCommand, async () => await MakeWebRequestAsync());
                        }, () => RelayCommandHelper.GetCanExecuteBool(() => TestWebRequestCommand));
                }

                return _testWebRequestCommand;
            }
        }
        #endregion

        /// <summary>
        /// Only call-begin and call-end origins matter here: begin stores the arguments as the
        /// caller data for tests, end clears them, and every other origin leaves the stored value
        /// unchanged.
        /// </summary>
        private void Rph_PhoneItemAvailable(object sender, PhoneItemAvailableEventArgs e)
        {
            if(e.Origin == PhoneItemOrigin.AsteriskCallBegin)
            {
                _lastPhoneItemAvailableEventArgs = e;
            } else if(e.Origin == PhoneItemOrigin.AsteriskCallEnd)
            {
                _lastPhoneItemAvailableEventArgs = null;
            }
        }

        /// <summary>
        /// Matching is case-insensitive through ToLower on both sides; for example "ann" matches
        /// "Joanna". An empty string matches every employee, and a null search throws when ToLower
        /// is called on it.
        /// </summary>
        public void FilterEmployeeList(string search)
        {
            EmployeeElements = new ObservableCollection<EmployeeElement>(Employees
                .Where(e => e.Name.ToLower().Contains(search.ToLower()))
                .OrderBy(x => x.Name)
                .ToList());
            RaisePropertyChanged(() => EmployeeElements);
        }

        public void ClearEmployeeList()
        {
            // Restores the full, unfiltered employee list sorted by name.
            EmployeeElements = new ObservableCollection<EmployeeElement>(Employees.OrderBy(x => x.Name));
            RaisePropertyChanged(() => EmployeeElements);
        }

        private async Task MakeWebRequestAsync()
        {
            //To test the web request go to runrule edit view. 
            //URL
            //Uri: {SCHEME}://{AUTHORITY}{PATH}{QUERY STRING}{FRAGMENT}
            //{SCHEME} is mandatory
            //{AUTHORITY} is mandatory and has 2 sub parts
            //   1. user information
            //   2. host. This is mandatory and has 2 sub parts
            //          a. host name
            //          b. port
            //{PATH}
            //{QUERY STRING}
            //{FRAGMENT}
            //
            //Finaly, the uri should have the pattern: {SCHEME}://{AUTHORITY}/{PATH}?{QUERY STRING}#{FRAGMENT}
            //Where {PATH} always starts with '/'
            //Where {QUERY STRING} always starts with '?' and is followed by one or more parameters separated from each other with '&' 
            //Where {FRAGMENT} always starts with '#'

            var callerName = _lastPhoneItemAvailableEventArgs?.CallerName;
            // With no active call, every caller value here is null, and those nulls are passed to
            // ReplaceTags.
            var callerPhone = _lastPhoneItemAvailableEventArgs?.CallerPhone;
            var ownName = _lastPhoneItemAvailableEventArgs?.OwnName;
            var ownPhone = _lastPhoneItemAvailableEventArgs?.OwnPhone;
            var callerId = _lastPhoneItemAvailableEventArgs?.CallerId;

            //Evaluated url, from the fields being edited
            var editedUri = GlobalProperty.ReplaceTags(Uri, callerPhone, callerName, callerId, DateTime.Now);
            //Evaluated headers
            var evaluatedHeaderText = GlobalProperty.ReplaceTags(WebRequestHeader, callerPhone, callerName, callerId, DateTime.Now);
            //Evaluated body
            var evaluatedBodyText = GlobalProperty.ReplaceTags(WebRequestBody, callerPhone, callerName, callerId, DateTime.Now);

            // Bundles the already tag-replaced URL, headers and body with the chosen HTTP method,
            // so the request sent matches the text shown in the report.
            var webRequestInfo = new WebRequestInfo(editedUri, evaluatedHeaderText, evaluatedBodyText, WebRequestMethodType);

            var NL = Environment.NewLine;
            // The report always starts with the transformed request, so the user sees what was
            // sent even when the request fails.
            StringBuilder mb = new StringBuilder();
            mb.Append("REQUEST INFO:" + NL + NL);
            mb.Append("Transformed Url:" + NL);
            mb.Append("---------- ---------- ---------- ----------" + NL);
            // Null texts are written as empty sections instead of failing the append.
            mb.Append(editedUri ?? "");
            mb.Append(NL + NL);
            mb.Append("Transformed Headers:" + NL);
            mb.Append("---------- ---------- ---------- ----------" + NL);
            mb.Append((evaluatedHeaderText ?? ""));
            mb.Append(NL + NL);
            mb.Append("Transformed Body:" + NL);
            mb.Append("---------- ---------- ---------- ----------" + NL);
            mb.Append((evaluatedBodyText ?? ""));
            mb.Append(NL + NL);
            mb.Append("*******************************************************" + NL);
            mb.Append("*******************************************************" + NL + NL);

            string errorMessage = null;
            IHttpRequestResult<object> response = null;

            #region PERFORM REQUEST
            // An exception from the request is turned into report text rather than escaping the
            // command, and response stays null.
            try
            {
                response = await GlobalProperty.RunConfiguredWebRequestAsync<object>(webRequestInfo);
            }
            catch (Exception ex)
            {
                errorMessage = "An error occured while performing http request."
                    + NL
                    + "Error: " + ex.Message
                    + (NL + NL)
                    + "Error Details: " + ex.StackTrace;
            }
            #endregion

            string serializedResult = null;
            // A null result, whether from a failed request or an empty payload, skips
            // serialization, and the status line is shown alone.
            if (response?.Result != null)
            {
                try
                {
                    serializedResult = JsonConvert.SerializeObject(response.Result, Formatting.Indented);
                }
                catch (Exception ex)
                {
                    // A serialization failure replaces any earlier error message, so the report
                    // shows the last failure only.
                    errorMessage = "An error occured while serializing response data."
                    + NL
                    + "Error: " + ex.Message
                    + (NL + NL)
                    + "Error Details: " + ex.StackTrace;
                }
            }
            // If an error was recorded, an error dialog is shown; otherwise an information dialog
            // is shown, with or without the response section.
            if (string.IsNullOrEmpty(errorMessage))
            {
                if (response != null)
                {
                    //Get the http status code
                    var statusCode = ((IHttpRequestResult)response).StatusCode;
                    mb.Append("RESPONSE INFO:" + NL + NL);
                    if (string.IsNullOrEmpty(serializedResult))
                    {
                        // The status is written as its integer value followed by the enum member's
                        // name.
                        mb.Append($"Status: {(int)statusCode} {statusCode}");
                    }
                    else
                    {
                        mb.Append($"Status: {(int)statusCode} {statusCode}{NL}{serializedResult}");
                    }
                    MessageHandler.ShowInformationMessage("Web Request Info", mb.ToString());
                }
                else
                {
                    // Reached when no error was recorded but no response object came back; only
                    // the request section is shown.
                    MessageHandler.ShowInformationMessage("Web Request Info", mb.ToString());
                }
            }
            else
            {
                mb.Append($"ERROR OCCURED:" + NL + NL);
                mb.Append("Error: " + errorMessage);
                MessageHandler.ShowErrorMessage("Operation Halted", mb.ToString());
            }
        }

        public void AttachEvents()
        {
            // The current context's handler must be a RunProgramHandler; otherwise the cast yields
            // null and the subscription lines throw.
            var rph = CastToConcreteRunProgramHandler(GlobalProperty.CurrentContext.RunProgramHandler);
            // Removing before adding keeps at most one subscription even if AttachEvents runs more
            // than once, since removing a handler that is not attached does nothing.
            rph.PhoneItemAvailable -= new PhoneItemAvailableEventHandler(Rph_PhoneItemAvailable);
            rph.PhoneItemAvailable += new PhoneItemAvailableEventHandler(Rph_PhoneItemAvailable);
        }
        public void DetachEvents()
        {
            var rph = CastToConcreteRunProgramHandler(GlobalProperty.CurrentContext.RunProgramHandler);
            // Stops call events from updating _lastPhoneItemAvailableEventArgs; the last stored
            // value is kept.
            rph.PhoneItemAvailable -= new PhoneItemAvailableEventHandler(Rph_PhoneItemAvailable);
        }

        private void CloseEditWindow()
        {
            if (CloseEditWindowAction != null) { CloseEditWindowAction(); }
        }

        private void CloseWindow()
        {
            if (CloseWindowAction != null) { CloseWindowAction(); }
        }

        /// <summary>
        /// Starts a new, unsaved program and resets every edit field to its default: automatic,
        /// both directions and origins, URL type opened in the internal browser, GET method,
        /// Personal scope, no expiry. The view's selection controls are cleared and the employee
        /// filter is reset before the edit window opens.
        /// </summary>
        private void AddRunProgram()
        {
            IsNewRunProgram = true;
            SelectedRunProgram = new RunProgram(new RunProgramDTO(), GlobalProperty.CurrentContext.DataContext);
            IsAutomatic = true;
            Name = "";
            PhoneEventDirectionType = PhoneEventDirectionType.Both;
            PhoneEventOriginType = PhoneEventOriginType.Both;
            // Goes through the setter, so DNDorPauseON is recomputed from the enum's default
            // value.
            PhoneStatusType = default(Enums.RunProgramSettings.PhoneStatusType);
            UrlAction = UrlExecutionType.WithInternalBrowser;
            Uri = "";
            WebRequestHeader = "";
            WebRequestBody = "";
            Parameter = "";
            Choice = ProgramType.Url;
            ScopeType = Enums.RunProgramSettings.ScopeType.Personal;
            this.WebRequestMethodType = Enums.RunProgramSettings.WebRequestMethodType.Get;
            SelectedCompanyLocations = new ObservableCollection<CompanyLocationNode>();
            SelectedEmployeeElements = new ObservableCollection<EmployeeElement>();
            UseTimedExpiration = false;
            TimedExpirationSec = 0;
            ClearSelectedCompanyLocations?.Invoke();
            ClearSelectedEmployees?.Invoke();
            this.ClearEmployeeList();
            OpenEditWindow();
        }

        /// <summary>
        /// Copies the selected program into the edit fields; with nothing selected it only sets
        /// IsNewRunProgram and returns without opening a window.
        /// </summary>
        private void EditRunProgram()
        {
            IsNewRunProgram = false;
            if (SelectedRunProgram != null)
            {
                IsAutomatic = SelectedRunProgram.IsAutomatic;
                Name = SelectedRunProgram.Name;
                PhoneEventDirectionType = SelectedRunProgram.PhoneEventDirectionType;
                PhoneEventOriginType = SelectedRunProgram.PhoneEventOriginType;
                PhoneStatusType = SelectedRunProgram.PhoneStatusType;
                UrlAction = SelectedRunProgram.UrlAction;
                // A stored null method is shown as GET.
                WebRequestMethodType = SelectedRunProgram.WebRequestMethodType.GetValueOrDefault(Enums.RunProgramSettings.WebRequestMethodType.Get);
                Uri = SelectedRunProgram.Uri;
                WebRequestHeader = SelectedRunProgram.WebRequestHeader;
                WebRequestBody = SelectedRunProgram.WebRequestBody;
                Parameter = SelectedRunProgram.Parameter;
                Choice = SelectedRunProgram.ProgramType;
                ScopeType = SelectedRunProgram.ScopeType;
                UseTimedExpiration = SelectedRunProgram.UseTimedExpiration;
                TimedExpirationSec = SelectedRunProgram.TimedExpirationSec;

                // Personal scope, or the enum's default scope value, means the stored location and
                // employee lists are not loaded into the selections.
                bool only_employees_selected = (ScopeType == Enums.RunProgramSettings.ScopeType.Personal) || (ScopeType == default(Enums.RunProgramSettings.ScopeType));

                SelectedCompanyLocations = only_employees_selected ? new ObservableCollection<CompanyLocationNode>() : new ObservableCollection<CompanyLocationNode>(SelectedRunProgram.CompanyLocations);
                SelectedEmployeeElements = only_employees_selected ? new ObservableCollection<EmployeeElement>() : new ObservableCollection<EmployeeElement>(SelectedRunProgram.Employees);

                // BeginEdit is called on the RunProgram before the window opens.
                SelectedRunProgram.BeginEdit();

                OpenEditWindow();
            }
        }

        /// <summary>
        /// Deletion is soft: the program and each of its location links get a Tombstone time and
        /// are saved, and then the list is reloaded from the backend.
        /// </summary>
        private async Task DeleteRunProgram()
        {
            if (SelectedRunProgram != null)
            {
                SelectedRunProgram.DTO.Tombstone = DateTime.Now;
                SelectedRunProgram.DTO.Locations.ForEach(x => x.Tombstone = DateTime.Now);
                // The DTO is read from the field here, so it is captured before SelectedRunProgram
                // is set to null below.
                GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(_selectedRunProgram.DTO);
                SelectedRunProgram = null;
                await GlobalProperty.CurrentContext.CommunicatorHandler.GetRunPrograms();
                if (UpdateData != null) { UpdateData(); }
            }
        }

        /// <summary>
        /// Order matters: validate and confirm first, then copy the edit fields into the program,
        /// save, reload the list, raise RunPrograms, close the window and call UpdateData. A failed
        /// check returns before anything is written.
        /// </summary>
        public async Task SaveEdit()
        {
            // Keeps FillSelectedRunProgram and the selection checks working when save runs with
            // nothing selected.
            if (SelectedRunProgram == null)
                SelectedRunProgram = new RunProgram(new RunProgramDTO(), GlobalProperty.CurrentContext.DataContext);

            if (!CanContinueToSave()) return;

            FillSelectedRunProgram();
            GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(_selectedRunProgram.DTO);
            await GlobalProperty.CurrentContext.CommunicatorHandler.GetRunPrograms();
            RaisePropertyChanged(() => RunPrograms);
            if (CloseEditWindowAction != null) { CloseEditWindowAction(); }
            if (UpdateData != null) { UpdateData(); }
        }

        /// <summary>
        /// Short-circuit evaluation: a field error stops before the selection check, and a missing
        /// selection stops before any warning dialog is shown.
        /// </summary>
        private bool CanContinueToSave() => ValidateFields() && CheckAtLeastOneItemSelected() && WarnSelectionsWillBeRemovedIfNeeded();

        /// <summary>
        /// Locations are checked first; cancelling that warning stops the save before the employee
        /// warning appears.
        /// </summary>
        private bool WarnSelectionsWillBeRemovedIfNeeded() => WarnForLocationSelection() && WarnForEmployeeSelection();

        /// <summary>
        /// Returns false only when the user cancels the warning. If the scope is not Employees and
        /// employees are still selected, OK tombstones every employee link on the DTO and clears
        /// the view's selection. Otherwise links whose EmployeeID is no longer among the selected
        /// IDs are tombstoned; for example stored IDs 3 and 7 with only 7 selected leaves 7 and
        /// tombstones 3.
        /// </summary>
        private bool WarnForEmployeeSelection()
        {
            bool willClearSelection = false;

            // if scope type is not employees and selection contains employees
            if (ScopeType != Enums.RunProgramSettings.ScopeType.Employees && SelectedEmployeeElements.Any())
            {
                // Cancel makes the dialog return false, which is returned to abort the save.
                willClearSelection = MessageHandler.ShowDialogMessage("Warning", "Selected employees will be removed", ViewModel.Messenger.ButtonsEnum.OkCancel, ViewModel.Messenger.ImageEnum.Warning);
                if (willClearSelection)
                {
                    delete_not_selected_employees();
                    ClearSelectedEmployees?.Invoke();
                }
                else return willClearSelection;
            }
            else
            {
                mark_missing_employees_to_delete();
                willClearSelection = true;
            }
            return true;

            void delete_not_selected_employees() => SelectedRunProgram.DTO.Employees.ForEach(x => x.Tombstone = DateTime.Now);
            void mark_missing_employees_to_delete()
            {
                foreach (var employeeDTO in SelectedRunProgram.DTO.Employees)
                {
                    // if employee was removed from selection
                    var selectedEmployee = SelectedEmployeeElements.Where(x => x.ID == employeeDTO.EmployeeID);
                    if (!selectedEmployee.Any())
                        employeeDTO.Tombstone = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Same rules as the employee check, applied to location links and LocationID: the user
        /// confirms the removal of all links, or links no longer selected are tombstoned.
        /// </summary>
        private bool WarnForLocationSelection()
        {
            bool willClearSelection = false;

            // if scope type is not location and selection contains locations
            if (ScopeType != Enums.RunProgramSettings.ScopeType.Locations && SelectedCompanyLocations.Any())
            {
                willClearSelection = MessageHandler.ShowDialogMessage("Warning", "Selected locations will be removed", ViewModel.Messenger.ButtonsEnum.OkCancel, ViewModel.Messenger.ImageEnum.Warning);
                if (willClearSelection)
                {
                    delete_not_selected_locations();
                    ClearSelectedCompanyLocations?.Invoke();
                }
                else
                    return willClearSelection;
            }
            else
            {
                mark_missing_locations_to_delete();
                willClearSelection = true;
            }
            return true;

            void delete_not_selected_locations() => SelectedRunProgram.DTO.Locations.ForEach(x => x.Tombstone = DateTime.Now);
            void mark_missing_locations_to_delete()
            {
                foreach (var locationDTO in SelectedRunProgram.DTO.Locations)
                {
                    // if location was removed from selection
                    var selectedLocation = SelectedCompanyLocations.Where(x => x.ID == locationDTO.LocationID);
                    if (!selectedLocation.Any())
                        locationDTO.Tombstone = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Writes every edit field into the RunProgram and its DTO, including the owner as the
        /// current employee and the current company. Selections are copied into new lists, so later
        /// changes to the observable collections do not alter the saved program.
        /// </summary>
        private void FillSelectedRunProgram()
        {
            SelectedRunProgram.DTO.EmployeeID = GlobalProperty.Employee.ID;
            SelectedRunProgram.IsAutomatic = IsAutomatic;
            SelectedRunProgram.Name = Name;
            SelectedRunProgram.PhoneEventDirectionType = PhoneEventDirectionType;
            SelectedRunProgram.PhoneEventOriginType = PhoneEventOriginType;
            SelectedRunProgram.ProgramType = Choice;
            SelectedRunProgram.PhoneStatusType = PhoneStatusType;
            SelectedRunProgram.UrlAction = UrlAction;
            SelectedRunProgram.Uri = Uri;
            SelectedRunProgram.WebRequestHeader = WebRequestHeader;
            SelectedRunProgram.WebRequestBody = WebRequestBody;
            SelectedRunProgram.Parameter = Parameter;
            // A null scope is saved as Personal.
            SelectedRunProgram.ScopeType = ScopeType.GetValueOrDefault(Enums.RunProgramSettings.ScopeType.Personal);
            SelectedRunProgram.WebRequestMethodType = WebRequestMethodType;
            SelectedRunProgram.CompanyLocations = SelectedCompanyLocations.ToList();
            SelectedRunProgram.Employees = SelectedEmployeeElements.ToList();
            SelectedRunProgram.DTO.CompanyID = GlobalProperty.CurrentCompany.Id;
            SelectedRunProgram.UseTimedExpiration = UseTimedExpiration;
            SelectedRunProgram.TimedExpirationSec = TimedExpirationSec;
        }

        /// <summary>
        /// Web requests are checked through the IDataErrorInfo validators first. Then a blank Uri
        /// is rejected for Url and File types with their own messages; for other non-Script types,
        /// such as WebRequest, a blank Uri is not rejected by this second check.
        /// </summary>
        private bool ValidateFields()
        {
            if (Choice == ProgramType.WebRequest)
            {
                //IsValid returns error message depending from other fields properties Choice, Uri and WebRequestBody.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    MessageHandler.ShowErrorMessage("Validation Failure.", "One or more data fields are not valid. " + ErrorMessage);
                    return false;
                }
            }
            if (Choice != ProgramType.Script && string.IsNullOrWhiteSpace(Uri))
            {
                if (Choice == ProgramType.Url)
                {
                    MessageHandler.ShowErrorMessage("Missing URL", "An URL is missing");
                    return false;
                }
                else if (Choice == ProgramType.File)
                {
                    MessageHandler.ShowErrorMessage("Missing path", "A path is missing");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Locations scope needs at least one location and Employees scope at least one employee;
        /// other scopes pass with empty selections.
        /// </summary>
        private bool CheckAtLeastOneItemSelected()
        {
            if (ScopeType == Enums.RunProgramSettings.ScopeType.Locations && !SelectedCompanyLocations.Any())
            {
                MessageHandler.ShowDialogMessage("Warning", "Please select at least one location", ViewModel.Messenger.ButtonsEnum.Ok, ViewModel.Messenger.ImageEnum.Warning);
                return false;
            }
            else if (ScopeType == Enums.RunProgramSettings.ScopeType.Employees && !SelectedEmployeeElements.Any())
            {
                MessageHandler.ShowDialogMessage("Warning", "Please select at least one employee", ViewModel.Messenger.ButtonsEnum.Ok, ViewModel.Messenger.ImageEnum.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hands the tag text to the view, which decides where to insert it.
        /// </summary>
        private void AddPrefixText(string value)
        {
            if (AddPrefixAction != null)
            {
                AddPrefixAction.Invoke(value);
            }
        }

        private void CopyToClipBoard(string value)
        {
            // The WPF clipboard must be used on the UI thread, so the call is marshalled there; it
            // runs at once if already on that thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                System.Windows.Clipboard.SetText(value);
            });
        }

        /// <summary>
        /// Forces the view to re-read the selection, the freshly built program list and the enum
        /// choice lists.
        /// </summary>
        public void RaiseProperties()
        {
            RaisePropertyChanged(() => SelectedRunProgram);
            RaisePropertyChanged(() => RunPrograms);
            RaisePropertyChanged(() => EventCollection);
            RaisePropertyChanged(() => InOutCollection);
            RaisePropertyChanged(() => ActionCollection);
        }

        /// <summary>
        /// Callbacks set by the view; each is checked for null before use here.
        /// </summary>
        public Action OpenEditWindowAction { get; set; }
        public Action ClearSelectedCompanyLocations { get; set; }
        public Action UpdateSelectedCompanyLocations { get; set; }
        public Action ClearSelectedEmployees { get; set; }

        public void OpenEditWindow()
        {
            if (OpenEditWindowAction != null) { OpenEditWindowAction(); }
        }

        #region Validation
        /// <summary>
        /// Never assigned, so it stays null; whole-object errors are read through ErrorMessage
        /// instead.
        /// </summary>
        public string Error { get; }

        /// <summary>
        /// Returns an error message indicating what is wrong with this object.
        /// </summary>
        public string ErrorMessage => IsValid();

        /// <summary>
        /// Returns an error message indicating what is wrong with the 'columnName' field.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            // Returns an empty string unless the program type is WebRequest and the column is
            // "Uri" or "WebRequestBody"; any other column name yields an empty string.
            get
            {
                //Result
                string result = string.Empty;

                //If program type is web request
                if (Choice == ProgramType.WebRequest)
                {
                    //Represent the custom rule
                    System.Windows.Controls.ValidationRule vr = null;
                    //Get the current employee setting
                    var cs = new CultureInfo(GlobalProperty.CurrentContext.DataContext.CurrentSettings.EmployeeSetting.Language);
                    //Will get the validation result
                    System.Windows.Controls.ValidationResult vResult = null;
                    //If the column name is Uri
                    if (columnName.Equals("Uri"))
                    {
                        //Instanciate the validator
                        vr = new NewRunProgram_WebRequest_UrlValidator();
                        // The validator's error content, possibly null, becomes the message for
                        // the field.
                        vResult = vr.Validate(Uri, cs);
                        //Test validation result
                        if (!vResult.IsValid)
                        {
                            //Get the error content
                            result = vResult.ErrorContent?.ToString();
                        }
                    }
                    //If the column name is WebRequestBody
                    else if (columnName.Equals("WebRequestBody"))
                    {
                        //Instanciate the validator
                        vr = new NewRunProgram_WebRequest_BodyValidator();
                        vResult = vr.Validate(WebRequestBody, cs);
                        //Test validation result
                        if (!vResult.IsValid)
                        {
                            //Get the error content
                            result = vResult.ErrorContent?.ToString();
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns an error message indicating what is wrong with this object.
        /// An error will be emitted according to the following properties validation: <see cref="Uri"/>, <see cref="WebRequestHeader"/>, <see cref="WebRequestBody"/>
        /// </summary>
        /// <returns>A <see cref="string"/> error</returns>
        private string IsValid()
        {
            // Fields are checked in order Uri, WebRequestHeader, WebRequestBody, and the first
            // non-empty message wins; if none has one, the empty string from the last check is
            // returned.
            string error = this[nameof(Uri)];
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }
            error = this[nameof(WebRequestHeader)];
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }
            error = this[nameof(WebRequestBody)];
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }
            return error;
        }
        #endregion
    }
}

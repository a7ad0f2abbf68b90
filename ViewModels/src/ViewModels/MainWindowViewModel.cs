/*
 * Backs the main window. It routes global hotkeys to call actions, exposes state the view binds
 * to, lazily builds handlers that share GlobalProperty and GlobalPhoneControl, and wraps call,
 * refresh, save, logout, login and clipboard actions in relay commands. Nearly every member reads
 * through GlobalProperty.CurrentContext, so that context and its DataContext must be set before
 * these properties are read or the commands run. Each command is created once on first access and
 * hands its work to RelayCommandHelper.RunMethodAsync, with can-execute decided by
 * RelayCommandHelper.GetCanExecuteBool. Window behaviour such as opening settings, switching the
 * main view or opening login is reached only through Action properties that the view assigns.
 */
using Authentication;
using CallCommunicator.Contracts;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using Models.Handlers;
using Models.Settings;
using Models.Settings.Datalayer;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ViewModels.Globals;
using ViewModels.Handlers;
using ViewModels.Messages;

namespace ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Callback that Refresh invokes before it reloads. While it is null, Refresh skips it.
        /// </summary>
        public Action SetSettingsFromOverviewAction { get; set; }

        /// <summary>
        /// Runs the action of the first configured hotkey whose key and modifiers match the press.
        /// It acts only when that hotkey is active and the employee's UseHotkeys is true. Each link
        /// from CurrentContext down to Hotkeys is null-checked, so a press before settings are
        /// loaded does nothing.
        /// </summary>
        private void HookedKey_KeyPressed(object sender, KeyPressedEventArgs e)
        {
            if (GlobalProperty.CurrentContext != null &&
                GlobalProperty.CurrentContext.CurrentSettings != null &&
                GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting != null &&
                GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.Hotkeys != null)
            {
                IReadOnlyList<Hotkey> Hotkeys = GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.Hotkeys;
                // With FirstOrDefault, if two hotkeys share a key combination, only the earlier
                // one in the list is considered. No match gives null, and the ?. check below
                // treats that as inactive.
                Hotkey hotkey = Hotkeys.FirstOrDefault(h => HotkeyIsEqual(h, e.Key, e.Modifiers));

                // Comparing with == true makes a null UseHotkeys count as off.
                if (hotkey?.IsActive == true &&
                    GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.UseHotkeys == true)
                {
                    // Type is matched as an exact, case-sensitive string. Any other value falls
                    // through the switch, so the press is ignored.
                    switch (hotkey.Type)
                    {
                        case "Answer":
                            AnswerHotkeyPressed();
                            break;
                        case "AttendedTransfer":
                            AttendedTransferHotkeyPressed();
                            break;
                        case "Call":
                            CallHotkeyPressed();
                            break;
                        case "Hangup":
                            HangUpHotkeyPressed();
                            break;
                        case "Retransfer":
                            RetransferHotkeyPressed();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The hook is created on first read, and the KeyPressed subscription is attached only at
        /// that point. A hook assigned through the setter gets no handler from this class.
        /// </summary>
        public KeyboardHook Keyboard
        {
            get
            {
                if (_keyboard == null)
                {
                    _keyboard = new KeyboardHook();
                    _keyboard.KeyPressed += new EventHandler<KeyPressedEventArgs>(HookedKey_KeyPressed);
                }

                return _keyboard;
            }
            set => _keyboard = value;
        }

        /// <summary>
        /// Recomputed from GlobalProperty.HaveAccess on every read. No change notification is
        /// raised for it.
        /// </summary>
        public bool HaveAccessOverview
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.Overview);
            }
        }

        /// <summary>
        /// Time of the last refresh that passed the throttle in Refresh. Its default is
        /// DateTime.MinValue, so the first refresh always passes.
        /// </summary>
        private DateTime _lastRefresh { get; set; }

        public IGlobalProperty GlobalProperty { get; set; }

        /// <summary>
        /// Reads through CurrentContext without a null check, so CurrentContext must be set before
        /// anything binds to this property.
        /// </summary>
        public IDataContext DataContext
        {
            get
            {
                return GlobalProperty.CurrentContext.DataContext;
            }
        }

        public IGlobalPhoneControl GlobalPhoneControl
        {
            get;
            set;
        }

        /// <summary>
        /// Set by Refresh just before LoadCompany. While it is true, Refresh does nothing.
        /// </summary>
        public bool Reload
        {
            get;
            set;
        }

        /// <summary>
        /// The getter never returns null. It creates an empty dictionary on first read without
        /// raising a change; only the setter notifies.
        /// </summary>
        public Dictionary<string, string> Phonenumbers
        {
            get
            {
                if (_phonenumbers == null)
                {
                    _phonenumbers = new Dictionary<string, string>();
                }
                return _phonenumbers;
            }
            set
            {
                _phonenumbers = value;
                RaisePropertyChanged(() => Phonenumbers);
            }
        }

        /// <summary>
        /// The equality check keeps repeated assignments of the same status from raising
        /// PropertyChanged. The other notifying properties below follow the same pattern.
        /// </summary>
        public EnumCallStatus CurrentStatus
        {
            get
            {
                return _currentStatus;
            }
            set
            {
                if (_currentStatus != value)
                {
                    _currentStatus = value;
                    RaisePropertyChanged(() => CurrentStatus);
                }
            }
        }

        public ConnectionStatus ConnectionStatus { get; private set; }

        public string ConnectionText { get; set; }

        /// <summary>
        /// Null assignments are ignored, so once the address is set it cannot be cleared back to
        /// null through this property.
        /// </summary>
        public string ConnectionAddress
        {
            get
            {
                return _connectionAddress;
            }
            set
            {
                if (value != null && _connectionAddress != value)
                {
                    _connectionAddress = value;
                    RaisePropertyChanged(() => ConnectionAddress);
                }
            }
        }

        public bool CompaniesVisibility
        {
            get
            {
                return _companiesVisibility;
            }
            set
            {
                if (_companiesVisibility != value)
                {
                    _companiesVisibility = value;

                    RaisePropertyChanged(() => CompaniesVisibility);
                }
            }
        }

        public bool Topmost
        {
            get
            {
                return _topmost;
            }
            set
            {
                if (_topmost != value)
                {
                    _topmost = value;

                    RaisePropertyChanged(() => Topmost);
                }
            }
        }

        /// <summary>
        /// Resolves the number for a right-click call from the RightClickedEmployee property. It
        /// uses DefaultPhoneNumber if that is non-empty, otherwise the communicator's default
        /// extension, otherwise TryGetPhone. It returns an empty string when no employee is
        /// right-clicked.
        /// </summary>
        public string GetRightClickedDefaultPhoneNumber(EmployeeElement _rightClickedEmployee)
        {
            string defaultPhoneNumber = null;
            if (RightClickedEmployee == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(RightClickedEmployee.DefaultPhoneNumber))
            {
                Task<string> defaultExtensionTask = GlobalProperty.CurrentContext.CommunicatorHandler.GetDefaultExtensionForRightClickCallAsync(RightClickedEmployee.DTO.ID);
                // Blocks the calling thread for at most two seconds. A lookup that has not
                // finished by then is ignored. For example, a reply after three seconds leaves
                // defaultPhoneNumber null, so TryGetPhone is returned.
                defaultExtensionTask.Wait(new TimeSpan(0, 0, 2));

                // IsCompleted is also true for a faulted or cancelled task, and reading Result
                // then throws an AggregateException to the caller.
                if (defaultExtensionTask.IsCompleted)
                {
                    defaultPhoneNumber = defaultExtensionTask.Result;
                }

                // A lookup that completed but returned null also falls back to TryGetPhone.
                if (defaultPhoneNumber == null)
                {
                    defaultPhoneNumber = RightClickedEmployee.TryGetPhone;
                }
            }
            else
            {
                defaultPhoneNumber = RightClickedEmployee.DefaultPhoneNumber;
            }

            return defaultPhoneNumber;
        }

        public string WLSettingsFolder
        {
            get
            {
                return _WLSettingsFolder;
            }

            set
            {
                if (_WLSettingsFolder != value)
                {
                    _WLSettingsFolder = value;
                    RaisePropertyChanged(() => WLSettingsFolder);
                }
            }
        }

        public string SettingsPath
        {
            get;
            set;
        }

        public DispatcherTimer DispatcherTimer
        {
            get;
            set;
        }

        public DispatcherTimer CalendarTimer
        {
            get;
            set;
        }

        public bool IsSaving
        {
            get
            {
                return _isSaving;
            }
            set
            {
                if (_isSaving != value)
                {
                    _isSaving = value;

                    this.RaisePropertyChanged(() => IsSaving);
                }
            }
        }

        public bool IsLoginWindowOpen
        {
            get
            {
                return _isLoginWindowOpen;
            }
            set
            {
                if (_isLoginWindowOpen != value)
                {
                    _isLoginWindowOpen = value;

                    this.RaisePropertyChanged(() => IsLoginWindowOpen);
                }
            }
        }

        /// <summary>
        /// True only while a debugger is attached to the running process.
        /// </summary>
        public bool IsDebugMode
        {
            get
            {
                return Debugger.IsAttached;
            }
        }


        public System.Runtime.Remoting.Channels.Ipc.IpcChannel IpcCh
        {
            get;
            set;
        }

        /// <summary>
        /// Created on first read without raising a change. Assigning a different instance notifies
        /// the view.
        /// </summary>
        public ClsTranslation Translation
        {
            get
            {
                if (_translation == null)
                {
                    _translation = new ClsTranslation();
                }

                return _translation;
            }
            set
            {
                if (_translation != value)
                {
                    _translation = value;
                    RaisePropertyChanged(() => Translation);
                }
            }
        }


        /// <summary>
        /// Like HaveAccessOverview, this is recomputed on each read with no change notification.
        /// </summary>
        public bool AllowedRightClick
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.RightClick);
            }
        }

        public bool HaveSwicthesAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.Switches);
            }
        }

        public IPhoneItem SchedulePhone
        {
            get
            {
                return _schedulePhone;
            }
            set
            {
                if (_schedulePhone != value)
                {
                    _schedulePhone = value;
                    this.RaisePropertyChanged(() => SchedulePhone);
                }
            }
        }

        public bool Startup
        {
            get;
            set;
        }

        public int LastCallIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Built once, with the GlobalProperty and GlobalPhoneControl references present at that
        /// moment. Later reassigning either property does not reach the existing handler.
        /// </summary>
        public WebServiceHostHandler WebServiceHostService
        {
            get
            {
                if (_webServiceHostService == null)
                {
                    _webServiceHostService = new WebServiceHostHandler(GlobalProperty, GlobalPhoneControl);
                }

                return _webServiceHostService;
            }
        }

        /// <summary>
        /// Captures WLSettingsFolder on first read. A later change of the folder is not passed to
        /// the handler that already exists.
        /// </summary>
        public RegistryHandler RegistryHandler
        {
            get
            {
                if (_registryHandler == null)
                {
                    _registryHandler = new RegistryHandler(GlobalProperty, WLSettingsFolder);
                }

                return _registryHandler;
            }
        }

        public ScreenSaverHandler ScreenSaverHandler
        {
            get
            {
                if (_screenSaverHandler == null)
                {
                    _screenSaverHandler = new ScreenSaverHandler(GlobalPhoneControl, GlobalProperty);
                }

                return _screenSaverHandler;
            }
        }

        public SystemEventHandler SystemEventHandler
        {
            get
            {
                if (_systemEventHandler == null)
                {
                    // Needs CurrentContext at first read, because it takes that context's
                    // DataContext at construction.
                    _systemEventHandler = new SystemEventHandler(GlobalPhoneControl, GlobalProperty.CurrentContext.DataContext);
                }

                return _systemEventHandler;
            }
        }


        private ThreadSafeList<RunProgram> RunPrograms
        {
            get { return GlobalProperty.CurrentContext.DataContext.RunPrograms; }
        }
        private ThreadSafeList<CompanyLocationNode> CompanyLocationNodes => GlobalProperty.CurrentContext.DataContext.Locations;
        /// <summary>
        /// Null when there is no selected contact or that contact has no default extension.
        /// </summary>
        private string DefaultExtension => GlobalProperty.CurrentContext.DataContext.SelectedContact?.DefaultExtension?.Extension;

        /// <summary>
        /// Returns null, not an empty sequence, when the user lacks RunManual access or no contact
        /// is selected.
        /// </summary>
        public IEnumerable<RunProgram> RunProgramManuels
        {
            get
            {
                if (GlobalProperty.HaveAccess(Functions.RunManual) && GlobalProperty?.SelectedContact != null)
                {
                    // Keeps only non-automatic programs and sorts them by Order, placing an unset
                    // Order at 999. For example, orders 2, unset and 1000 come out as 2, unset,
                    // 1000. The query is lazy, so it is re-run on each enumeration.
                    var runProgramManuelsCollection = Helpers.RunProgramHelper.FilterRunPrograms(RunPrograms, DefaultExtension, CompanyLocationNodes, GlobalProperty.SelectedContact.ID)
                        .Where(r => !r.IsAutomatic).OrderBy(itm => !itm.Order.HasValue ? 999 : itm.Order.Value);

                    return runProgramManuelsCollection;
                }
                else
                {
                    return null;
                }
            }
        }

        public IEnumerable<IGroupNode> ClickedSMSGroup
        {
            get
            {
                return _clickedSMSGroup;
            }
            set
            {
                _clickedSMSGroup = value;

                this.RaisePropertyChanged(() => ClickedSMSGroup);
            }
        }

        public Func<bool> OpenChooseSMSFunc
        {
            get;
            set;
        }


        public IEnumerable<EmployeeState> EmployeeStatesCollection
        {
            get
            {
                // Keeps only states whose DTO ID is above 1. The result is lazy and reflects
                // EmployeeStates at enumeration time.
                return GlobalProperty.CurrentContext.DataContext.EmployeeStates.Where(o => o.DTO.ID > 1);
            }
        }

        public IEnumerable<EmployeeState> MainContactEmployeeStateCollection
        {
            get
            {
                // Returns null when there is no selected contact or that contact has no state
                // entry, because the filter below needs the current state's ID.
                if (GlobalProperty.SelectedContact == null || GlobalProperty.SelectedContact.StateEntry == null)
                {
                    return null;
                }

                // Also drops the state the selected contact already has, then sorts by ID. The
                // single & evaluates both operands but gives the same result as &&.
                return GlobalProperty.CurrentContext.DataContext.EmployeeStates.Where(o => o.DTO.ID > 1 & o.DTO.ID != GlobalProperty.SelectedContact.StateEntry.State.ID).OrderBy(o => o.ID);
            }
        }

        public IEnumerable<RunProgram> CompanyRunPrograms
        {
            get
            {
                // ToList returns a new list, so callers get a snapshot that later changes to
                // RunPrograms do not alter.
                return GlobalProperty.CurrentContext.DataContext.RunPrograms.ToList();
            }
        }
        public IEnumerable<QueueElement> AllQueues
        {
            get
            {
                // No-show queues are excluded. The rest are sorted by name and materialized into a
                // new list on every read.
                var list = GlobalProperty.CurrentContext.DataContext.QueueElements
                                                                    .Where(q => !q.IsNoShow)
                                                                    .OrderBy(q => q.Name)
                                                                    .ToList();
                                                                
                return list;
            }
        }

        public EmployeeElement RightClickedEmployee
        {
            get
            {
                return _rightClickedEmployee;
            }
            set
            {
                if (_rightClickedEmployee != value)
                {
                    _rightClickedEmployee = value;
                    RaisePropertyChanged(() => RightClickedEmployee);
                    // ClickedWatchEmployeesCollection is computed from RightClickedEmployee, so
                    // its change is raised here as well.
                    RaisePropertyChanged(() => ClickedWatchEmployeesCollection);
                }
            }
        }

        public List<WatchEmployee> ClickedWatchEmployeesCollection
        {
            get
            {
                if (RightClickedEmployee == null)
                {
                    return null;
                }

                // Keeps watch entries that have a loaded Employee and whose EmployeeID equals the
                // right-clicked employee's ID. It returns a fresh list on every read.
                return Settings.CurrentCompany.WatchEmployees.Where(w => w.Employee != null && w.EmployeeID == RightClickedEmployee.ID).ToList();
            }
        }

        /// <summary>
        /// The command is created on first access and cached in its field. It only invokes
        /// OpenSettingsWindowAction, which the view supplies.
        /// </summary>
        public RelayCommand OpenSettingsWindowCommand => _openSettingsWindowCommand ?? (_openSettingsWindowCommand = new RelayCommand(async () => await RelayCommandHelper.RunMethodAsync(() => OpenSettingsWindowCommand, _openSettingsWindowCommand, () => OpenSettingsWindow()), () => RelayCommandHelper.GetCanExecuteBool(() => OpenSettingsWindowCommand)));

        public Action OpenSettingsWindowAction
        {
            get;
            set;
        }

        private void OpenSettingsWindow()
        {
            if (OpenSettingsWindowAction != null)
            {
                OpenSettingsWindowAction();
            }
        }

        public RelayCommand RedialCommand
        {
            get
            {
                return _redialCommand ?? (_redialCommand = new RelayCommand(async () => await RelayCommandHelper.RunMethodAsync(() => RedialCommand, _redialCommand, () => Redial()), () => RelayCommandHelper.GetCanExecuteBool(() => RedialCommand)));
            }
        }

        /// <summary>
        /// Dials the company's Redial number when one is set. The ten-second Thread.Sleep runs even
        /// when nothing was dialled, so the method always returns only after it.
        /// </summary>
        private void Redial()
        {
            if (!string.IsNullOrEmpty(Settings.CurrentCompany.Redial))
            {
                this.GlobalPhoneControl.MakeCall(Settings.CurrentCompany.Redial);
            }

            Thread.Sleep(10000);
        }

        /// <summary>
        /// After a successful call, the command holds for two seconds via MakeCallAndSleep.
        /// </summary>
        public RelayCommand<IPhoneItem> MakeCallCommand => _makeCallCommand ?? (_makeCallCommand = new RelayCommand<IPhoneItem>(async (phone) => await RelayCommandHelper.RunMethodAsync<IPhoneItem, RelayCommand<IPhoneItem>>(() => MakeCallCommand, _makeCallCommand, () => MakeCallAndSleep(phone, 2000), 10), (phone) => RelayCommandHelper.GetCanExecuteBool(() => MakeCallCommand)));

        private void MakeCallAndSleep(IPhoneItem phone, int millisecondsTimeout)
        {
            // Sleeps only when the call was placed. A failed MakeCall returns at once.
            if (MakeCall(phone))
            {
                Thread.Sleep(millisecondsTimeout);
            }
        }

        private bool MakeCall(IPhoneItem phone)
        {
            bool calling = this.GlobalPhoneControl.MakeCall(phone);
            // After a successful call, clears the search text unless KeepSearchOnCall is true. A
            // null setting counts as false.
            if (!Settings.EmployeeSetting.KeepSearchOnCall.GetValueOrDefault() && calling) GlobalProperty.SearchTxt = string.Empty;
            return calling;
        }

        private bool _makingCall
        {
            get;
            set;
        }

        public RelayCommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new RelayCommand(async () => await RelayCommandHelper.RunMethodAsync(() => RefreshCommand, _refreshCommand, () => Refresh(), 60), () => RelayCommandHelper.GetCanExecuteBool(() => RefreshCommand)));

        /// <summary>
        /// Runs only when no reload is in progress and the last accepted refresh was at least 15
        /// seconds ago. For example, a refresh at t=0 is accepted; one at t=10 s is skipped because
        /// _lastRefresh (0) is later than now minus 15 s (−5 s).
        /// </summary>
        private void Refresh()
        {
            if (!Reload && _lastRefresh <= DateTime.Now.AddSeconds(-15))
            {
                if (SetSettingsFromOverviewAction != null)
                {
                    SetSettingsFromOverviewAction();
                }

                // Stamped before the reload starts, so a reload that fails still counts toward the
                // 15-second throttle.
                _lastRefresh = DateTime.Now;

                // Reports the Connecting status to listeners before loading begins.
                MessageHandler.ConnectionStatusChange(ConnectionStatus.Connecting, "");

                // Set before LoadCompany so that refreshes arriving during the load return
                // immediately.
                Reload = true;

                LoadCompany(true);
            }
        }

        public RelayCommand SaveCommand => _saveCommand ?? (_saveCommand = new RelayCommand(async () => await RelayCommandHelper.RunMethodAsync(() => SaveCommand, _saveCommand, () => Save()), () => RelayCommandHelper.GetCanExecuteBool(() => SaveCommand)));

        /// <summary>
        /// Returns silently when there is no context. A failure in SaveSettings is logged, not
        /// thrown, and UpdateElements still runs.
        /// </summary>
        public void Save()
        {
            if (GlobalProperty.CurrentContext == null)
            {
                return;
            }

            try
            {
                GlobalProperty.CurrentContext.SettingsHandler.SaveSettings();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Save()");
            }

            GlobalProperty.UpdateElements();
        }

        public RelayCommand LogoutCommand => _logoutCommand ?? (_logoutCommand = new RelayCommand(async () => await RelayCommandHelper.RunMethodAsync(() => LogoutCommand, _logoutCommand, () => Logout(true)), () => RelayCommandHelper.GetCanExecuteBool(() => LogoutCommand)));

        public Action<bool> ChangeMainViewAction
        {
            get;
            set;
        }

        /// <summary>
        /// Tears down the session in a fixed order. First it resets login state and switches the
        /// view. When removeUserInformation is true, it also clears the user, contact, company and
        /// stored tokens. It then saves, disposes the context, clears functions and notifies
        /// listeners. ChangeMainViewAction and OpenLoginWindowAction are called without null
        /// checks, so both must be assigned before this runs.
        /// </summary>
        public void Logout(bool removeUserInformation)
        {
            try
            {
                // Only the connection-address logging sits in the try block, so an error reading
                // the address is logged and logout continues.
                string message = "CommunicatorServiceClient is ";
                message += $" - Connected address: {GlobalProperty.CurrentContext.CommunicatorHandler.CommunicatorConnectedAddress}";

                Logger.LogInfo(message);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Logout(bool removeUserInformation)");
            }

            // Resets the login progress so the login window that opens at the end starts from
            // zero.
            GlobalProperty.CurrentContext.DataContext.LoginProgress = 0;
            IsLoginWindowOpen = true;

            GlobalProperty.CurrentContext.CommunicatorHandler.LoggedIn = false;
            ChangeMainViewAction(false);


            if (removeUserInformation)
            {
                GlobalProperty.Username = null;
                GlobalProperty.SelectedContact = null;
                GlobalProperty.CurrentCompany = null;
                tokenStore.Clear();
            }

            // Save runs before Dispose because it reads CurrentContext.SettingsHandler.
            Save();

            // After this, members that read through CurrentContext are not used until a new login
            // builds a context.
            GlobalProperty.CurrentContext.Dispose();

            GlobalProperty.CurrentFunctions.Clear();

            GlobalProperty.UpdateElements();

            CloseOverview();

            // Broadcasts the logout on the default messenger so other registered view models can
            // react.
            Messenger.Default.Send(new MainLogoutMessage(true));

            OpenLoginWindowAction(true);
        }

        public RelayCommand OpenLoginWindowCommand => _openLoginWindowCommand ?? (_openLoginWindowCommand = new RelayCommand(async () => await RelayCommandHelper.RunMethodAsync(() => OpenLoginWindowCommand, _openLoginWindowCommand, () => OpenLoginWindow()), () => RelayCommandHelper.GetCanExecuteBool(() => OpenLoginWindowCommand)));

        public Action<bool> OpenLoginWindowAction
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike Logout, this checks OpenLoginWindowAction for null and does nothing when it is
        /// unset.
        /// </summary>
        public void OpenLoginWindow()
        {
            if (OpenLoginWindowAction != null)
            {
                OpenLoginWindowAction(true);
            }
        }

        public RelayCommand RightClickMakeCallCommand => _rightClickMakeCallCommand ?? (_rightClickMakeCallCommand = new RelayCommand(async () => await RelayCommandHelper.RunMethodAsync(() => RightClickMakeCallCommand, _rightClickMakeCallCommand, () => RightClickMakeCall(), 10), () => RelayCommandHelper.GetCanExecuteBool(() => RightClickMakeCallCommand)));

        /// <summary>
        /// When no employee is right-clicked, the resolved number is an empty string, and that
        /// string is still passed to the call.
        /// </summary>
        public void RightClickMakeCall()
        {
            string phoneNumber = GetRightClickedDefaultPhoneNumber(RightClickedEmployee);
            this.MakeCallAndClearSearch(phoneNumber);
        }

        public RelayCommand<string> MakeCallNumberCommand => _makeCallNumberCommand ?? (_makeCallNumberCommand = new RelayCommand<string>(async (number) => await RelayCommandHelper.RunMethodAsync<string, RelayCommand<IPhoneItem>>(() => MakeCallCommand, _makeCallNumberCommand, () => MakeCallAndClearSearch(number), 10), (number) => RelayCommandHelper.GetCanExecuteBool(() => MakeCallCommand)));

        /// <summary>
        /// After a successful call, it clears the search unless KeepSearchOnCall is set, then holds
        /// for five seconds. A failed call returns immediately.
        /// </summary>
        public void MakeCallAndClearSearch(string number)
        {
            if (MakeCall(number))
            {
                if (!Settings.EmployeeSetting.KeepSearchOnCall.GetValueOrDefault()) GlobalProperty.SearchTxt = string.Empty;
                Thread.Sleep(TimeSpan.FromSeconds(5));
            }
        }

        public bool MakeCall(string number)
        {
            // Returns whether GlobalPhoneControl reported the call as placed. The search text is
            // cleared only in that case.
            bool calling = this.GlobalPhoneControl.MakeCall(number);
            if (!Settings.EmployeeSetting.KeepSearchOnCall.GetValueOrDefault() && calling) GlobalProperty.SearchTxt = string.Empty;
            return calling;
        }

        public RelayCommand<string> CopyPhoneNumberCommand => _copyPhoneNumberCommand ?? (_copyPhoneNumberCommand = new RelayCommand<string>(async (number) => await RelayCommandHelper.RunMethodAsync<string, RelayCommand<string>>(() => CopyPhoneNumberCommand, _copyPhoneNumberCommand, () => ThreadSafeCopyToClipBoard(number)), (number) => RelayCommandHelper.GetCanExecuteBool(() => CopyPhoneNumberCommand)));

        /// <summary>
        /// Clipboard access needs an STA thread, so a dedicated STA thread is started. The method
        /// returns without waiting for it.
        /// </summary>
        private void ThreadSafeCopyToClipBoard(string number)
        {
            try
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        // A null number is copied as an empty string. Passing true keeps the data
                        // on the clipboard after the application exits.
                        Clipboard.SetDataObject(number ?? "", true);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex);
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                // As a foreground thread, it keeps the process alive until the copy has finished.
                thread.IsBackground = false;
                thread.Start();
            }
            catch (Exception ex)
            {
                // Catches failures to create or start the thread. Errors inside the copy itself
                // are logged by the inner handler.
                Logger.LogError(ex);
            }
        }
    }
}

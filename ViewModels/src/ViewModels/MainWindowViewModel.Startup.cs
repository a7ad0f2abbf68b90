/*
 * Connects the main window's view model to the rest of the program and runs its start-up. The
 * constructor subscribes to changes on the global property object, to unhandled exceptions, to
 * hotkey changes and to a set of messenger messages, and each of these routes to a private handler
 * here. WindowLoaded ends by opening the log-in window. When the messenger reports that window
 * closed, AfterLogin is queued at idle priority and then runs on a worker thread, where it applies
 * the user's settings and picks the company to load. _loginToken and _requestedCompany keep
 * repeated closes and company changes from loading twice.
 */
using Authentication;
using CommunicatorManager;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Helpers;
using Models;
using Models.Handlers;
using Models.Settings;
using Models.Tree.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using ViewModels.Globals;
using ViewModels.Handlers;
using ViewModels.Messages;

namespace ViewModels
{
    /// <summary>
    /// The start of the main window's view model: what it hears from the rest of the program, the
    /// start-up after the window has loaded and after each log-in, and the fields of all parts.
    /// </summary>
    public partial class MainWindowViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private readonly ICredentialStore tokenStore;
        /// <summary>
        /// Source of the access token: AfterLogin compares it with _loginToken, and Reconnect
        /// checks that it exists and is valid before reloading.
        /// </summary>
        private readonly ITokenManager tokenManager;

        private RelayCommand<ITalkItem> _answerCallCommand, _hangupCommand, _holdCallCommand, _takeRingingCallCommand;
        private RelayCommand<IPhoneItem> _callForwardCommand, _dndCommand, _duoCallCommand, _nocCommand, _sendMailCommand, _tranferCallCommand, _makeCallCommand;
        private RelayCommand<object> _changeContactsStateCommand;
        private RelayCommand<EmployeeState> _changeSelectedStateCommand;
        private RelayCommand _closeOverviewCommand, _collapseAllCommand, _editWatchesCommand, _expandAllCommand, _importContactsFromCSVCommand,
            _importGoogleContactCommand, _importOutlookCommand, _logoutCommand, _newGroupCommand, _openLoginWindowCommand, _openSettingsWindowCommand,
            _redialCommand, _refreshCommand, _restoreQueueWindowsCommand, _rightClickMakeCallCommand, _saveCommand, _showOverviewCommand,
            _showSwicthesCommand, _translateCommand;
        private RelayCommand<IExpandableNode> _collapseCommand, _expandCommand;
        private RelayCommand<string> _copyPhoneNumberCommand, _makeCallNumberCommand, _transferNumberCommand;
        private RelayCommand<QueueElement> _createQueueWindowCommand, _openAddumberToQueueCommand;
        private RelayCommand<IContactNode> _deleteContactCommand, _editContactCommand, _openChangeStateWindowCommand, _openStateHistoryCommand,
            _openWatchCommand, _tryTakeRingingCallCommand;
        private RelayCommand<IGroupNode> _deleteGroupCommand, _groupEmailCommand, _groupSMSCommand, _newContactCommand, _renameGroupCommand;
        private RelayCommand<Models.State.MailPhoneParameter> _sendMailCommandTemplate;
        private RelayCommand<QueueWaitingItem> _takeCallFromQueueCommand;

        /// <summary>
        /// Guards for tree commands such as NewContactCommand. Each is set while its command's task
        /// runs and is also part of that command's can-execute test, so the button stays disabled
        /// and a second click is ignored.
        /// </summary>
        private bool _isAddToMyContactsInProgress, _isDeleteGroupInProgress, _isDelteContactInProgress, _isEditContactInProgress,
            _isExpandingInProgress, _isGroupEmailInProgress, _isGroupSMSInProgress, _isImportContactsInProgress, _isNewContactInProgress,
            _isNewGroupInProgress;
        private bool _companiesVisibility, _isLoginWindowOpen, _isSaving, _topmost;
        private string _connectionAddress, _WLSettingsFolder;
        private EnumCallStatus _currentStatus;
        private IEnumerable<IGroupNode> _clickedSMSGroup;
        private Dictionary<string, string> _phonenumbers;
        private KeyboardHook _keyboard;
        private RegistryHandler _registryHandler;
        private ScreenSaverHandler _screenSaverHandler;
        private SystemEventHandler _systemEventHandler;
        private WebServiceHostHandler _webServiceHostService;
        private EmployeeElement _rightClickedEmployee;
        private IPhoneItem _schedulePhone;
        private IContactNode _selectedEmployeeElement;
        private ClsTranslation _translation;

        /// <summary>
        /// _requestedCompany is the company a load was last asked for, so a CurrentCompany change
        /// for that same company does not start a second load. _shownCompany is the company now on
        /// screen, and UnloadOldCompany uses it to tell a reload from a switch.
        /// </summary>
        private Company _requestedCompany, _shownCompany;
        /// <summary>
        /// Employee whose settings were last applied. It stays null until the first log-in, so that
        /// log-in does not call HandleSettingsAfterLogin.
        /// </summary>
        private int? _settingsEmployeeID;
        /// <summary>
        /// Token of the last handled log-in. MainLogoutMessage clears it, so the next log-in is
        /// handled even if it returns an equal token.
        /// </summary>
        private string _loginToken;

        public MainWindowViewModel(IGlobalProperty globalProperty, IGlobalPhoneControl globalPhoneControl, ICredentialStore tokenStore, ITokenManager tokenManager)
        {
            GlobalProperty = globalProperty;
            GlobalPhoneControl = globalPhoneControl;
            this.tokenStore = tokenStore;
            this.tokenManager = tokenManager;
            Startup = true;

            // Only a GlobalProperty that raises PropertyChanged can report a company chosen in the
            // company box; otherwise GlobalProperty_PropertyChanged never runs.
            if (GlobalProperty is INotifyPropertyChanged notifier)
                notifier.PropertyChanged += GlobalProperty_PropertyChanged;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Communicator.HotkeyData.HotkeysChanged += SetupHotkeysWhenUsed;

            Messenger.Default.Register<MainIsLoginWindowOpenMessage>(this, m => OnLoginWindowOpenChanged(m.IsOpen));
            // Logout forgets both the company and the token, so the next log-in, even by the same
            // user, passes the token test in AfterLogin and reloads the company.
            Messenger.Default.Register<MainLogoutMessage>(this, m => { _requestedCompany = null; _loginToken = null; });
            Messenger.Default.Register<MainSetCompanySettingsMessage>(this, m => SetCompanySettings(m.Settings));
            Messenger.Default.Register<MainShowOverviewMessage>(this, m => ShowOverview());
            Messenger.Default.Register<MainRestoreQueueWindowsMessage>(this, m => RestoreQueueWindows());
            Messenger.Default.Register<MainOpenSwitchboardMessage>(this, m => OpenSwitchboardAction?.Invoke());
            Messenger.Default.Register<MainSetActiveDictionaryMessage>(this, m => Translation.SetActiveDictionary(m.Language, m.Translations));
            // Both messages lead to the same call, and StartUrlCallService discards the returned
            // task, so the sender does not wait for the host to start.
            Messenger.Default.Register<MainStartHostAsyncMessage>(this, m => StartUrlCallService());
            Messenger.Default.Register<MainStartUrlCallServiceMessage>(this, m => StartUrlCallService());
            Messenger.Default.Register<NotificationMessage<ConnectionStatus>>(this, m => SetConnectionStatus(m.Content, m.Notification));
            Messenger.Default.Register<ConnectionStatusMessage>(this, OnConnectionStatusMessage);
            Messenger.Default.Register<RequestReconnectMessage>(this, m => Reconnect());
            Messenger.Default.Register<SettingsChangedMessage>(this, m => OnSettingsChanged());
            Messenger.Default.Register<OnEmployeeStateChangedMessage>(this, m =>
            {
                // Only a change to the employee who is the selected contact refreshes the two
                // state collections; a null employee is ignored.
                if (m.Employee != null && m.Employee == GlobalProperty.SelectedContact) RaiseEmployeeStatesCollection();
            });
        }

        /// <summary>
        /// Null until a context with settings exists, so callers read it with ?. .
        /// </summary>
        public CommunicatorSetting Settings => GlobalProperty.CurrentContext?.CurrentSettings;

        public bool IsAnsweringCall { get; set; }

        public Action OpenSwitchboardAction { get; set; }
        public Action CloseSwitchboardAction { get; set; }
        public Action CloseMainWindowAction { get; set; }
        public Action SetMainWindowPostionAction { get; set; }
        public Action CloseAllQueueWindowsAction { get; set; }
        public Action CloseOverviewAction { get; set; }
        public Action<IContactNode> OpenStateHistoryAction { get; set; }

        /// <summary>Called by the main window once it has loaded: folders, log, listeners, then the log-in window.</summary>
        public void WindowLoaded()
        {
            // LoadData runs first. A failing IPC host start is only logged and start-up goes on,
            // which leaves IpcCh unset for CloseSave.
            LoadData();
            try
            {
                IpcCh = CommunicatorIpcHost.Start();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "WindowLoaded() IPC");
            }
            // The two properties are read only for what their getters do; the values themselves
            // are discarded.
            _ = ScreenSaverHandler;
            _ = SystemEventHandler;
            // The flag is set before the window is asked to open, so bindings already see the
            // log-in window as open.
            IsLoginWindowOpen = true;
            OpenLoginWindowAction?.Invoke(false);
        }

        /// <summary>Saves the window positions and the settings before the program ends.</summary>
        public void CloseSave()
        {
            // Window positions are taken before Save runs.
            SetMainWindowPostionAction?.Invoke();
            Save();
            // _keyboard may still be null when hotkeys were never set up, hence the ?. .
            _keyboard?.UnhookAll();
            CommunicatorIpcHost.Stop(IpcCh);
        }

        public void RaiseEmployeeStatesCollection()
        {
            // Both collections depend on the selected contact's states, so they are raised
            // together.
            RaisePropertyChanged(() => EmployeeStatesCollection);
            RaisePropertyChanged(() => MainContactEmployeeStateCollection);
        }

        private void OnLoginWindowOpenChanged(bool isOpen)
        {
            IsLoginWindowOpen = isOpen;
            if (isOpen)
                return;

            // After the code that closed the log-in window (e.g. ChangeUser) has run.
            Action afterLogin = () => Task.Run(() => AfterLogin());
            // ApplicationIdle lets the code that closed the window finish first, and AfterLogin
            // then runs off the UI thread. With no UI dispatcher the action runs at once.
            if (DispatcherHelper.UIDispatcher != null)
                DispatcherHelper.UIDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, afterLogin);
            else
                afterLogin();
        }

        /// <summary>After a log-in: the user's settings, language, hotkeys and URL-call service, then the company.</summary>
        private void AfterLogin()
        {
            try
            {
                // A log-in gives a new token; a log-in window closed without one changes nothing.
                string token = GlobalProperty.CurrentContext.CommunicatorHandler.LoggedIn ? tokenManager.GetAccessToken() : null;
                // Example: closing the window without logging in gives a null token and returns. A
                // second close after the same log-in gives the same token and also returns. Only a
                // new token goes on.
                if (token == null || token == _loginToken)
                    return;
                _loginToken = token;

                var context = GlobalProperty.CurrentContext;
                int? employeeID = GlobalProperty.Employee?.ID;
                // Settings are handled again only when a different employee logs in after an
                // earlier one. The first log-in (no value yet) and a repeat log-in by the same
                // employee skip this.
                if (_settingsEmployeeID.HasValue && _settingsEmployeeID != employeeID)
                    context.SettingsHandler.HandleSettingsAfterLogin();
                _settingsEmployeeID = employeeID;

                var settings = context.CurrentSettings;
                // EmployeeSetting is read without a null check, so it must be present whenever
                // settings itself is not null.
                string language = settings?.EmployeeSetting.Language;
                if (!string.IsNullOrEmpty(language))
                    Translation.SetActiveDictionary(language, context.CommunicatorHandler.GetTranslations(language));

                SetupHotkeysWhenUsed();
                StartUrlCallService();
                // LoadCompany runs only when a company was found. SetCurrentCompany sets
                // _requestedCompany before CurrentCompany, so GlobalProperty_PropertyChanged does
                // not start a second load.
                if (SetCurrentCompany(settings))
                    LoadCompany(false);
                // An empty property name tells bindings that every property may have changed.
                RaisePropertyChanged(string.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "AfterLogin()");
            }
        }

        /// <summary>The token ran out while loading: renew it and load again, else log in again.</summary>
        private void Reconnect()
        {
            if (tokenManager.GetAccessToken() != null && tokenManager.IsAuthTokenTokenValid())
            {
                // The services are reconnected first, so the reload in LoadCompany(true) runs on
                // fresh connections.
                GlobalProperty.CurrentContext.CommunicatorHandler.ReconnectToServices();
                LoadCompany(true);
            }
            else
            {
                Logout(false);
            }
        }

        /// <summary>Makes the company the settings name (else the employee's own, else the first one) the current company; false when there is none.</summary>
        private bool SetCurrentCompany(CommunicatorSetting settings)
        {
            var companies = DataContext.Companies;
            if (companies == null || companies.Count == 0)
            {
                MessageHandler.ShowErrorMessage("Company", "The user has no company");
                return false;
            }

            int? companyID = settings?.EmployeeSetting.CurrentCompanyID;
            // Fallback order is the settings' CurrentCompanyID, then the employee's CompanyID,
            // then the first company in the list. Example: settings name company 7, which is not
            // in the list, and the employee belongs to company 3, which is; company 3 is chosen.
            Company company = companies.FirstOrDefault(c => c.Id == companyID) ?? companies.FirstOrDefault(c => c.Id == GlobalProperty.Employee?.CompanyID) ?? companies[0];
            // The company box is visible only when there is more than one company to choose from.
            CompaniesVisibility = companies.Count > 1;
            // Set before CurrentCompany, so the change handler sees this company as already
            // requested and does not load it a second time.
            _requestedCompany = company;
            GlobalProperty.CurrentCompany = company;
            return true;
        }

        /// <summary>Another company chosen (the company box): load it.</summary>
        private void GlobalProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IGlobalProperty.CurrentCompany))
                return;

            Company company = GlobalProperty.CurrentCompany;
            // A new load starts only for a non-null company that differs from the one already
            // requested, and only while logged in. Other changes are ignored.
            if (company != null && company != _requestedCompany && GlobalProperty.CurrentContext?.CommunicatorHandler?.LoggedIn == true)
            {
                _requestedCompany = company;
                // The load runs on a worker thread, so whoever raised the change is not blocked.
                Task.Run(() => LoadCompany(false));
            }
        }

        /// <summary>Before a (re)load: queue windows close (they are restored after the load); a new company also closes its switchboard and overview.</summary>
        private void UnloadOldCompany()
        {
            // Queue windows close on every load, including a reload of the same company.
            CloseAllQueueWindowsAction?.Invoke();
            Company company = GlobalProperty.CurrentCompany;
            // The switchboard, overview and selections are cleared only when the company differs
            // from the one shown. The first load (_shownCompany null) and a reload of the same
            // company keep them.
            if (_shownCompany != null && _shownCompany != company)
            {
                CloseSwitchboardAction?.Invoke();
                CloseOverview();
                RightClickedEmployee = null;
                SelectedEmployeeElement = null;
            }
            _shownCompany = company;
        }

        /// <summary>The shared mobiles of the company by number, and one of them as the SMS sender when the settings name it.</summary>
        private void GetSharedMobilePhones()
        {
            // Entries without a mobile number are dropped before grouping.
            var shared = DataContext.SharedMobiles.Where(p => !string.IsNullOrEmpty(p.Mobile)).ToList();
            // Duplicate numbers keep the name of the first entry. Example: two shared phones with
            // the same mobile give one key mapped to the first phone's name.
            Phonenumbers = shared.GroupBy(p => p.Mobile).ToDictionary(g => g.Key, g => g.First().Name);

            EmployeeElement contact = GlobalProperty.SelectedContact;
            int? smsExtension = Settings?.CurrentCompany?.SMSExtension;
            // A sender is set only when the contact has none and the company names an extension
            // above zero. A null extension fails the > 0 test, because a lifted comparison with
            // null is false.
            if (contact != null && contact.MobileForSMS == null && smsExtension > 0)
            {
                IPhoneItem mobile = shared.FirstOrDefault(p => p.ExtensionInt == smsExtension.Value);
                if (mobile != null) contact.MobileForSMS = mobile;
            }
        }

        /// <summary>Registers the global hotkeys when the employee uses them (or again, once registered).</summary>
        private void SetupHotkeysWhenUsed()
        {
            // Once _keyboard exists, the call runs whatever UseHotkeys says, so every later change
            // still reaches SetupHotkeys.
            if (_keyboard != null || Settings?.EmployeeSetting.UseHotkeys == true)
                SetupHotkeys();
        }

        private void StartUrlCallService()
        {
            // The returned task is discarded, so neither this method nor its callers observe its
            // exceptions.
            _ = WebServiceHostService.StartHostAsync();
        }

        private void OnSettingsChanged()
        {
            try
            {
                // A failing save is only logged, and UpdateRunPrograms still runs.
                GlobalProperty.CurrentContext?.SettingsHandler?.SaveSettings();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "OnSettingsChanged()");
            }
            UpdateRunPrograms();
        }

        private void OnConnectionStatusMessage(ConnectionStatusMessage message)
        {
            // Chat status is not shown in the connection status.
            if (message.ServiceType == ServiceType.Chat)
                return;

            SetConnectionStatus(message.Status, $"{message.ServiceType}: {message.Status}");
            // The address is read only when the data service reports Connected.
            if (message.ServiceType == ServiceType.CommunicatorData && message.Status == ConnectionStatus.Connected)
                ConnectionAddress = GlobalProperty.CurrentContext?.CommunicatorHandler?.CommunicatorConnectedAddress;
        }

        private void SetConnectionStatus(ConnectionStatus status, string text)
        {
            ConnectionStatus = status;
            ConnectionText = text;
            // Both properties are raised after both values are set, so bindings see a status and
            // text that match.
            RaisePropertyChanged(nameof(ConnectionStatus));
            RaisePropertyChanged(nameof(ConnectionText));
        }

        private string TrimAndRemoveSpaces(string number)
        {
            return GlobalPhoneControl.TrimAndRemoveSpaces(number);
        }

        private void ExpandSubItems(IExpandableNode node, bool expand)
        {
            // A node is set before its children, and the recursion follows group members only.
            // ToList takes a copy of the members before the walk.
            node.IsExpanded = expand;
            if (node is IGroupNode group)
            {
                foreach (IExpandableNode child in group.Members.OfType<IExpandableNode>().ToList())
                    ExpandSubItems(child, expand);
            }
        }

        private void OpenEmailClient(string emailAddresses)
        {
            if (!GlobalProperty.CurrentContext.SendMailLocal(emailAddresses, null, null))
                MessageHandler.ShowErrorMessage("E-mail", "No e-mail program could be opened");
        }

        /// <summary>SMS to the mobiles of a group: the user ticks the group and its subgroups to include, then writes the SMS.</summary>
        private void GroupSMS(IGroupNode groupNode)
        {
            var groups = new List<IGroupNode>();
            AddGroupAndSubgroups(groupNode, groups);
            // Every group in the subtree starts ticked, so the user only has to untick groups.
            groups.ForEach(g => g.Checked = true);
            // The Checked flags on these same group objects are read back after OpenChooseSMSFunc
            // returns.
            ClickedSMSGroup = groups;

            // A missing dialog function or a false answer cancels the SMS.
            if (OpenChooseSMSFunc == null || !OpenChooseSMSFunc())
                return;

            // Takes the mobiles of the direct contacts of each ticked group, with duplicates
            // removed. A subgroup counts only when it is ticked itself, because
            // AddGroupAndSubgroups put it in the list as a separate entry.
            var numbers = groups.Where(g => g.Checked)
                .SelectMany(g => g.Members.OfType<IContactNode>())
                .SelectMany(c => c.Phones)
                .Where(p => p.IsMobile && !string.IsNullOrEmpty(p.Mobile))
                .Select(p => p.Mobile)
                .Distinct()
                .ToList();
            if (numbers.Count == 0)
            {
                MessageHandler.ShowInformationMessage("Group SMS", "There are no mobile numbers in the chosen groups");
                return;
            }

            // Numbers are joined with ';' into one recipient string. Example: 0701 and 0702 give
            // "0701;0702".
            Messenger.Default.Send(new SMSOpenSMSWindowMessage(null, string.Join(";", numbers)));
        }

        private static void AddGroupAndSubgroups(IGroupNode group, List<IGroupNode> groups)
        {
            // Depth-first, each parent before its subgroups.
            groups.Add(group);
            foreach (IGroupNode child in group.Members.OfType<IGroupNode>())
                AddGroupAndSubgroups(child, groups);
        }
    }
}

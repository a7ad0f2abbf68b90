/*
 * Connects the WCF data service, the phone-event service and the chat service to the shared model
 * in IDataContext, and loads company data into that model. CreateServices runs first. It discovers
 * server addresses over HTTP, connects the data client and then the phone-event client, and starts
 * a 15-minute timer. Start and LoadContext then clear the model, switch the company subscription
 * and fill the model in stages that report progress from 0 to 100. Employees and phone items are
 * fetched in parallel and built in chained callbacks before queues, contacts, templates and
 * handlers load. Server callbacks wired in the connect methods update the same model in place
 * while the client runs.
 */
namespace ViewModels
{
    using Authentication;
    using AsteriskService.Services.Contracts;
    using AsteriskService.Services.Contracts.Callback;
    using AsteriskService.Services.DTO;
    using AsteriskService.Services.DTO.Events;
    using BackendService.Contracts;
    using BackendService.WCF.Client;
    using BackendService.WCF.DataService.Contracts;
    using BackendService.WCF.DataService.Contracts.Exceptions;
    using Communicator.Infrastructure;
    using Communicator.Infrastructure.Interfaces.Clients;
    using Communicator.Services.Contracts;
    using Communicator.Services.Contracts.CallBack;
    using Communicator.Services.DTO;
    using Communicator.Services.DTO.RunProgramDTOs;
    using CommonDTO;
    using GalaSoft.MvvmLight.Ioc;
    using GalaSoft.MvvmLight.Messaging;
    using Helpers;
    using CommonServiceLocator;
    using Models;
    using Models.Enums;
    using Models.Tree.Contacts;
    using Models.Tree.Interfaces;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using ResellerSystem.Contracts.DTOs;
    using ResellerSystem.Contracts.Enums;
    using Serilog;
    using System;
    using System.Collections.Generic;
    using System.Deployment.Application;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using ViewModels.Globals;
    using ViewModels.Handlers;
    using ViewModels.Handlers.Asterisk;
    using ViewModels.Messages;
    using static Models.Functions;
    using static ViewModels.Handlers.MessageHandler;
    using CallType = ViewModels.Messages.CallType;
    using Company = Models.Company;
    using EventHandler = System.EventHandler;
    using ServiceTypeEnum = Models.Enums.ServiceTypeEnum;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// This class connects the Services to the model.
    /// If anything need to get added to the model they should be done here.
    /// 
    /// It's important that this is the only glue to connect those two and no models should see the services.
    /// 
    /// This class also only know the services, and not the model objects.
    /// </summary>
    public class CommunicatorHandler : ICommunicatorHandler, IHandler, IDisposable
    {
        /// <summary>
        /// Win32 import used once, after a context load. OnGetEmployeesCompleted passes -1 for both
        /// sizes, which asks Windows to trim the process working set as far as it can.
        /// </summary>
        [DllImport("KERNEL32.DLL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);

        /// <summary>
        /// Returns the pseudo-handle of the current process, which is passed straight to
        /// SetProcessWorkingSetSize.
        /// </summary>
        [DllImport("KERNEL32.DLL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// Holds the server call records fetched by the last SetCallerHistory call for a talking
        /// call. Other call types reuse whatever list is already here.
        /// </summary>
        private List<CDR> lastFiveEstablishingCallDTOList = new List<CDR>();
        /// <summary>
        /// Stays false until the first LoadContext. That first load skips reconnecting because the
        /// services were just created at login. Every later load recreates them.
        /// </summary>
        private bool hasBeenCalledFirstTime = false;

        /// <summary>
        /// Translation key whose translated text becomes the "To" label of a grouped SMS batch in
        /// GetSMSLog.
        /// </summary>
        private const string BATCH_SMS = "Multiple";
        private readonly ITokenManager tokenManager;
        private readonly HttpClient httpClient;
        private readonly IResellerMobileClient resellerClient;

        /// <summary>
        /// Holds the single discovery base address read from the "DiscoverURL" configuration entry
        /// when the object is created. GetPaths tries the entries in list order.
        /// </summary>
        private List<string> _discoverServerList = new List<string> { SimpleIoc.Default.GetInstance<Microsoft.Extensions.Configuration.IConfiguration>()["DiscoverURL"] };
        
        /// <summary>
        /// Company whose server subscriptions are active. SetCurrentCompany unsubscribes it before
        /// replacing it, and CreatePhoneItemsAsync compares phone owners against its Id.
        /// </summary>
        private Company _currentCompany = null;
        private bool _loggedIn = false;
        /// <summary>
        /// Repeating 15-minute timer created by StartUpdateTimer. Its tick reloads the context when
        /// the local date has changed.
        /// </summary>
        private Timer updator;
        /// <summary>
        /// Local time of the last day-change reload, compared by date only in UpdateTimer_Elapsed.
        /// </summary>
        private DateTime oldDay;
        
        /// <summary>
        /// Factory for both WCF clients and, through the constructor argument, the chat client.
        /// </summary>
        private IWCFServiceFactory wcfFactory;
        /// <summary>
        /// Data-service client. It is replaced on every CreateServices call and set to null by
        /// DisconnectServices.
        /// </summary>
        private IWCFClient<ICommunicatorDataService, CommunicatorCallback> CommunicatorServiceClient { set; get; }
        /// <summary>
        /// Phone-event client. It is null until ConnectToAsteriskService has run and again after
        /// DisconnectServices.
        /// </summary>
        private IWCFClient<IAsteriskService, BaseAsteriskCallback> asteriskService { set; get; }
        private IStatusConnectionHandler _statusConnectionHandler;
        /// <summary>
        /// Backing field for the lazily built chat handler. LoadGlobalProperties and
        /// DisconnectServices set it to null so the getter builds a new one.
        /// </summary>
        private IChatServiceHandler _chatServiceHandler;
        /// <summary>
        /// Builds the chat handler on first read, but only when the user has the ViewChats right
        /// and a data client exists. Otherwise it returns the current field, which may be null.
        /// Because the getter makes remote calls and sends messages, reading this property can
        /// connect the chat service.
        /// </summary>
        public IChatServiceHandler ChatServiceHandler
        {
            get
            {
                // The order of choice is a chat path from the program arguments, then the server's
                // priority list, then addresses from the discovery service, each at priority 0.
                if (_chatServiceHandler == null && GlobalProperty.HaveAccess(Functions.ViewChats) && CommunicatorServiceClient != null)
                {
                    _chatServiceHandler = new ChatServiceHandler(_user, wcfFactory, GlobalProperty, DataContext);

                    Dictionary<string, int> priorityList = null;
                    bool remoteCallFailed = false;
                    try
                    {
                        // Asks the data service for weighted chat addresses for the current
                        // company.
                        priorityList = CommunicatorServiceClient.Instance.GetPriorities((int)ServiceTypeEnum.ChatService, DataContext.CurrentCompany.Id);
                    }
                    catch
                    {
                        remoteCallFailed = true;
                    }

                    // Replaces the value set in the catch, so the flag ends up true whenever the
                    // list is null or empty, whether or not the call threw.
                    remoteCallFailed = priorityList == null || priorityList.Count == 0;

                    string chatPath = GlobalProperty.CurrentContext.ProgramArgumentsHandler.GetChatPath();

                    if (chatPath != null)
                    {
                        priorityList = new Dictionary<string, int>();
                        priorityList.Add($"net.tcp://{chatPath}/api/v1/ChatService", 0);
                    }
                    // if we are unable to retrieve the priority list we will use the backup solution
                    else if (remoteCallFailed)
                    {
                        // Discovery fallback: every returned path gets the same priority 0. An
                        // empty discovery result leaves the list empty.
                        priorityList = new Dictionary<string, int>();

                        // we get the corresponding server paths
                        List<string> serverPaths = GetPaths(_discoverServerList, ServiceTypeEnum.ChatService);

                        foreach (string path in serverPaths)
                        {
                            priorityList.Add(path, 0);
                        }
                    }

                    // Creation is followed by the change event and a Connected status message, so
                    // both go out each time a new handler is built.
                    _chatServiceHandler.CreateChatService(priorityList);
                    ChatServiceChangedEvent?.Invoke();

                    Messenger.Default.Send(new ConnectionStatusMessage(ServiceType.Chat, ConnectionStatus.Connected));
                }

                return _chatServiceHandler;
            }
        }
        public event ChatServiceChanged ChatServiceChangedEvent;

        /// <summary>
        /// Exposes the callback object of the phone-event client. It is null before
        /// ConnectToAsteriskService or after DisconnectServices.
        /// </summary>
        public AsteriskService.Services.Contracts.Callback.BaseAsteriskCallback AsteriskCallbackService
        {
            get
            {
                if (asteriskService != null)
                {
                    return asteriskService.CallbackInstance;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Raised by OnStateTemplateUpdated on the worker thread of GetStateTemplates once the
        /// template collection has been replaced.
        /// </summary>
        public event EventHandler StateTemplateUpdated;
        /// <summary>
        /// One-shot one-second timer that UpdateDurationTimer_Elapsed restarts by hand, so duration
        /// ticks never overlap.
        /// </summary>
        private Timer UpdateDurationTimer { get; set; }

        /// <summary>
        /// Address of the connected data server, or an empty string when there is no client. It is
        /// passed to the connection-status handler on connect and disconnect.
        /// </summary>
        private string CommunicatorServiceServer
        {
            get => CommunicatorServiceClient != null ? CommunicatorServiceClient.ConnectedAddress : "";
        }
        
        /// <summary>
        /// Created in ConnectToAsteriskService. SetCallerHistory and GetLocalCallHistory call it to
        /// refresh DataContext.LocalCallHistory before reading it.
        /// </summary>
        private ViewModels.Handlers.Asterisk.LocalCallHistoryHandler _localCallHistoryHandler;
        
        #region ICommunicatorHandler

        public string CommunicatorConnectedAddress
        {
            get => CommunicatorServiceClient == null ? ""
                    : CommunicatorServiceClient.ConnectedAddress;
        }

        /// <summary>
        /// Host part of the data-service address as cut out by ReadServicePath. It is empty when
        /// not connected.
        /// </summary>
        public string CommunicatorConnectedMachineName { get => ReadServicePath(CommunicatorConnectedAddress); }

        public string AsteriskConnectedAddress
        {
            get => asteriskService == null ? "" : asteriskService.ConnectedAddress;
        }
        
        public string AsteriskConnectedMachineName { get => ReadServicePath(AsteriskConnectedAddress); }

        /// <summary>
        /// Returns null when the user lacks the chat right and an empty string when no chat client
        /// exists. Reading it goes through the ChatServiceHandler getter, so it can create the chat
        /// connection.
        /// </summary>
        public string ChatConnectedAddress
        {
            get => GlobalProperty.HaveAccess(Functions.ViewChats) == false ? null
                    : ChatServiceHandler?.ChatServiceClient == null ? "" 
                        : ChatServiceHandler.ChatServiceClient.ConnectedAddress;
        }

        public string ChatConnectedMachineName { get => ReadServicePath(ChatConnectedAddress); }

        /// <summary>
        /// Dereferences the client without a null check, so it is only usable after
        /// ConnectToCommunicatorService has assigned a client.
        /// </summary>
        public ICommunicatorDataService CommunicatorService => CommunicatorServiceClient.Instance;
        private IAsteriskService AsteriskService { get; set; }

        private IDataContext DataContext { get; set; }
        private IGlobalProperty GlobalProperty { get; set; }
        private ISmsClient SmsClient { get; set; }

        /// <summary>
        /// Both values read DataContext.CurrentCompany on each access, so CompanyID needs a current
        /// company to be set.
        /// </summary>
        private Company Company => DataContext.CurrentCompany;
        private int CompanyID => Company.Id;

        /// <summary>
        /// With WlCompany "acme" this yields "acme system". GetLocations uses it as the name of the
        /// system group.
        /// </summary>
        private string TheSystemName => GlobalProperty.WlCompany + " system";

        private Models.Settings.CommunicatorSetting CurrentSettings => GlobalProperty.CurrentContext.CurrentSettings;

        /// <summary>
        /// Reloads everything for the company already in DataContext, as a first load rather than a
        /// refresh.
        /// </summary>
        public void Start()
        {
            if (CommunicatorService != null)
            {
                LoadContext(DataContext.CurrentCompany, false);
            }
        }

        /// <summary>
        /// Reloads for the given company. isRefresh set to true skips GlobalProperty.UpdateElements
        /// after employees load.
        /// </summary>
        public void Start(Company company, bool isRefresh)
        {
            if (CommunicatorService != null)
            {
                LoadContext(company, isRefresh);
            }
        }
        
        #endregion

        #region IDisposable

        /// <summary>
        /// Timers are disposed first so no tick starts a reload during teardown. Then the service
        /// clients are disconnected and the model data is disposed.
        /// </summary>
        public void Dispose()
        {
            updator?.Dispose();
            updator = null;
            UpdateDurationTimer?.Dispose();
            UpdateDurationTimer = null;
            DisconnectServices();
            ClearData();
        }

        #endregion

        /// <summary>
        /// The reseller client comes from the SimpleIoc container rather than a parameter. The
        /// constructor starts the program-arguments handler, whose chat, data and phone-event paths
        /// the connect methods read later.
        /// </summary>
        public CommunicatorHandler(IDataContext dataContext, IGlobalProperty globalProperty,
            ITokenManager tokenManager, HttpClient httpClient, ISmsClient smsClient)
        {
            GlobalProperty = globalProperty;
            SmsClient = smsClient;
            this.tokenManager = tokenManager;
            this.httpClient = httpClient;
            resellerClient = SimpleIoc.Default.GetInstance<IResellerMobileClient>();
            DataContext = dataContext;
            wcfFactory = new WCFServiceFactory();
            oldDay = DateTime.Now.ToLocalTime();

            GlobalProperty.CurrentContext.ProgramArgumentsHandler.Start();
        }

        /// <summary>
        /// Exposes the list last stored by SetCallerHistory. That can be null if the server
        /// returned null.
        /// </summary>
        public List<CDR> LastFiveEstablishingCallDTOList => lastFiveEstablishingCallDTOList;

        /// <summary>
        /// When true, LoadContext returns at once, which also disables the daily reload from the
        /// update timer.
        /// </summary>
        public bool StopRefresh { get; set; }

        /// <summary>
        /// Something happend on the server side.
        /// need to be reloaded.
        /// </summary>
        private void LoadContext(Company company, bool isRefresh)
        {
            if (StopRefresh)
                return;

            // An expired token aborts the load before anything is cleared and only asks, on a pool
            // thread, for a reconnect.
            if (!tokenManager.IsAuthTokenTokenValid())
            {
                Task.Run(() => { Messenger.Default.Send(new RequestReconnectMessage()); });
                return;
            }

            // Search stays off until the employee and phone chain finishes. The loading flag is
            // set back to true at the end of OnGetEmployeesCompleted.
            GlobalProperty.SearchIsEnable = false;
            GlobalProperty.IsLoadingComplated = false;
            Messenger.Default.Send(new ContextLoadingProgressMessage(0));
            UpdateProgress(0);
            DataContext.IsStartupEvent = true;
            
            UpdateProgress(5);
            // On the first load this call does nothing because services were created at login. On
            // later loads it recreates all services with the current access token and company id
            // before the data is cleared.
            CheckServices(hasBeenCalledFirstTime);
            hasBeenCalledFirstTime = true;
            UpdateProgress(10);
            // Disposes the model data so the steps below refill empty collections.
            ClearData();
            UpdateProgress(15);
            // Passes the previous company so its subscriptions on both services can be dropped
            // before switching.
            SetCurrentCompany(_currentCompany, company);
            UpdateProgress(20);
            GetSharedMobilePhones();
            UpdateProgress(25);
            GetGeneralData();
            UpdateProgress(30);

            // Both fetches start here and run while GetLocations works. The create steps later
            // block on their Result.
            Task<List<Employee>> storedEmployeeDTOList = GetEmployeesAsync();
            Task<List<PhoneItem>> phoneItemTask = GetPhoneItemsAsync();

            UpdateProgress(35);
            // Locations must exist before CreateEmployeesAsync, which attaches each employee to
            // its location nodes by ID.
            GetLocations();
            UpdateProgress(40);
            // Employees are built before phone items because phones are attached to
            // EmployeeElements by employee ID. The chain runs on pool threads, so LoadContext
            // returns before loading ends.
            CreateEmployeesAsync(storedEmployeeDTOList, () =>
            {
                UpdateProgress(45);
                CreatePhoneItemsAsync(phoneItemTask, () =>
                {
                    UpdateProgress(50);
                    OnGetEmployeesCompleted(isRefresh);
                    GlobalProperty.SearchIsEnable = true;
                });
            });
        }

        /// <summary>
        /// Runs on a pool thread after phones are built. Several steps below start tasks that are
        /// not awaited, so the progress values and IsLoadingComplated mark that each step has been
        /// started, not finished.
        /// </summary>
        private void OnGetEmployeesCompleted(bool isRefresh)
        {
            Messenger.Default.Send(new MainSetCompanySettingsMessage(CurrentSettings));

            // Only a first load rebuilds the UI elements. Refreshes keep the existing ones.
            if (!isRefresh)
                GlobalProperty.UpdateElements();

            GetQueues();
            UpdateProgress(60);
            GetCustomContacts(() => OnGetCustomContactsCompleted());
            UpdateProgress(70);
            // When run programs have been read, the main window view model refreshes its run
            // program list. The null check guards against GetRunPrograms returning no task.
            GetRunPrograms()?.ContinueWith(_ => ServiceLocator.Current.GetInstance<MainWindowViewModel>().UpdateRunPrograms());
            UpdateProgress(75);
            UpdateActiveCallsThread();
            UpdateProgress(80);
            GetMessageTemplates();
            UpdateProgress(85);
            GetStateTemplates();
            UpdateProgress(90);
            LoadGlobalProperties();
            UpdateProgress(95);
            GetOverviewWindow();
            GlobalProperty.IsLoadingComplated = true;

            // Trims the process working set once all load steps have been started.
            IntPtr pHandle = GetCurrentProcess();
            SetProcessWorkingSetSize(pHandle, new IntPtr(-1), new IntPtr(-1));
        }

        /// <summary>
        /// Runs the final load stage on a worker task and sends progress 100 when it ends.
        /// </summary>
        private Task LoadGlobalProperties()
        {
            return Task.Factory.StartNew(() =>
            {
                // Users who may edit phone systems get the switch list cleared here.
                if (GlobalProperty.HaveAccess(EditPhoneSystems))
                    DataContext.Switches.Clear();
                
                // Disposes the chat handler built for the previous context. The getter on the next
                // line then builds a new one with the current company's priority list.
                if (_chatServiceHandler != null)
                {
                    _chatServiceHandler.Dispose();
                    _chatServiceHandler = null;
                }

                ChatServiceHandler?.Start();

                GlobalProperty.CurrentContext.RunProgramHandler?.Start();
                GlobalProperty.CurrentContext.WatchHandler?.Start();
                GlobalProperty.CurrentContext.LightHandler?.Start();
                GlobalProperty.CurrentContext.ProgramArgumentsHandler.RunArguments();
                Messenger.Default.Send(new ClickFunctionLoadDataMessage());
                StatusConnectionHandler.DataHasBeenLoaded();
                GlobalProperty.CurrentContext.SettingsHandler.ListLoadedSettingsFromDB(CurrentSettings.DTO);
                // Applies the configured startup state once the settings and the selected contact
                // are known.
                ChangeStateOnStartup();

                // Without the right to see the state-change popup, the flag for converted DND
                // actions is reset to false.
                if (!GlobalProperty.HaveAccess(ShowChangePopUpOnEmployeeState))
                {
                    CurrentSettings.EmployeeSetting.ConvertedOldDNDActions = false;
                }

                Messenger.Default.Send(new ContextLoadingProgressMessage(100));
            });
        }

        /// <summary>
        /// Opens the overview on a pool thread when the current company's settings ask for it on
        /// startup. A null setting counts as false.
        /// </summary>
        private void GetOverviewWindow()
        {
            Task.Run(() =>
            {
                if (CurrentSettings.CurrentCompany.Overview.OpenOnStartup.GetValueOrDefault())
                {
                    Messenger.Default.Send(new MainShowOverviewMessage());
                }
            });
        }

        /// <summary>
        /// Feeds the loading progress bar through DataContext. Values run from 0 to 95 here, and
        /// LoadGlobalProperties sends 100 by message.
        /// </summary>
        private void UpdateProgress(int progress)
        {
            DataContext.LoadingProgress = progress;
        }

        /// <summary>
        /// Setting true loads the company list synchronously on the caller's thread. Setting false
        /// only stores the flag.
        /// </summary>
        public bool LoggedIn
        {
            get { return _loggedIn; }
            set
            {
                _loggedIn = value;
                if (value) GetCompanies();
            }
        }

        public AsteriskServiceHandler AsteriskServiceHandler { get; set; }
        private WCFUser _user { set; get; }

        private AsteriskEventHandler AsteriskEventHandler { set; get; }

        /// <summary>
        /// Created on first use and then kept for the life of this handler. The phone-event handler
        /// and the connect and disconnect callbacks share this instance.
        /// </summary>
        private IStatusConnectionHandler StatusConnectionHandler
        {
            get
            {
                if (_statusConnectionHandler == null)
                    _statusConnectionHandler = new StatusConnectionHandler();
                return _statusConnectionHandler;
            }
        }

        /// <summary>
        /// Service proxy of the phone-event client, or null when no client exists.
        /// </summary>
        private IAsteriskService AsteriskPhoneService
        {
            get
            {
                if (asteriskService != null)
                {
                    return asteriskService.Instance;
                }
                return null;
            }
        }

        /// <summary>
        /// Set by SetEmployeeState and read and cleared by OnEmployeeStateChange to measure how
        /// long the server took to echo a state change.
        /// </summary>
        private DateTime? StateChangeTime { get; set; }

        /// <summary>
        /// Drops the old company's subscriptions on both services. New subscriptions are made later
        /// in OnQueuesCreated, after queues are built. newCompany must not be null.
        /// </summary>
        private void SetCurrentCompany(Company oldCompany, Company newCompany)
        {
            if (oldCompany != null)
            {
                if (CommunicatorService != null)
                {
                    CommunicatorService.UnsubscribeToCompany(oldCompany.Id);
                }

                if (AsteriskPhoneService != null)
                {
                    AsteriskPhoneService.UnsubscribeCompany(oldCompany.Id);
                }
            }

            _currentCompany = newCompany;
            CurrentSettings.EmployeeSetting.CurrentCompanyID = newCompany.Id;

            if (DataContext.CurrentCompany != null)
            {
                if (AsteriskServiceHandler != null)
                {
                    AsteriskServiceHandler.CompanyID = DataContext.CurrentCompany.Id;
                }
            }
        }

        /// <summary>
        /// Only acts when the setting is enabled, a startup state is set, and the selected contact
        /// has a default extension and a positive ID. The call goes through the handler held in
        /// CurrentContext.
        /// </summary>
        private void ChangeStateOnStartup()
        {
            if (CurrentSettings.EmployeeSetting.ChangeStateOnStartup.GetValueOrDefault() && CurrentSettings.EmployeeSetting.StartupState.HasValue)
            {
                if (GlobalProperty.SelectedContact != null)
                {
                    if (GlobalProperty.SelectedContact.DefaultExtension != null)
                    {
                        if (GlobalProperty.SelectedContact.ID > 0)
                        {
                            GlobalProperty.CurrentContext.CommunicatorHandler.SetEmployeeState(GlobalProperty.SelectedContact.ID, CurrentSettings.EmployeeSetting.StartupState.GetValueOrDefault());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The previous timer is stopped and its handler removed so repeated loads do not stack
        /// tick handlers. Errors are logged and the load continues.
        /// </summary>
        private void UpdateActiveCallsThread()
        {
            try
            {
                if (UpdateDurationTimer != null)
                {
                    UpdateDurationTimer.Elapsed -= UpdateDurationTimer_Elapsed;
                    UpdateDurationTimer.Stop();
                }
                UpdateDurationTimer = new Timer(1000);
                UpdateDurationTimer.Elapsed += UpdateDurationTimer_Elapsed;
                UpdateDurationTimer.AutoReset = false;
                UpdateDurationTimer.Start();
            }
            catch (Exception e)
            {
                Helpers.Logger.LogError(e, nameof(UpdateActiveCallsThread) + "()");
            }
        }

        /// <summary>
        /// Stopping, working and restarting spaces ticks one second after the previous update ends,
        /// so two updates never run at once.
        /// </summary>
        private void UpdateDurationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateDurationTimer.Stop();
            UpdateDuration();
            UpdateDurationTimer.Start();
        }
        /// <summary>
        /// Raises the duration of every waiting queue item and every talk item so the displayed
        /// timers advance. Errors are logged, which lets the elapsed handler restart the timer.
        /// </summary>
        private void UpdateDuration()
        {
            try
            {
                if (DataContext.QueueWaitingItems.Count > 0)
                {
                    // Iterates over a copy because the queue collection can change on other
                    // threads while durations are raised.
                    foreach (QueueWaitingItem queueWaitingItem in DataContext.QueueWaitingItems.ToList())
                    {
                        queueWaitingItem.RaiseDuration();
                    }
                }

                if (DataContext.TalkItemDictionary.Count > 0)
                {
                    foreach (ITalkItem talkItem in DataContext.TalkItemDictionary.Values)
                    {
                        talkItem.RaiseDuration();
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, nameof(UpdateDuration) + "()");
            }
        }
        
        public void OpenLogStream()
        {
            AsteriskEventHandler.OpenLogStream();
        }

        /// <summary>
        /// Returns true only when the SMS client reports success. Otherwise it shows the first
        /// server error or a generic text and returns false. Exceptions are logged and also give
        /// false, with no dialog.
        /// </summary>
        public async Task<bool> SendSMS(string from, string[] to, string message)
        {
            try
            {
                ResponseDTO response = await SmsClient.SendSms(from, to.ToList(), message);

                if (response.Success)
                {
                    return true;
                }

                ErrorDTO error = response.Errors.FirstOrDefault();

                if (error != null)
                {
                    ShowErrorMessage("Sending SMS failed", error.Message);
                }
                else
                {
                    ShowErrorMessage("Sending SMS failed", "An unknown error occurred when trying to send the message");
                }
            }
            catch (Exception ex) 
            {
                Helpers.Logger.LogError(ex, "To: " + to + " From: " + from);
            }
            return false;
        }

        /// <summary>
        /// Returns false and shows a dialog on any exception. Semicolons in the exception message
        /// become line breaks, so "a;b" is shown as "a" and "b" on two lines.
        /// </summary>
        public bool SendEmail(string subject, string message, string from, string to)
        {
            try
            {
                CommunicatorService.SendEmail(DataContext.CurrentCompany.Id, subject, message, from, to);
                return true;
            }
            catch (Exception e)
            {
                if(!String.IsNullOrWhiteSpace(e.Message))
                {
                    string buildMessage = e.Message.Replace(";", "\r\n");
                    
                    if(!String.IsNullOrWhiteSpace(buildMessage))
                    {
                        ShowErrorMessage("Invalid email", buildMessage);
                    }
                    else
                    {
                        ShowErrorMessage("Invalid email", "Unexcepted error in email service");
                    }
                }
                else
                {
                    ShowErrorMessage("Invalid email", "Unexcepted error in email service");
                }
                return false;
            }
        }

        /// <summary>
        /// Stops only the duration timer. UpdateActiveCallsThread, run during a context load,
        /// creates a new one.
        /// </summary>
        public void StopUpdateThreads()
        {
            if (UpdateDurationTimer != null)
            {
                UpdateDurationTimer.Stop();
            }
        }

        /// <summary>
        /// Builds up to five recent calls for a caller on a pool thread, merging server records
        /// with locally logged incoming calls, newest first. Only a talking call fetches fresh
        /// server records. Other call types reuse the stored list.
        /// </summary>
        public Task SetCallerHistory(string callerNumber, ITalkItem talkItem, SpeakingEnum callType)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (callerNumber != null && Company != null)
                    {
                        if (callType == SpeakingEnum.Talking)
                        {
                            // Requests at most 5 records with skip 0 for this caller. The last
                            // argument is passed through as the service expects it.
                            lastFiveEstablishingCallDTOList =
                                CommunicatorService.GetCDRByDirection(Company.Id, callerNumber, 5, 0, 2);
                        }

                        if (lastFiveEstablishingCallDTOList != null)
                        {
                            bool replaceUserPhoneNumberWithCompanyName =
                                !GlobalProperty.HaveAccess(ChangeHideCLIFromAnonymous);
                            List<ICallerHistory> dtoCallHistoryList = new List<ICallerHistory>();

                            foreach (CDR cdr in lastFiveEstablishingCallDTOList)
                            {
                                ICallerHistory callerHistory = new CallerHistory(cdr, callerNumber, DataContext,
                                    replaceUserPhoneNumberWithCompanyName);

                                // Links each entry to the first employee that owns a phone with
                                // the same extension as the entry's number, or to null.
                                callerHistory.ContactElement = DataContext.ContactElements
                                    .Where(x => x is EmployeeElement && x.Phones.Any(p => p.Extension == callerHistory.Phonenumber))
                                    .FirstOrDefault() as EmployeeElement;
                                dtoCallHistoryList.Add(callerHistory);
                            }

                            // Sorting descending and taking the first gives the most recent start
                            // time among the server entries, or DateTime.MinValue when there are
                            // none. Local history is refreshed from that time.
                            DateTime OldestEntery = dtoCallHistoryList.OrderByDescending(c => c.Starttime).Select(c => c.Starttime)
                                .FirstOrDefault();

                            _localCallHistoryHandler.UpdateListFromDate(OldestEntery);
                            IOrderedEnumerable<ICallerHistory> inCalls = DataContext.LocalCallHistory
                                .Where(c => c.CallerPhoneNumber == callerNumber && c.IsIncoming)
                                .OrderByDescending(m => m.Starttime);
                            foreach (ICallerHistory ech in inCalls)
                            {
                                // A local call counts as already listed when caller number and
                                // start time match to the minute. For example, a local call at
                                // 10:02:40 matches a server entry at 10:02:05.
                                ICallerHistory compareTo = dtoCallHistoryList.FirstOrDefault(m =>
                                    m.Starttime.ToString("dd.MM.yyyy HH:mm") == ech.Starttime.ToString("dd.MM.yyyy HH:mm") &&
                                    m.CallerPhoneNumber == ech.CallerPhoneNumber);
                                if (compareTo == null)
                                {
                                    dtoCallHistoryList.Insert(0,ech);
                                }
                            }
                            // After merging, the list is sorted newest first and cut to five. For
                            // example, five server entries plus one unmatched local call give six,
                            // and the oldest is dropped.
                            dtoCallHistoryList = dtoCallHistoryList.OrderByDescending(m =>
                                m.Starttime).ToList();
                            if (dtoCallHistoryList.Count > 5)
                            {
                                dtoCallHistoryList = dtoCallHistoryList.Take(5).ToList();

                            }

                            if (talkItem != null)
                            {
                                if (talkItem.CallerHistories != null)
                                {
                                    if (talkItem.CallerHistories.Any())
                                    {
                                        talkItem.CallerHistories.Clear();
                                    }

                                    dtoCallHistoryList.ForEach(c => talkItem.CallerHistories.Add(c));
                                }
                            }

                            talkItem.Parent.RaiseTalkItem();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e);
                }
            });
        }

        /// <summary>
        /// Adds a phone both to the contact's DTO phone list and to the contact model, creating the
        /// DTO list if needed. Nothing is saved to the server here.
        /// </summary>
        public Models.ContactPhone CreatePhoneItem(ContactElement contact, ContactDetails details)
        {
            Communicator.Services.DTO.ContactPhone dtoPhone = new Communicator.Services.DTO.ContactPhone()
            {
                Name = details.PhoneName,
                Extension = details.Extension,
                Email = details.Email,
                CompanyID = DataContext.CurrentCompany.Id,
                IsMobile = details.IsMobile
            };

            if (contact.DTO.Phones == null)
            {
                contact.DTO.Phones = new List<Communicator.Services.DTO.ContactPhone>();
            }

            contact.DTO.Phones.Add(dtoPhone);

            Models.ContactPhone phone = new Models.ContactPhone(dtoPhone, DataContext);
            phone.IsCustomPhone = details.IsCustomPhone;

            contact.AddPhone(phone);

            return phone;
        }

        /// <summary>
        /// Creates an unsaved contact in the group. Groups that are not ContactGroupNodes give
        /// ContactGroupID 0.
        /// </summary>
        public ContactElement CreateContactElement(IGroupNode group, string name)
        {
            Contact dtoContact = new Contact()
            {
                ContactName = name,
                CompanyID = DataContext.CurrentCompany.Id,
                ContactGroupID = (group as ContactGroupNode)?.ID ?? 0
            };

            ContactElement contact = new ContactElement(dtoContact, DataContext);

            group.AddContact(contact);

            return contact;
        }

        /// <summary>
        /// Looks up the employee's default extension through the per-employee cache on a pool
        /// thread.
        /// </summary>
        public Task<string> GetDefaultExtensionAsync(int employeeID)
        {
            return Task.Run(() =>
            {
                return GetDefaultPhoneNumber(employeeID, _defaultExtensionDic, CommunicatorService.GetDefaultExtension);
            });
        }

        /// <summary>
        /// Shares the cache used by GetDefaultExtensionAsync, so once either method has stored a
        /// value for an employee, both return it without calling the service.
        /// </summary>
        public Task<string> GetDefaultExtensionForRightClickCallAsync(int employeeID)
        {
            return Task.Run(() =>
            {
                return GetDefaultPhoneNumber(employeeID, _defaultExtensionDic, CommunicatorService.AllwaysGetDefaultExtension);
            });
        }

        /// <summary>
        /// Caches default extensions per employee ID. Nothing in this class clears the two caches,
        /// so values survive company changes and reloads.
        /// </summary>
        private Dictionary<int, string> _defaultExtensionDic = new Dictionary<int, string>();

        public Task<string> GetDefaultMobileAsync(int employeeID)
        {
            return Task.Run(() =>
            {
                return GetDefaultPhoneNumber(employeeID, _defaultMobileDic, CommunicatorService.GetDefaultMobile);
            });
        }

        private Dictionary<int, string> _defaultMobileDic = new Dictionary<int, string>();

        /// <summary>
        /// Returns the cached value when there is one. Otherwise it calls the service with the
        /// current company id and the employee id and caches the answer.
        /// </summary>
        private string GetDefaultPhoneNumber(int employeeID, Dictionary<int, string> dic, Func<int, int, string> serviceMethod)
        {
            string result = "";

            try
            {
                // On a miss, TryGetValue sets result to null. A service call that then throws is
                // only logged, so the method returns null rather than the empty string.
                if (dic.TryGetValue(employeeID, out result))
                    return result;

                result = serviceMethod(DataContext.CurrentCompany.Id, employeeID);
                dic.Add(employeeID, result);
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }

            return result;
        }

        public IList<TranslationLine> GetTranslations(string language)
        {
            return CommunicatorService.GetTranslations(language);
        }

        public void RemoveDTO(BaseSaveDTO dto)
        {
            // Wraps the single DTO in a one-element list for the batch Remove call.
            CommunicatorService.Remove(new List<BaseSaveDTO> { dto });
        }

        /// <summary>
        /// Will remove multiple DTOs at once. Faster than calling RemoveDTO(BaseSaveDTO dto)
        /// several times
        /// </summary>
        public void RemoveDTO(List<BaseSaveDTO> dto)
        {
            CommunicatorService.Remove(dto);
        }

        /// <summary>
        /// Removes a custom group, contact or phone from the matching model collection, then
        /// deletes its DTO on the server. A ContactElement is only deleted on the server here.
        /// Unknown types do nothing.
        /// </summary>
        public void RemoveCustomContact(object custom)
        {
            BaseSaveDTO dto = null;

            if (custom is ContactGroupNode)
            {
                ContactGroupNode contactGroupNode = custom as ContactGroupNode;
                DataContext.Groups.Remove(contactGroupNode);
                dto = contactGroupNode.DTO;
            }
            else if (custom is ContactElement)
            {
                ContactElement contactElement = custom as ContactElement;

                dto = contactElement.DTO;
            }
            else if (custom is PhonebookContact)
            {
                PhonebookContact phonebookContact = custom as PhonebookContact;
                DataContext.ContactElements.Remove(phonebookContact);

                dto = phonebookContact.DTO;
            }
            else if (custom is Models.ContactPhone)
            {
                Models.ContactPhone contactPhone = custom as Models.ContactPhone;
                DataContext.PhoneItems.Remove(contactPhone);
                dto = contactPhone.DTO;
            }
            else if (custom is PhonebookPhone)
            {
                PhonebookPhone phonebookPhone = custom as PhonebookPhone;
                DataContext.PhoneItems.Remove(phonebookPhone);
                dto = phonebookPhone.DTO;
            }

            if (dto != null)
            {
                List<BaseSaveDTO> dtoList = new List<BaseSaveDTO>();
                dtoList.Add(dto);
                
                CommunicatorService.Remove(dtoList);
            }
        }

        /// <summary>
        /// A state schedule with CompanyID 0 triggers an error dialog, but the save still goes
        /// ahead. The result is the first saved DTO returned by the server, or null.
        /// </summary>
        public BaseSaveDTO SaveDTO(BaseSaveDTO dto)
        {
            if (dto is Communicator.Services.DTO.EmployeeStateSchedule && (dto as Communicator.Services.DTO.EmployeeStateSchedule).CompanyID == 0)
            {
                ViewModels.Handlers.MessageHandler.ShowErrorMessage("Company ID - ERROR", "This should not happen");
            }

            List<BaseSaveDTO> dtoList = CommunicatorService.Save(new List<BaseSaveDTO> { dto });

            return dtoList.FirstOrDefault();
        }

        /// <summary>
        /// Converts call records for the extension into history items and returns them. When the
        /// client is missing or the call fails, it returns an empty or partial list instead of
        /// throwing.
        /// </summary>
        public IList<CallHistoryItem> GetCallHistory(string extension, int take, int skip)
        {
            List<CallHistoryItem> callHistoryItemList = new List<CallHistoryItem>();

            if (CommunicatorService != null)
            {
                try
                {
                    List<CDR> cdrList = CommunicatorService.GetCDR(DataContext.CurrentCompany.Id, extension, take, skip);

                    if (cdrList != null)
                    {
                        foreach (CDR cdr in cdrList)
                        {
                            if (cdr != null)
                                callHistoryItemList.Add(NewCallHistoryItem(cdr, extension));
                        }

                        // Caps the list at take items in case the server returned more.
                        callHistoryItemList = callHistoryItemList.Take(take).ToList();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e);
                }
            }

            return callHistoryItemList;
        }

        /// <summary>
        /// Returns an empty list when the service call throws.
        /// </summary>
        public IList<DeepdeskInfos> GetDeepdeskInfos()
        {
            List<DeepdeskInfos> infosList = new List<DeepdeskInfos>();

            try
            {
                infosList = CommunicatorService.GetDeepdeskInfos();
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }

            return infosList;
        }

        public void SetDefaultExtension(int companyID, int employeeID, string defaultExtension)
        {
            CommunicatorService.SetDefaultExtension(companyID, employeeID, defaultExtension);
        }

        /// <summary>
        /// Schedules come back sorted by NextStartUTC in ascending order.
        /// </summary>
        public IList<Models.EmployeeStateSchedule> GetEmployeeStateSchedules(int employeeID)
        {
            List<Models.EmployeeStateSchedule> scheduleList = new List<Models.EmployeeStateSchedule>();

            var dtoScheduleList = CommunicatorService.GetStateSchedules(DataContext.CurrentCompany.Id, employeeID).OrderBy(s => s.NextStartUTC);

            foreach (var dtoSchedule in dtoScheduleList)
            {
                Models.EmployeeStateSchedule schedule = new Models.EmployeeStateSchedule(dtoSchedule, DataContext);

                scheduleList.Add(schedule);
            }

            return scheduleList;
        }

        public Softphone GetSoftphoneData(string extension)
        {
            return CommunicatorService.GetSoftphone(DataContext.CurrentCompany.Id, extension);
        }

        /// <summary>
        /// Records the request time first so OnEmployeeStateChange can log slow round trips.
        /// Returns false after logging any failure.
        /// </summary>
        public bool SetEmployeeState(int employeeID, int stateID)
        {
            try
            {
                StateChangeTime = DateTime.Now;
                CommunicatorService.SetEmployeeState(DataContext.CurrentCompany.Id, employeeID, stateID);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
            return false;
        }

        public void PostponeState(int stateID, DateTime newEndTime)
        {
            try
            {
                CommunicatorService.PostponeEmployeeState(stateID, newEndTime);
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
        }

        /// <summary>
        /// Saves a schedule, but asks first when it would start inside the employee's current
        /// planned state. Declining skips the save.
        /// </summary>
        public void SaveEmployeeStateSchedule(Communicator.Services.DTO.EmployeeStateSchedule employeeStateSchedule)
        {
            try
            {
                bool result = true;
                int employeeID = employeeStateSchedule.EmployeeID;
                Communicator.Services.DTO.EmployeeStateEntry currententry = CommunicatorService.GetCurrentStateEntry(employeeID);

                // There is overlapping time 
                if (currententry?.PlannedEndTime != null && currententry.StartTime < employeeStateSchedule.PlannedStartTime &&
                    currententry.PlannedEndTime > employeeStateSchedule.PlannedStartTime &&
                    !employeeStateSchedule.OverrulePriority.GetValueOrDefault())
                {
                    result = ViewModels.Handlers.MessageHandler.ShowDialogMessage(StaticTranslations.Instance.Translate("Warning"),
                        StaticTranslations.Instance.Translate(" Your new schedule will overlap your current state schedule:") + "\n\n "
                        + StaticTranslations.Instance.Translate("StartTime") + ":\t" + currententry.StartTime.ToLocalTime().ToString("dd/MM/y HH:mm") + "\n "
                        + StaticTranslations.Instance.Translate("EndTime") + " :\t" + currententry.PlannedEndTime?.ToLocalTime().ToString("dd/MM/y HH:mm") + "\n "
                        + StaticTranslations.Instance.Translate("Description") + ":\t" + currententry.Description + "\n\n" + StaticTranslations.Instance.Translate("Do you want to proceed?")
                        , ViewModel.Messenger.ButtonsEnum.YesNo, ViewModel.Messenger.ImageEnum.Warning);
                }

                if (result)
                {
                    CommunicatorService.SaveEmployeeStateSchedule(employeeStateSchedule, DateTime.Now);
                }

                // Setting the selected switchboard contact to null and back makes its change
                // handlers reload, even when the save was declined.
                if (GlobalProperty.SwitchboardSelectedContactElement != null && employeeStateSchedule.EmployeeID == GlobalProperty.SwitchboardSelectedContactElement.ID)
                {
                    EmployeeElement employeeElement = GlobalProperty.SwitchboardSelectedContactElement;
                    GlobalProperty.SwitchboardSelectedContactElement = null;
                    GlobalProperty.SwitchboardSelectedContactElement = employeeElement;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }
        }

        /// <summary>
        /// Saves the group first so the node is built from the server's returned DTO. Global groups
        /// carry no EmployeeID, and personal groups carry the logged-in employee's ID.
        /// </summary>
        public ContactGroupNode CreateContactGroup(string name, string groupKey, bool isGlobal)
        {
            ContactGroup dtoContactGroup = new ContactGroup()
            {
                GroupName = name,
                GroupKey = groupKey,
                CompanyID = DataContext.CurrentCompany.Id,
                Contacts = new List<Contact>(),
                EmployeeID = isGlobal ? (int?)null : GlobalProperty.Employee.ID
            };

            ContactGroup retVal = SaveDTO(dtoContactGroup) as ContactGroup;
            
            ContactGroupNode contactGroup = new ContactGroupNode(retVal, DataContext);

            DataContext.Groups.Add(contactGroup);
            return contactGroup;
        }

        #region Private Methods

        /// <summary>
        /// Marks the call outgoing when IsOutGoingCall finds the extension as the caller.
        /// </summary>
        private CallHistoryItem NewCallHistoryItem(CDR cdr, string extension)
        {
            bool replaceUserPhoneNumberWithCompanyName = !GlobalProperty.HaveAccess(ChangeHideCLIFromAnonymous);

            CallHistoryItem item = new CallHistoryItem(cdr, DataContext, replaceUserPhoneNumberWithCompanyName);
            item.OutgoingCall = item.IsOutGoingCall(extension, "");

            return item;
        }

        /// <summary>
        /// Returns the path list from the first discovery server that answers. When every server
        /// fails, it returns an empty list. The request URL has the form
        /// "{address}/api/CommunicatorService/v1/ServicePath/{enum number}".
        /// </summary>
        private List<string> GetPaths(List<string> discoverServices, ServiceTypeEnum serviceType)
        {
            int serviceEnumValue = (int)serviceType;

            foreach (string address in discoverServices)
            {
                string requestPath = $"{address}/api/CommunicatorService/v1/ServicePath/{serviceEnumValue}";

                List<string> response = this.MakeRequest<List<string>>(requestPath);

                if (response != null)
                {
                    return response;
                }
            }

            return new List<string>();
        }

        /// <summary>
        /// Performs a blocking GET and deserializes the JSON body with DataContractJsonSerializer.
        /// Any failure is logged and gives null, which GetPaths treats as "try the next server".
        /// </summary>
        private T MakeRequest<T>(string requestUrl) where T : class
        {
            try
            {
                HttpResponseMessage httpResponse = httpClient.GetAsync(requestUrl).GetAwaiter().GetResult();
                httpResponse.EnsureSuccessStatusCode();
                Stream stream = httpResponse.Content.ReadAsStreamAsync().GetAwaiter().GetResult();

                // EnsureSuccessStatusCode has already thrown for non-2xx codes, so this only
                // rejects 2xx answers other than 200, such as 204.
                if (httpResponse.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception($"Server error (HTTP {httpResponse.StatusCode}).");
                }

                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                return (T)ser.ReadObject(stream);
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }

            return null;
        }

        /// <summary>
        /// Connects in two phases. A first client on the discovery paths asks only for the weighted
        /// priority list and is then disposed. A second client is built on the priority addresses,
        /// or on the discovery paths or a program-argument path, and gets all the callbacks.
        /// </summary>
        private void ConnectToCommunicatorService(WCFUser user, List<string> discoverServerList, int? companyID)
        {
            Messenger.Default.Send(new ConnectionStatusMessage(ServiceType.CommunicatorData, ConnectionStatus.Connecting));

            // we get the corresponding server paths
            List<string> serverPaths = GetPaths(discoverServerList, ServiceTypeEnum.CommunicatorData);

            DataContext.LoginProgress = 10;

            WCFConfiguration configuration = new WCFConfiguration(-1, 40, 30, 30, 600, 30, true, serverPaths);

            CommunicatorCallback debugCallBack = new CommunicatorCallback();

            CommunicatorServiceClient = wcfFactory.CreateWCFService<ICommunicatorDataService, CommunicatorCallback>(
                user,
                debugCallBack,
                configuration);

            DataContext.LoginProgress = 15;

            // we need to know if we are able to retrieve the list of priorities from the link - if not we will change the method of connecting to the server
            bool remoteCallFailed = false;

            Dictionary<string, int> priorityList = null;
            try
            {
                priorityList = CommunicatorService.GetPriorities((int)ServiceTypeEnum.CommunicatorData, companyID);
            }
            catch
            {
                remoteCallFailed = true;
            }

            remoteCallFailed = priorityList == null || priorityList.Count == 0;

            // The probe client has served its purpose. Only the client created below is kept.
            CommunicatorServiceClient.Dispose();

            DataContext.LoginProgress = 20;

            string calendarPath = GlobalProperty.CurrentContext.ProgramArgumentsHandler.GetCommunicatorPath();

            if (calendarPath != null)
            {
                remoteCallFailed = true;
                serverPaths = new List<string>() { $"net.tcp://{calendarPath}/CommunicatorDataService" };
            }

            // The weighted form passes the addresses and priorities of the dictionary as two lists
            // in matching order.
            WCFConfiguration testConfig = remoteCallFailed
                ? new WCFConfiguration(-1, 40, 30, 30, 600, 30, true, serverPaths)
                : new WCFConfiguration(-1, 40, 30, 30, 600, 30, true,
                    priorityList.Keys.ToList(), priorityList.Values.ToList());

            DataContext.LoginProgress = 25;

            CommunicatorCallback testCallback = new CommunicatorCallback();
            testCallback.EmployeeStateEndEvent += OnEmployeeStateEnd;
            testCallback.EmployeeStateChangeEvent += OnEmployeeStateChange;
            testCallback.ContactUpdateEvent += ContactUpdateEvent;
            testCallback.ContactDeletedEvent += ContactDeletedEvent;
            testCallback.UpdateEvent += OnUpdateAction;
            testCallback.DefaultExtensionEvent += OnDefaultExtensionEvent;

            CommunicatorServiceClient = wcfFactory.CreateWCFService<ICommunicatorDataService, CommunicatorCallback>(
                user,
                testCallback,
                testConfig);

            CommunicatorServiceClient.ConnectedEventHandler += OnCommunicatorServiceConnected;
            CommunicatorServiceClient.DisconnectedEventHandler += OnCommunicatorServiceDisconnected;
            CommunicatorServiceClient.FaultedEventHandler += OnFaultedEvent;

            DataContext.LoginProgress = 30;

            // The settings handler saves and loads through this same client, so it must be
            // replaced whenever the client is.
            GlobalProperty.CurrentContext.SettingsHandler.Service = CommunicatorServiceClient;

            // Reports status from the state right after creation. Later changes arrive through the
            // connected and disconnected handlers.
            if (CommunicatorServiceClient.State == WCFState.Connected)
            {
                Messenger.Default.Send(new ConnectionStatusMessage(ServiceType.CommunicatorData, ConnectionStatus.Connected));
            }
            else
            {
                Messenger.Default
                    .Send(new ConnectionStatusMessage(ServiceType.CommunicatorData, ConnectionStatus.Disconnected));
            }
        }

        /// <summary>
        /// Reacts to a server change of an employee's default extension. It finds the non-DDI phone
        /// with that extension and the employee with that ID. For the selected contact it also
        /// stores the extension in the company settings.
        /// </summary>
        private void OnDefaultExtensionEvent(DefaultExtension defaultExtension)
        {
            var phoneToUpdate = DataContext.PhoneItems.FirstOrDefault(p => p.Extension == defaultExtension.Extension.ToString() && !p.IsDDINumber);
            var elementToUpdate = DataContext.ContactElements.Where(o => o is EmployeeElement).Cast<EmployeeElement>().FirstOrDefault(e => e.DTO.ID == defaultExtension.EmployeeID);

            if (elementToUpdate != null)
            {
                if (elementToUpdate == GlobalProperty.SelectedContact)
                {
                    DataContext.CurrentSettings.CurrentCompany.Extension = phoneToUpdate.ExtensionInt;
                    GlobalProperty.SelectedContact.DefaultExtension = phoneToUpdate;
                    GlobalProperty.SelectedContact.CallStatus = phoneToUpdate.CallStatus;
                }
                else
                {
                    elementToUpdate.DefaultExtension = phoneToUpdate;
                    elementToUpdate.CallStatus = phoneToUpdate.CallStatus;
                }
            }
        }

        /// <summary>
        /// Asks for phone-event priorities through the data client, so the data client must be
        /// connected first, as CreateServices checks. It then builds the client, the event and
        /// local history handlers, and the service handler.
        /// </summary>
        private void ConnectToAsteriskService(WCFUser user, List<string> discoverServerList, int? companyID)
        {
            Messenger.Default.Send(new ConnectionStatusMessage(ServiceType.Asterisk, ConnectionStatus.Connecting));

            // we need to know if we are able to retrieve the list of priorities from the link - if not we will change the method of connecting to the server
            bool remoteCallFailed = false;

            Dictionary<string, int> priorityList = null;
            try
            {
                priorityList = CommunicatorService.GetPriorities((int)ServiceTypeEnum.AsteriskService, companyID);
            }
            catch
            {
                remoteCallFailed = true;
            }

            remoteCallFailed = priorityList == null || priorityList.Count == 0;

            DataContext.LoginProgress = 40;

            // Without a priority list, addresses come from discovery. With one, its keys are used
            // and its values are passed as weights below.
            List<string> serverPaths = remoteCallFailed ?
                    GetPaths(discoverServerList, ServiceTypeEnum.AsteriskService) : priorityList.Keys.ToList();

            string asteriskPath = GlobalProperty.CurrentContext.ProgramArgumentsHandler.GetAsteriskPath();

            if (asteriskPath != null)
            {
                remoteCallFailed = true;
                serverPaths = new List<string>() { $"net.tcp://{asteriskPath}/api/v1/AsteriskService" };
            }

            DataContext.LoginProgress = 45;

            WCFConfiguration asteriskServiceConfiguration = remoteCallFailed
                    ? new WCFConfiguration(-1, 40, 30, 30, 600, 15,
                        false, serverPaths)
                    : new WCFConfiguration(-1, 40, 30, 30, 600, 15,
                        false, serverPaths, priorityList.Values.ToList());
            DataContext.LoginProgress = 50;

            AsteriskService.Services.Contracts.Callback.AsteriskCallback callBack =
                new AsteriskService.Services.Contracts.Callback.AsteriskCallback();

            asteriskService = wcfFactory.CreateWCFService<IAsteriskService, BaseAsteriskCallback>(
                    user,
                    callBack,
                    asteriskServiceConfiguration);
            
            // The event handler receives the same callback object as the client, so server events
            // reach the model through it.
            AsteriskEventHandler = new Handlers.AsteriskEventHandler(DataContext, callBack, GlobalProperty,
                StatusConnectionHandler);

            asteriskService.ConnectedEventHandler += OnAsteriskServiceConnected;
            asteriskService.DisconnectedEventHandler += OnAsteriskServiceDisconnected;
            asteriskService.FaultedEventHandler += OnFaultedEvent;

            _localCallHistoryHandler = new LocalCallHistoryHandler(DataContext, callBack, GlobalProperty);
            _localCallHistoryHandler.Start();

            this.AsteriskServiceHandler = new AsteriskServiceHandler(AsteriskPhoneService);

            // Sends Connected regardless of the client's actual state.
            Messenger.Default.Send(new ConnectionStatusMessage(ServiceType.Asterisk, ConnectionStatus.Connected));
        }

        /// <summary>
        /// Only handles expiry for the selected contact. Notify shows a toast naming the state, and
        /// SetState opens the state-change window. For other known employees nothing happens, and
        /// unknown IDs are logged.
        /// </summary>
        private void OnEmployeeStateEnd(Communicator.Services.DTO.EmployeeStateEntry dto)
        {
            if (dto == null)
                return;

            EmployeeElement employeeElement = DataContext.ContactElements
                .Where(o => o is EmployeeElement).Cast<EmployeeElement>()
                .FirstOrDefault(e => e.DTO.ID == dto.EmployeeID);

            if (employeeElement != null && GlobalProperty.SelectedContact != null && employeeElement.ID == GlobalProperty.SelectedContact.ID)
            {
                if (dto.EndStrategy == StateEndStrategy.Notify)
                {
                    Models.EmployeeState state = DataContext.EmployeeStates.FirstOrDefault(o => o.DTO.ID == dto.StateID);

                    StringBuilder content = new StringBuilder();
                    content
                        .Append(StaticTranslations.Instance.Translate("Your state")).Append(" ")
                        .Append(StaticTranslations.Instance.Translate(state.Name).ToLower()).Append(" ")
                        .Append(StaticTranslations.Instance.Translate("has expired"));

                    ToastHandler.ShowToast("State expired", content.ToString());

                    return;
                }

                if (dto.EndStrategy == StateEndStrategy.SetState)
                {
                    Messenger.Default.Send(
                        new OpenEmployeeStateChangedWindow(new Models.EmployeeStateEntry(dto, DataContext)));
                }
            }
            else if (employeeElement == null)
            {
                Helpers.Logger.LogWarning(
                    $"{nameof(OnEmployeeStateEnd)}: Employee id={dto.EmployeeID} was not found in company id={Company.Id}");
            }
        }

        /// <summary>
        /// Replaces the employee's state entry, notifies the watch handler and sends a change
        /// message. The latency check runs even for null or unknown DTOs.
        /// </summary>
        private void OnEmployeeStateChange(Communicator.Services.DTO.EmployeeStateEntry dto)
        {
            if (dto != null)
            {
                EmployeeElement employeeElement = DataContext.ContactElements
                    .Where(o => o is EmployeeElement).Cast<EmployeeElement>()
                    .FirstOrDefault(e => e.DTO.ID == dto.EmployeeID);

                if (employeeElement != null)
                {
                    employeeElement.StateEntry = new Models.EmployeeStateEntry(dto, DataContext);

                    if (GlobalProperty.CurrentContext.WatchHandler != null)
                        GlobalProperty.CurrentContext.WatchHandler.WatchEmployeeOnStateChange(employeeElement);

                    employeeElement.RaiseState();

                    Messenger.Default.Send(new OnEmployeeStateChangedMessage(employeeElement));
                }
                else
                {
                    Logger.LogWarning(
                        $"{nameof(OnEmployeeStateChange)}: Employee id={dto.EmployeeID} was not found in company id={Company.Id}");
                }
            }
            else
            {
                Logger.LogWarning("EmployeeStateEntry DTO received as NULL");
            }

            if (StateChangeTime.HasValue)
            {
                // Example: SetEmployeeState at 10:00:00.000 and the callback at 10:00:01.500 give
                // 1500 ms, which is logged. StateChangeTime is then cleared so only the first
                // callback is measured.
                int ms = (int)(DateTime.Now - StateChangeTime.Value).TotalMilliseconds;
                if (ms > 1000)
                {
                    string logTag = "EmployeeID: ";
                    logTag = logTag + this.GlobalProperty.Employee.ID.ToString() + ". ";
                    logTag = logTag + "Changed state: ";
                    logTag = logTag + ms.ToString() + " ms.";

                    Helpers.Logger.LogInfo(logTag);
                }
                StateChangeTime = null;
            }
        }

        /// <summary>
        /// Applies a server update of a phonebook contact. The target group is found by
        /// ContactGroupID among phonebook groups only. An existing contact is searched only within
        /// that target group, and is re-added and has its DTO fields overwritten. Otherwise a new
        /// contact is added.
        /// </summary>
        private void ContactUpdateEvent(Contact obj)
        {
            IEnumerable<IGroupNode> groups = DataContext.Groups.Where(g => g is ContactGroupNode && IsPhonebookGroup((g as ContactGroupNode).DTO));

            if (groups != null)
            {
                ContactGroupNode group = groups.Cast<ContactGroupNode>().FirstOrDefault(g => g.ID == obj.ContactGroupID);

                if (group != null)
                {
                    PhonebookContact phonebookContact = group.AllMembers.FirstOrDefault(m => m is PhonebookContact
                                                && (m as PhonebookContact).DTO.ID == obj.ID) as PhonebookContact;

                    if (phonebookContact != null)
                    {
                        ContactGroupNode previousGroup = phonebookContact.Parents.OfType<ContactGroupNode>().FirstOrDefault();

                        if (previousGroup != null)
                            previousGroup.RemoveContact(phonebookContact);

                        group.AddContacts(new List<IContactNode>() { phonebookContact });
                        phonebookContact.DTO.Address = obj.Address;
                        phonebookContact.DTO.CompanyID = obj.CompanyID;
                        phonebookContact.DTO.ContactGroupID = obj.ContactGroupID;
                        phonebookContact.DTO.ContactName = obj.ContactName;
                        phonebookContact.DTO.CustomCompanyName = obj.CustomCompanyName;
                        phonebookContact.DTO.LastEdit = obj.LastEdit;
                        phonebookContact.DTO.LastEditUser = obj.LastEditUser;
                        phonebookContact.DTO.Phones.Clear();
                        phonebookContact.DTO.Phones = obj.Phones.ToList();

                        phonebookContact.RaiseDTOAffectedProperties();
                    }
                    else
                    {
                        group.AddContacts(new List<IContactNode>() { new PhonebookContact(obj, DataContext) });
                    }
                }
            }
            Messenger.Default.Send(new OnCustomContactsLoadEndedMessage());

        }

        /// <summary>
        /// Removes the phonebook contact with this ID from the first group that holds it. A
        /// completion message is sent even when nothing was found.
        /// </summary>
        private void ContactDeletedEvent(int obj)
        {
            ContactGroupNode theGroup = DataContext.Groups.FirstOrDefault(g => g is ContactGroupNode
                && (g as ContactGroupNode).AllMembers.Any(m => m is PhonebookContact && (m as PhonebookContact).DTO.ID == obj)) as ContactGroupNode;

            if (theGroup != null)
            {
                PhonebookContact contact = theGroup.AllMembers.FirstOrDefault(m => m is PhonebookContact
                                                                               && (m as PhonebookContact).DTO.ID ==
                                                                               obj) as PhonebookContact;

                if (contact != null)
                {
                    theGroup.RemoveContact(contact);
                }
            }
            Messenger.Default.Send(new OnCustomContactsLoadEndedMessage());

        }

        /// <summary>
        /// Saves settings before asking for the application update, and still asks when saving
        /// fails.
        /// </summary>
        private void OnUpdateAction(bool forceUpdate)
        {
            try
            {
                GlobalProperty.CurrentContext.SettingsHandler.SaveSettings();
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, $"{nameof(OnUpdateAction)}(bool forceUpdate)");
            }
            
            Messenger.Default.Send(new UpdateApplicationMessage(forceUpdate));
        }

        /// <summary>
        /// Logs faults only while logged in. The nested catches make sure a failure while building
        /// the message is still logged in a shorter form.
        /// </summary>
        private void OnFaultedEvent(Exception ex)
        {
            if (LoggedIn)
            {
                try
                {
                    string logTag = $"CommunicatorServiceClient is ";
                    logTag += CommunicatorServiceClient == null ? "null " : "not null ";
                    if (CommunicatorServiceClient != null)
                        logTag += $" - Connected address: {CommunicatorServiceClient.ConnectedAddress}";


                    logTag += $" - AsteriskService is ";
                    logTag += asteriskService == null ? "null " : "not null ";
                    if (asteriskService != null)
                        logTag += $" - Connected address: {asteriskService.ConnectedAddress}";

                    Helpers.Logger.LogError(ex, logTag);
                }
                catch (Exception e)
                {
                    try
                    {
                        Helpers.Logger.LogError(ex, e.Message + "FAIL");
                    }
                    catch (Exception exc)
                    {
                        Helpers.Logger.LogError(exc, "FAIL");
                    }
                }
            }
        }

        /// <summary>
        /// Reports login progress and returns the employee from the data service, which needs a
        /// connected data client.
        /// </summary>
        public Employee Login()
        {
            DataContext.LoginProgress = 75;
            return CommunicatorService.Login();
        }

        public void ReconnectToServices()
        {
            CheckServices(true);
        }
        
        /// <summary>
        /// Uses CompanyID, so it needs a current company. With false it does nothing.
        /// </summary>
        private void CheckServices(bool hasBeenCalledFirstTime)
        {
            if (hasBeenCalledFirstTime)
                CreateServices(tokenManager.GetAccessToken(), CompanyID);
        }

        /// <summary>
        /// Keeps the user object so the chat handler created later uses the same credentials.
        /// </summary>
        public bool CreateServices(string accessToken, int? companyID)
        {
            _user = new WCFUser(accessToken);

            return CreateServices(_user, companyID);
        }

        /// <summary>
        /// Always disconnects first, then connects the data service. The phone-event service and
        /// the update timer follow only when the data client reports Connected. Otherwise the
        /// method returns false.
        /// </summary>
        private bool CreateServices(WCFUser wcfUser, int? companyID)
        {
            DisconnectServices();

            DataContext.LoginProgress = 5;
            ConnectToCommunicatorService(wcfUser, _discoverServerList, companyID);

            if (CommunicatorServiceClient.State == WCFState.Connected)
            {
                DataContext.LoginProgress = 35;
                ConnectToAsteriskService(wcfUser, _discoverServerList, companyID);
                
                DataContext.LoginProgress = 60;
                StartUpdateTimer();

                return true;
            }

            return false;
        }

        /// <summary>
        /// The interval is 15 minutes, which is 900000 ms. An existing timer is stopped and closed
        /// before the new one replaces it.
        /// </summary>
        private void StartUpdateTimer()
        {
            int updateTimerInterval = (int)new TimeSpan(0, 15, 0).TotalMilliseconds;

            if (updator != null)
            {
                updator.Stop();
                updator.Close();
            }
            updator = new Timer(updateTimerInterval);
            updator.AutoReset = true;
            updator.Elapsed += UpdateTimer_Elapsed;
            updator.Start();
        }

        /// <summary>
        /// Reloads once per local calendar day. For example, a last reload at 23:50 and a tick at
        /// 00:05 the next day trigger it. oldDay is updated after LoadContext returns, while the
        /// load itself may still run.
        /// </summary>
        private void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (DateTime.Now.ToLocalTime().Date != oldDay.Date)
            {
                LoadContext(Company, true);
                CurrentSettings.CurrentCompany.Overview.RaiseProperties();
                oldDay = DateTime.Now.ToLocalTime();
            }
        }

        /// <summary>
        /// Each handler forwards the current address to the shared status handler.
        /// </summary>
        private void OnCommunicatorServiceConnected() => StatusConnectionHandler.OnCommunicatorServiceConnected(this.CommunicatorServiceServer);
        private void OnCommunicatorServiceDisconnected() => StatusConnectionHandler.OnCommunicatorServiceDisconnected(this.CommunicatorServiceServer);
        private void OnAsteriskServiceConnected() => StatusConnectionHandler.OnAsteriskServiceConnected(this.AsteriskConnectedAddress);
        private void OnAsteriskServiceDisconnected() => StatusConnectionHandler.OnAsteriskServiceDisconnected(this.AsteriskConnectedAddress);

        /// <summary>
        /// Handlers are removed before each client is disposed so events raised while disposing no
        /// longer reach this object. The clients are then set to null so later reads see no
        /// connection.
        /// </summary>
        public void DisconnectServices()
        {
            if (CommunicatorServiceClient != null)
            {
                CommunicatorServiceClient.ConnectedEventHandler -= OnCommunicatorServiceConnected;
                CommunicatorServiceClient.DisconnectedEventHandler -= OnCommunicatorServiceDisconnected;
                CommunicatorServiceClient.FaultedEventHandler -= OnFaultedEvent;
                CommunicatorServiceClient.Dispose();
                CommunicatorServiceClient = null;
            }

            if (asteriskService != null)
            {
                asteriskService.ConnectedEventHandler -= OnAsteriskServiceConnected;
                asteriskService.DisconnectedEventHandler -= OnAsteriskServiceDisconnected;
                asteriskService.FaultedEventHandler -= OnFaultedEvent;
                asteriskService.Dispose();
                asteriskService = null;
            }

            if (AsteriskEventHandler != null)
            {
                AsteriskEventHandler.Dispose();
            }

            if (this.AsteriskServiceHandler != null)
            {
                this.AsteriskServiceHandler.Dispose();
            }

            if (this.ChatServiceHandler != null)
            {
                this.ChatServiceHandler.Dispose();
                _chatServiceHandler = null;
            }

            if (GlobalProperty.CurrentContext.CalendarHandler != null)
                GlobalProperty.CurrentContext.CalendarHandler.Dispose();
        }

        /// <summary>
        /// Disposes the model data held by DataContext.
        /// </summary>
        private void ClearData() => DataContext.Dispose();
        
        /// <summary>
        /// Builds the company list sorted by name and marks companies as loaded. Needs the data
        /// client.
        /// </summary>
        private void GetCompanies()
        {
            ThreadSafeList<Company> companyList = new ThreadSafeList<Company>();

            List<Communicator.Services.DTO.Company> companiesDTO = CommunicatorService.GetCompanies();

            foreach (Communicator.Services.DTO.Company dto in companiesDTO.OrderBy(c => c.Name))
            {
                Company company = new Company(dto, DataContext);
                companyList.Add(company);
            }

            DataContext.Companies = companyList;

            if (!DataContext.LoadedData.Contains(LoadableData.Companies)) DataContext.LoadedData.Add(LoadableData.Companies);
        }

        /// <summary>
        /// Blocks on the async location call, then adds the fixed system, queue and conference
        /// groups before the server locations. Location names are ordered descending.
        /// </summary>
        private void GetLocations()
        {
            var locationsDTOs =
                 from company in CommunicatorService.AsyncGetCompanyLocations(CompanyID).Result
                 where company != null
                 orderby company.Name descending
                 select company as CompanyLocation;

            DataContext.ZalmenixSystem = CreateDefaultLocation<CompanyLocationNode>(TheSystemName, -1, false, -100);
            DataContext.QueueGroup = CreateDefaultLocation<QueueGroup>("Queues", -2, true, 100, hidden: false);
            DataContext.ConferenceGroup = CreateDefaultLocation<CompanyLocationNode>(StaticTranslations.Instance.Translate( "Conferences"), -3, false);

            foreach (CompanyLocation companyLocation in locationsDTOs)
            {
                CompanyLocationNode location = new CompanyLocationNode(DataContext, companyLocation);
                DataContext.Groups.Add(location);
                DataContext.Locations.Add(location);
            }

            CreateZalmenixSystem();

            if (!DataContext.LoadedData.Contains(LoadableData.LocationAndQueues)) DataContext.LoadedData.Add(LoadableData.LocationAndQueues);
        }
        
        /// <summary>
        /// Create group based on type
        /// </summary>
        /// <param name="name">the groupname</param>
        /// <param name="id">the id (-1 => ipsystem) ( -2 => queue) ( -3 => conference)</param>
        private IGroupNode CreateDefaultLocation<T>(string name, int id, bool isDraggable, int? forceOrder = null, bool? hidden = null)
        {
            // The system group is not draggable and always gets order -100. The queue group is
            // draggable, so 100 only applies when its order is negative. The conference group
            // passes no forced order and keeps its own.
            CompanyLocation locationDTO = new CompanyLocation()
            {
                Name = name,
                ID = id
            };

            // T must have a constructor taking the data context and a CompanyLocation, or
            // Activator throws.
            IGroupNode group = Activator.CreateInstance(typeof(T), DataContext, locationDTO) as IGroupNode;
            if (hidden != null)
            {
                group.IsHidden = hidden.GetValueOrDefault();
            }
            DataContext.Groups.Add(group);

            if ((!isDraggable || group.Order < 0) && forceOrder != null)
            {
                group.Order = forceOrder.GetValueOrDefault();
            }
            return group;
        }

        /// <summary>
        /// Adds a fixed support contact with an unavailable phone to the system group only when
        /// WlCompany matches one of two fixed values. This runs on a pool thread without being
        /// awaited.
        /// </summary>
        private void CreateZalmenixSystem()
        {
            Task.Run(() =>
            {
                if (GlobalProperty.WlCompany == "zalmenix" || GlobalProperty.WlCompany == "zalmenix_test")
                {
                    EmployeeElement emp =
                        new EmployeeElement(new Employee() { Name = "zalmenix A/S" }, DataContext) { Order = -100 };

                    Models.ContactPhone phone = new Models.ContactPhone(
                        new Communicator.Services.DTO.ContactPhone()
                        {
                            Name = "zalmenix - Support",
                            Extension = "20304050",
                            Email = "support@helpdesk.example"
                        }, DataContext);
                    DataContext.PhoneItems.Add(phone);
                    phone.PhoneState = PeerState.Unavailable;
                    emp.AddPhone(phone);
                    DataContext.ZalmenixSystem.AddContact(emp);
                }
            });
        }

        /// <summary>
        /// Loads contact groups on a worker task. The callback runs before the completion message
        /// is sent.
        /// </summary>
        public Task GetCustomContacts(Action callback)
        {
            return Task.Factory.StartNew(() =>
            {
                List<ContactGroup> groups = CommunicatorService.GetContactGroups(CompanyID);
                
                ConvertToGroups(groups);

                if (DataContext.RaiseProperties)
                    MessageHandler.UpdateMainElements();

                if (callback != null)
                    callback();

                Messenger.Default.Send(new OnCustomContactsLoadEndedMessage());
            });
        }

        /// <summary>
        /// Removes editable groups, contacts and custom phones, then reloads them without a
        /// callback.
        /// </summary>
        public void RefreshCustomContacts()
        {
            ClearCustomContacts();
            GetCustomContacts(null);
        }

        /// <summary>
        /// Replaces any phonebook contact with the same ID in its group with a new node built from
        /// the DTO. TryAdd keeps an existing dictionary entry, so a known extension stays mapped to
        /// its first phone.
        /// </summary>
        public Task AddContactToContactGroup(Contact contact)
        {
            return Task.Factory.StartNew(() =>
            {
                IGroupNode parentGroup = DataContext.Groups.Where(x => x is ContactGroupNode && (x as ContactGroupNode).ID == contact.ContactGroupID).FirstOrDefault();
                IContactNode contactNode = new PhonebookContact(contact, DataContext);
                contactNode.PhonesAllMine.ToList().ForEach( p => DataContext.AllPhonesDictionary.TryAdd(p.Extension, p));

                IContactNode foundContact = DataContext.ContactElements.Where(x => x is PhonebookContact && (x as PhonebookContact).ID == contact.ID).FirstOrDefault();

                if (foundContact != null) parentGroup.RemoveContact(foundContact);
                parentGroup.AddContact(contactNode);

                if (DataContext.RaiseProperties)
                    MessageHandler.UpdateMainElements();

                Messenger.Default.Send(new OnCustomContactsLoadEndedMessage());

            });
        }

        /// <summary>
        /// Phonebook groups are built before the other groups, and each group's contacts are
        /// created with it.
        /// </summary>
        private void ConvertToGroups(List<ContactGroup> customContact)
        {
            if (customContact != null &&
                customContact.Any())
            {
                IEnumerable<ContactGroup> phoneGroups = customContact.Where(g => IsPhonebookGroup(g));

                if (phoneGroups != null &&
                    phoneGroups.Any())
                {
                    foreach (ContactGroup contactGroup in phoneGroups)
                    {
                        AddContactPhoneGroup(contactGroup);
                    }
                }

                IEnumerable<ContactGroup> normalGroups = customContact.Where(g => !IsPhonebookGroup(g));

                if (normalGroups != null && normalGroups.Any())
                {
                    foreach (ContactGroup contactGroup in normalGroups)
                    {
                        ConvertToCustomGroups(contactGroup);
                    }
                }
            }
        }

        /// <summary>
        /// A group is a phonebook group when its key matches one of the two switchboard phonebook
        /// keys.
        /// </summary>
        private bool IsPhonebookGroup(ContactGroup group)
        {
            return group.GroupKey == "Switchboard_globalphonebook" || group.GroupKey == "Switchboard_phonebook";
        }

        /// <summary>
        /// Every phonebook phone is registered by extension in AllPhonesDictionary unless the
        /// extension is already mapped.
        /// </summary>
        private void AddContactPhoneGroup(ContactGroup contactGroup)
        {
            ContactGroupNode group = new ContactGroupNode(contactGroup, DataContext);
            DataContext.Groups.Add(group);

            if (contactGroup.Contacts.Count > 0)
            {
                List<IContactNode> contactList = new List<IContactNode>();

                foreach (Contact contact in contactGroup.Contacts)
                {
                    IContactNode contactNode = new PhonebookContact(contact, DataContext);
                    contactList.Add(contactNode);
                    contactNode.PhonesAllMine.ToList().ForEach(p => DataContext.AllPhonesDictionary.TryAdd(p.Extension, p));
                }

                group.AddContacts(contactList.ToList());
            }
        }

        private void ConvertToCustomGroups(ContactGroup contactGroup)
        {
            IGroupNode group = new ContactGroupNode(contactGroup, DataContext);
            DataContext.Groups.Add(group);

            foreach (Contact contact in contactGroup.Contacts)
            {
                ContactElement contactElement = new ContactElement(contact, DataContext);

                // Skips a contact when the group already has a member with the same name whose
                // phones' extensions all appear in the new contact. For example, an existing
                // "Reception" with extension 100 blocks a new "Reception" with 100 and 101.
                if (!group.AllMembers.Select(x => x as ContactElement).Any(x => x.Name == contactElement.Name && x.Phones.All(p => contact.Phones.Any(cp => cp.Extension == p.Extension))))
                {
                    group.AddContact(contactElement);

                    foreach (Communicator.Services.DTO.ContactPhone phone in contact.Phones)
                    {
                        IPhoneItem phoneItem = new Models.ContactPhone(phone, DataContext);
                        contactElement.AddPhone(phoneItem);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the contact import when allowed and configured, then logs its result on a pool
        /// thread without waiting for it. Custom contacts are marked as loaded either way.
        /// </summary>
        private void OnGetCustomContactsCompleted()
        {
            if (GlobalProperty.HaveAccess(ImportOutlookContacts) && CurrentSettings.CurrentCompany.AutoSyncOutlook.GetValueOrDefault())
            {
                Task<bool> result = GlobalProperty.CurrentContext.OutlookHandler.ImportOutlookContactsAsync();

                Task.Run(() =>
                {
                    result.Wait();
                    if (!result.Result)
                    {
                        Helpers.Logger.LogInfo("Importing failed");
                    }
                    else
                    {
                        Helpers.Logger.LogInfo("Importing completed");
                    }
                });
            }
            if (!DataContext.LoadedData.Contains(LoadableData.CustomContacts)) DataContext.LoadedData.Add(LoadableData.CustomContacts);
        }

        private void ClearCustomContacts()
        {
            // Each list is copied before removing so the source collections are not changed while
            // being enumerated.
            DataContext.Groups.Where(g => g.Editable).ToList().ForEach(g => DataContext.Groups.Remove(g));
            DataContext.ContactElements.Where(c => c.Editable).ToList().ForEach(c => DataContext.ContactElements.Remove(c));
            DataContext.PhoneItems.Where(p => p.IsCustomPhone).ToList().ForEach(p => DataContext.PhoneItems.Remove(p));
        }

        private Task<List<Employee>> GetEmployeesAsync()
        {
            return Task.Run(() => { return CommunicatorService.GetEmployees(DataContext.CurrentCompany.Id); });
        }

        /// <summary>
        /// Blocks on the employee fetch, then builds the nodes in parallel, so the name sort does
        /// not fix the insertion order. Location IDs that are not in DataContext.Locations are
        /// skipped.
        /// </summary>
        private Task CreateEmployeesAsync(Task<List<Employee>> employeeDTOList, Action callback)
        {
            return Task.Run(() =>
            {
                List<Employee> orderedList = employeeDTOList.Result.OrderBy(x => x.Name).ToList();

                Parallel.For(0, orderedList.Count, index =>
                {
                    Employee employeeDTO = orderedList[index];
                    List<string> parentLocations = new List<string>();
                    using (EmployeeElement employeeNode = new EmployeeElement(employeeDTO, DataContext))
                    {
                        // Employees without a location go to the system group with a fixed parent
                        // name.
                        if (!employeeDTO.CompanyLocations.Any())
                        {
                            employeeNode.ParentLocations = new List<string>() { "Zalmenix System" };
                            DataContext.ZalmenixSystem.AddContact(employeeNode);
                            DataContext.ZalmenixSystem.RaiseMembers();
                        }
                        else
                        {
                            foreach (CompanyLocation locationDTO in employeeDTO.CompanyLocations)
                            {
                                CompanyLocationNode companyLocation =
                                    DataContext.Locations.FirstOrDefault(l => l.DTO.ID == locationDTO.ID);

                                if (companyLocation != null)
                                {
                                    parentLocations.Add(companyLocation.Name);
                                    companyLocation.AddContact(employeeNode);
                                    companyLocation.RaiseMembers();
                                }
                            }

                            employeeNode.ParentLocations = parentLocations;
                        }

                        // add state to employee
                        this.SetEmployeeState(employeeDTO, employeeNode);
                    }
                });

                if (!DataContext.LoadedData.Contains(LoadableData.Employees)) DataContext.LoadedData.Add(LoadableData.Employees);

                // Falls back to a new node for the logged-in employee when that employee is not
                // among the loaded contacts.
                DataContext.LoggedInContact =
                    DataContext.ContactElements.FirstOrDefault(x => (x as EmployeeElement)?.ID == GlobalProperty.Employee.ID) as EmployeeElement;

                if (DataContext.LoggedInContact == null)
                    DataContext.LoggedInContact = new EmployeeElement(GlobalProperty.Employee, DataContext);

                callback();
            });
        }

        /// <summary>
        /// Uses the employee's server entry, or a default with state ID 1 starting now in UTC, and
        /// assigns the wrapped entry to the contact.
        /// </summary>
        private void SetEmployeeState(Employee employee, EmployeeElement contact)
        {
            Communicator.Services.DTO.EmployeeStateEntry entryDTO = null;

            if (employee.StateEntry != null)
            {
                entryDTO = employee.StateEntry;
            }
            else
            {
                entryDTO = new Communicator.Services.DTO.EmployeeStateEntry()
                {
                    CompanyID = CompanyID,
                    EmployeeID = contact.DTO.ID,
                    StartTime = DateTime.Now.ToUniversalTime(),
                    StateID = 1
                };
            }

            using (Models.EmployeeStateEntry state = contact.StateEntry = new Models.EmployeeStateEntry(entryDTO, DataContext))
            { }
        }

        /// <summary>
        /// Removes every location group holding speed-dial contacts, along with those contacts,
        /// then rebuilds the speed dials on a pool thread.
        /// </summary>
        public void UpdateSpeedDails()
        {
            Task.Run(() =>
            {
                if (DataContext.Groups != null)
                {
                    List<CompanyLocationNode> CompanyLocationNodes = DataContext.Groups.Where(g => g != null && g is CompanyLocationNode && g.AllMembers.OfType<IContactNode>().Any(c => c.IsSpeedDialContact)).Cast<CompanyLocationNode>().ToList();

                    for (int i = 0; i < CompanyLocationNodes.Count; i++)
                    {
                        if (CompanyLocationNodes[i] != null)
                        {
                            List<IContactNode> contacts = CompanyLocationNodes[i].AllMembers.Where(m => m != null && m is IContactNode && (m as IContactNode).IsSpeedDialContact).Cast<IContactNode>().ToList();
                            for (int j = 0; j < contacts.Count; j++)
                            {
                                if (contacts[j] != null)
                                {
                                    contacts[j].RemoveGroup(CompanyLocationNodes[i]);
                                    DataContext.ContactElements.Remove(contacts[j]);
                                }
                            }

                            DataContext.Locations.Remove(CompanyLocationNodes[i]);
                            DataContext.Groups.Remove(CompanyLocationNodes[i]);
                        }
                    }
                }

                CreateSpeedDials();
            });
        }

        private Task<List<PhoneItem>> GetPhoneItemsAsync()
        {
            return Task.Run(() => { return CommunicatorService.GetPhoneItems(DataContext.CurrentCompany.Id); });
        }

        /// <summary>
        /// Blocks on the phone fetch, then runs two parallel passes. Normal phones are attached
        /// first and DDI numbers second, so a DDI can find the contact of the phone with the same
        /// extension. It then hides contacts without phones and adds speed dials and reseller
        /// mobiles before calling back.
        /// </summary>
        private Task CreatePhoneItemsAsync(Task<List<PhoneItem>> phoneItemsTask, Action callback)
        {
            return Task.Run(() =>
            {
                List<PhoneItem> phoneItemDTOList = phoneItemsTask.Result.Where(x => !x.IsDDI && !x.IsSpeeddial).ToList();
                Parallel.For(0, phoneItemDTOList.Count, index =>
                    {
                        PhoneItem phoneItemDTO = phoneItemDTOList[index];
                        IContactNode contact = null;
                        using (IPhoneItem phoneItem = new PhoneItem1(phoneItemDTO, DataContext))
                        {
                            phoneItem.IsDefault = phoneItemDTO.IsDefault;

                            // Phones are keyed by extension, and mobiles also by mobile number.
                            // TryAdd keeps the first entry for a key.
                            DataContext.AllPhonesDictionary.TryAdd(phoneItem.Extension, phoneItem);

                            if (phoneItem.IsMobile)
                                DataContext.AllPhonesDictionary.TryAdd(phoneItem.Mobile, phoneItem);

                            if (phoneItemDTO.EmployeeID.HasValue)
                            {
                                contact = DataContext.ContactElements.Where(c => phoneItemDTO.EmployeeID.HasValue && c is EmployeeElement && (c as EmployeeElement).DTO.ID == phoneItemDTO.EmployeeID.Value).FirstOrDefault();
                                if (contact != null)
                                {
                                    contact.AddPhone(phoneItem);

                                    if (phoneItem.IsDefault)
                                    {
                                        contact.DefaultExtension = phoneItem;
                                    }
                                }
                            }
                            else
                            {
                                // A phone without an employee joins the first contact with the
                                // same trimmed name. Otherwise a new EmployeeElement named after
                                // the phone, or its extension, is created in the system group.
                                if (!String.IsNullOrWhiteSpace(phoneItemDTO.Name))
                                {
                                    contact = DataContext.ContactElements
                                        .Where(
                                            c =>
                                                !String.IsNullOrWhiteSpace(c.Name) &&
                                                c.Name.Trim() == phoneItemDTO.Name.Trim()).AsParallel()
                                        .FirstOrDefault();
                                }

                                if (contact == null)
                                {
                                    // create a new contact
                                    string name = (phoneItemDTO.Name ?? phoneItemDTO.Extension);

                                    contact = new EmployeeElement(
                                        new Employee() { Name = String.IsNullOrWhiteSpace(name) ? phoneItem.Extension : name }, DataContext);
                                    DataContext.ZalmenixSystem.AddContact(contact);
                                }

                                contact.AddPhone(phoneItem);
                            }
                        }

                        EmployeeElement currentContact = contact as EmployeeElement;

                        if (currentContact != null)
                        {
                            // Example: with the current company 7, a phone owner in company 9 gets
                            // all phones set to Unavailable. An owner CompanyID of 0 is left
                            // alone.
                            if (currentContact.DTO.CompanyID != _currentCompany.Id &&
                                currentContact.DTO.CompanyID > 0) // if the phone owner is not located in the selected company
                            {
                                contact.Phones.ToList().ForEach(x => x.PhoneState = PeerState.Unavailable);
                            }
                        }

                        contact?.RaisePhones();
                    });

                List<PhoneItem> phoneItemDTOList2 = phoneItemsTask.Result.Where(x => x.IsDDI && !x.IsSpeeddial).ToList();
                Parallel.For(0, phoneItemDTOList2.Count, index =>
                    {
                        PhoneItem phoneItemDTO = phoneItemDTOList2[index];
                        IContactNode contact = null;
                        using (IPhoneItem phoneItem = new PhoneItem1(phoneItemDTO, DataContext))
                        {

                            // DDI phones are keyed by their full number rather than their
                            // extension.
                            DataContext.AllPhonesDictionary.TryAdd(phoneItemDTO.Number, phoneItem);

                            if (phoneItemDTO.EmployeeID.HasValue)
                            {
                                contact = (DataContext.ContactElements.Where(c => phoneItemDTO.EmployeeID.HasValue && c.GetType() == typeof(EmployeeElement) && ((EmployeeElement)c).DTO.ID == phoneItemDTO.EmployeeID.Value).FirstOrDefault());
                                if (contact != null)
                                {
                                    contact.AddPhone(phoneItem);
                                    // Clears the DTO name unless the number is an external mobile
                                    // DDI.
                                    phoneItemDTO.Name = phoneItemDTO.IsExternalMobile && phoneItemDTO.IsDDI ? phoneItemDTO.Name : "";
                                }
                            }
                            else
                            {
                                // If it's a DDI to a different contact, the associated not to the same contact.
                                IPhoneItem originalPhoneItem = DataContext.PhoneItems.FirstOrDefault(p => p.Extension == phoneItemDTO.Extension);

                                if (originalPhoneItem != null && originalPhoneItem.ContactElements.Any())
                                {
                                    IContactNode theContact = originalPhoneItem.ContactElements.FirstOrDefault();
                                    theContact.AddPhone(phoneItem);
                                }

                            }
                        }
                    });

                // Contacts that ended with no phones are hidden rather than removed.
                foreach (IContactNode contact in DataContext.ContactElements.ToList())
                {
                    if (!contact.Phones.Any())
                    {
                        contact.IsHidden = true;
                    }
                }

                CreateSpeedDials();
                CreateResellerMobiles();
                
                if (!DataContext.LoadedData.Contains(LoadableData.Phones))
                    DataContext.LoadedData.Add(LoadableData.Phones);

                callback();
            });
        }

        /// <summary>
        /// Needs both an extension and a company ID in the settings. Group ID 0 is named "Speed
        /// dials", and other groups "Speed dials (GroupName)". A number is registered only if its
        /// cleaned form is not already a key.
        /// </summary>
        private void CreateSpeedDials()
        {
            if (CurrentSettings.CurrentCompany.Extension.HasValue && CurrentSettings.CurrentCompany.CompanyID.HasValue)
            {
                List<SpeedDialPhoneBook> group = CommunicatorService.GetSpeedDials(CurrentSettings.CurrentCompany.CompanyID.GetValueOrDefault(), CurrentSettings.CurrentCompany.Extension.GetValueOrDefault());

                foreach (SpeedDialPhoneBook gruppe in group)
                {
                    CompanyLocation location = new CompanyLocation()
                    {
                        Name = gruppe.ID != 0 ? StaticTranslations.Instance.Translate("Speed dials") + " (" + gruppe.GroupName + ")" : StaticTranslations.Instance.Translate("Speed dials"),
                        ID = gruppe.ID
                    };

                    CompanyLocationNode companyLocation = new CompanyLocationNode(DataContext, location);

                    foreach (Communicator.Services.DTO.SpeedDialContact kontakt in gruppe.Contacts)
                    {
                        IContactNode contact = new Models.SpeedDialContact(kontakt, DataContext);

                        foreach (Communicator.Services.DTO.SpeedDialPhone telefon in kontakt.Phones)
                        {
                            Models.SpeedDialPhone phoneItem = new Models.SpeedDialPhone(telefon, DataContext);

                            contact.AddPhone(phoneItem);

                            if (!string.IsNullOrEmpty(phoneItem.FirstNumber) && !DataContext.AllPhonesDictionary.ContainsKey(GetCleanedNumber(phoneItem.FirstNumber)))
                            {
                                DataContext.AllPhonesDictionary.TryAdd(GetCleanedNumber(phoneItem.FirstNumber), phoneItem);
                            }
                        }
                        contact.ParentLocations.Add(location.Name);

                        companyLocation.AddContact(contact);
                    }
                    DataContext.Groups.Add(companyLocation);
                    DataContext.Locations.Add(companyLocation);
                    MessageHandler.UpdateMainElements();
                }
            }

            if (!DataContext.LoadedData.Contains(LoadableData.SpeedDial)) DataContext.LoadedData.Add(LoadableData.SpeedDial);
        }
        
        /// <summary>
        /// Declared async void, so CreatePhoneItemsAsync goes on to its callback without waiting
        /// for these phones. Mobiles without an employee, closed before now, or whose employee is
        /// not loaded are skipped.
        /// </summary>
        private async void CreateResellerMobiles()
        {
            ResponseDTO<List<ResellerMobileDTO>> response =
                await resellerClient.GetResellerMobiles(DataContext.WLOperatorId, CompanyID);

            if (!response.Success)
                return;

            foreach (ResellerMobileDTO mobile in response.Data)
            {
                if (!mobile.EmployeeId.HasValue)
                    continue;

                if (mobile.Closed.HasValue && mobile.Closed.Value < DateTime.Now)
                    continue;

                IContactNode contact = DataContext.ContactElements.Where(c => c.GetType() == typeof(EmployeeElement) && ((EmployeeElement)c).DTO.ID == mobile.EmployeeId.Value).FirstOrDefault();
                if (contact == null)
                    continue;

                var phoneItem = new Models.Tree.Phones.ReselleMobilePhone(mobile, DataContext);
                contact.AddPhone(phoneItem);
            }
        }

        /// <summary>
        /// Turns a leading "+" into "00" and strips spaces, brackets and dashes. For example, "+1
        /// (23) 45-67" becomes "001234567".
        /// </summary>
        private string GetCleanedNumber(string num)
        {
            return num.Replace("+", "00").Replace(" ", "").Replace("(", "").Replace(")", "").Replace("-", "");
        }

        #region Queue

        /// <summary>
        /// Builds queue elements sorted by extension on a worker task. QueueOrderedList is a comma
        /// or space separated list of extensions, and a listed queue's order is its index. For
        /// example, "300, 200" gives queue 300 order 0 and queue 200 order 1.
        /// </summary>
        private Task GetQueues()
        {
            return Task.Factory.StartNew(() =>
            {
                IEnumerable<Communicator.Services.DTO.Queue> queues =
                CommunicatorService.GetQueues(CompanyID).OrderBy(q => q.Extension);

                // Where and Select run element by element, so Select reads the value TryParse just
                // stored for the same string.
                int order = 0; // Used as temp variable for TryParse
                List<int> queueOrder = CurrentSettings.EmployeeSetting.QueueOrderedList
                                                .Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                                .Where(str => int.TryParse(str, out order))
                                                .Select(str => order)
                                                .ToList();

                foreach (Communicator.Services.DTO.Queue queueDTO in queues)
                {
                    QueueElement element = new QueueElement(DataContext, queueDTO) { Parent = DataContext.QueueGroup };
                    if (queueOrder.Any(x => x == queueDTO.Extension)) element.Order = queueOrder.IndexOf(queueDTO.Extension);

                    DataContext.QueueElements.Add(element);
                }

                (DataContext.QueueGroup as QueueGroup).RaiseMembers();
                OnQueuesCreated();
            });
        }

        /// <summary>
        /// Subscribes the current company on both services only after the queues exist, then
        /// restores queue windows and opens the overview or switchboard as configured.
        /// </summary>
        private void OnQueuesCreated()
        {
            AsteriskPhoneService.SubscribeToCompany(DataContext.CurrentCompany.Id);
            CommunicatorService.SubscribeToCompany(DataContext.CurrentCompany.Id);
            Messenger.Default.Send(new MainRestoreQueueWindowsMessage());
            if (GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Overview.OpenOnStartup.GetValueOrDefault()
                || DataContext.IsOverviewActive)
            {
                Messenger.Default.Send(new OverviewLoadDataMessage());
            }

            if (CurrentSettings.CurrentCompany.Switchboard.IsActive.GetValueOrDefault())
            {
                Messenger.Default.Send(new MainOpenSwitchboardMessage());
            }

            if(!DataContext.LoadedData.Contains(LoadableData.Queue)) DataContext.LoadedData.Add(LoadableData.Queue);
        }

        #endregion

        #region Calendar

        /// <summary>
        /// Loads events from one day ago to seven days ahead, replacing the calendar items. It
        /// returns false when there is no client or company, or on error. Holidays load on a
        /// separate task that is not awaited.
        /// </summary>
        public Task<bool> GetCalendars()
        {
            return Task.Run(() =>
            {
                try
                {
                    if (CommunicatorServiceClient != null && Company != null)
                    {
                        List<Communicator.Services.DTO.CalendarEvent> calendarEvents = CommunicatorService
                            .GetCalendarEventsForCompany(CompanyID, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(7));

                        ICalendarHandler calendarHandler =
                            GlobalProperty.CurrentContext.CalendarHandler;
                        DataContext.CalendarItems.Clear();
                        foreach (Communicator.Services.DTO.CalendarEvent cal in calendarEvents)
                        {
                            DataContext.CalendarItems.Add(new CalendarItem(cal, DataContext,
                                employeeID => calendarHandler.GetUnusedColour(employeeID)));
                        }

                        if (!DataContext.LoadedData.Contains(LoadableData.Calendar)) DataContext.LoadedData.Add(LoadableData.Calendar);

                        GetHolidays();
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e);
                }

                return false;
            });
        }

        /// <summary>
        /// Fetches holidays for a fixed region code. Each holiday also becomes a public calendar
        /// item from local midnight to the next midnight.
        /// </summary>
        private Task GetHolidays()
        {
            return Task.Run(() =>
            {
                try
                {
                    DataContext.Holidays.Clear();
                    List<Communicator.Services.DTO.Holiday> dtoHolidays =
                        CommunicatorService.GetHolidays("DK");

                    dtoHolidays.ForEach(x =>
                    {
                        DataContext.Holidays.Add(new Models.Holiday(x, DataContext));
                        DataContext.CalendarItems.Add(new CalendarItem(
                            new Communicator.Services.DTO.CalendarEvent()
                            {
                                Title = x.HolidayName,
                                BodyText = x.HolidayName,
                                Email = null,
                                EventStatus = CalendarEventStatus.Public,
                                StartTime = new DateTime(x.Date.Year, x.Date.Month, x.Date.Day,
                                           0, 0, 0, DateTimeKind.Local),
                                EndTime = new DateTime(x.Date.Year, x.Date.Month, x.Date.Day,
                                           0, 0, 0, DateTimeKind.Local).AddDays(1)
                            }, DataContext, null, true));
                    });

                }
                catch (Exception e)
                {
                    Logger.LogError(e);
                }
            });
        }

        #endregion

        /// <summary>
        /// Loads employee states in descending ID order, then phone actions and their parameters.
        /// Parameters are de-duplicated by the DTO type's own equality.
        /// </summary>
        private void GetGeneralData()
        {
            List<Communicator.Services.DTO.EmployeeState> dtoEmployeeStates = CommunicatorService.GetEmployeeStates().OrderByDescending(e => e.ID).ToList();
            foreach (Communicator.Services.DTO.EmployeeState state in dtoEmployeeStates)
            {
                DataContext.EmployeeStates.Add(new Models.EmployeeState(DataContext, state));
            }

            List<Communicator.Services.DTO.PhoneAction> dtoPhoneActions = CommunicatorService.GetPhoneActions();
            foreach (Communicator.Services.DTO.PhoneAction action in dtoPhoneActions)
            {
                DataContext.PhoneActions.Add(new Models.PhoneAction(action, DataContext));
            }

            var distinctList = dtoPhoneActions.SelectMany(p => p.Parameters).Distinct();
            foreach (Communicator.Services.DTO.PhoneActionParameter parameter in distinctList)
            {
                DataContext.PhoneActionParameterCollection.Add(new Models.PhoneActionParameter(parameter,
                    DataContext));
            }
            if (!DataContext.LoadedData.Contains(LoadableData.General)) DataContext.LoadedData.Add(LoadableData.General);

        }

        /// <summary>
        /// Builds templates with their actions and parameters on a worker task, then replaces the
        /// whole collection and raises StateTemplateUpdated. Without a selected contact it returns
        /// early, with no event and no loaded flag.
        /// </summary>
        public Task GetStateTemplates()
        {
            return Task.Factory.StartNew(() =>
            {
                if (GlobalProperty.SelectedContact == null)
                    return;

                int employeeID = GlobalProperty.SelectedContact.ID;

                List<StateTemplate> stateTemplateList = new List<StateTemplate>();

                List<EmployeeStateScheduleTemplate> scheduleList =
                    CommunicatorService.GetStateScheduleTemplates(CompanyID, employeeID);

                for (int i = 0; i < scheduleList.Count; i++)
                {
                    EmployeeStateScheduleTemplate scheduleDTO = scheduleList[i];

                    StateTemplate model = new StateTemplate(scheduleDTO, DataContext);

                    stateTemplateList.Add(model);

                    for (int k = 0; k < scheduleDTO.Actions.Count; k++)
                    {
                        EmployeeStateScheduleTemplateAction actionScheduleDTO = scheduleDTO.Actions[k];

                        StateScheduleTemplateAction actionScheduleModel = new StateScheduleTemplateAction(actionScheduleDTO, DataContext);

                        model.StateScheduleTemplateActions.Add(actionScheduleModel);

                        for (int j = 0; j < actionScheduleDTO.Parameters.Count; j++)
                        {
                            EmployeeStateScheduleTemplateParameter parameterDTO = actionScheduleDTO.Parameters[j];

                            StateTemplateActionParameter parameterModel = new StateTemplateActionParameter(parameterDTO, DataContext);

                            actionScheduleModel.StateTemplateActionParameters.Add(parameterModel);
                        }
                    }
                }

                DataContext.StateTemplates.Clear();
                DataContext.StateTemplates.Add(stateTemplateList);

                OnStateTemplateUpdated(new EventArgs());
            });
        }

        private void OnStateTemplateUpdated(EventArgs e)
        {
            EventHandler handler = StateTemplateUpdated;

            if (handler != null)
            {
                StateTemplateUpdated(this, e);
            }
            if (!DataContext.LoadedData.Contains(LoadableData.Template_Add)) DataContext.LoadedData.Add(LoadableData.Template_Add);
        }

        /// <summary>
        /// Clears the templates, then adds each returned template whose ID is not already present.
        /// Without an employee, only the loaded flag is set.
        /// </summary>
        public async Task GetMessageTemplates()
        {
            DataContext.MessageTemplates.Clear();

            if (GlobalProperty.Employee != null)
            {
                var messageTemplatesDTOList = await CommunicatorService.AsyncGetMessageTemplatesWithLocationsByEmployeeID(CompanyID, GlobalProperty.Employee.ID);
                foreach (var DTO in messageTemplatesDTOList)
                {
                    var foundTemplate = DataContext.MessageTemplates.FirstOrDefault(m => m.DTO.ID == DTO.ID);
                    if (foundTemplate == null)
                    {
                        DataContext.MessageTemplates.Add(new Models.MessageTemplate(DTO, DataContext));
                    }
                }
                GlobalProperty.RaisePropertyChangedMessageTemplate();
            }
            if (!DataContext.LoadedData.Contains(LoadableData.MessageTemplate)) DataContext.LoadedData.Add(LoadableData.MessageTemplate);
        }

        /// <summary>
        /// Wraps each shared mobile, adds it to PhoneItems when not already contained, and replaces
        /// DataContext.SharedMobiles.
        /// </summary>
        private void GetSharedMobilePhones()
        {
            ThreadSafeList<IPhoneItem> mobielPhones = new ThreadSafeList<IPhoneItem>();

            List<PhoneItem> dtoSharedMobileList = CommunicatorService.GetSharedMobiles(DataContext.CurrentCompany.Id);

            foreach (PhoneItem dto in dtoSharedMobileList)
            {
                PhoneItem1 model = new PhoneItem1(dto, DataContext) { SharedPhone = true };
                mobielPhones.Add(model);

                if (!DataContext.PhoneItems.Contains(model))
                {
                    DataContext.PhoneItems.Add(model);
                }
            }

            DataContext.SharedMobiles = mobielPhones;
            if (!DataContext.LoadedData.Contains(LoadableData.MobilPhone)) DataContext.LoadedData.Add(LoadableData.MobilPhone);
        }

        /// <summary>
        /// Works like GetMessageTemplates for run programs, with the list cleared first and
        /// de-duplicated by ID.
        /// </summary>
        public async Task GetRunPrograms()
        {
            DataContext.RunPrograms.Clear();
            if (GlobalProperty.Employee != null)
            {
                var runProgramDTOList = await CommunicatorService.AsyncGetRunProgramsWithLocationsByEmployeeID(CompanyID, GlobalProperty.Employee.ID);
                foreach (var DTO in runProgramDTOList)
                {
                    var foundProgram = DataContext.RunPrograms.FirstOrDefault(m => m.DTO.ID == DTO.ID);
                    if (foundProgram == null)
                    {
                        DataContext.RunPrograms.Add(new Models.RunProgram(DTO, DataContext));
                    }
                }
            }
            if (!DataContext.LoadedData.Contains(LoadableData.RunPrograms)) DataContext.LoadedData.Add(LoadableData.RunPrograms);
        }

        /// <summary>
        /// Fetches 50 SMS batch records with skip 0 and groups them by BatchID. A group of two or
        /// more becomes one parent entry labelled with the translated "Multiple" text, holding
        /// every message as a detail. Records with a null BatchID are grouped together too.
        /// </summary>
        public void GetSMSLog()
        {
            ThreadSafeList<SmsLog> theLogReturnList = new ThreadSafeList<SmsLog>();

            List<Communicator.Services.DTO.SMSBatch> smsLogList = CommunicatorService.GetSMSBatches(CompanyID, 50, 0);

            IEnumerable<IGrouping<Guid?, Communicator.Services.DTO.SMSBatch>> groups = smsLogList.GroupBy(sms => sms.BatchID);
            foreach (var group in groups)
            {
                if (smsLogList.Where(sms => sms.BatchID == group.Key).Count() > 1)
                {
                    var processBatchDTO = smsLogList.Where(sms => sms.BatchID == group.Key).FirstOrDefault();
                    SmsLog processBatch = new SmsLog(new Communicator.Services.DTO.SMSBatch { To = StaticTranslations.Instance.Translate( BATCH_SMS) , Message = processBatchDTO?.Message, SentTime = processBatchDTO?.SentTime }, DataContext);
                    processBatch.IsBatchSMS = true;
                    foreach (var sms in group)
                    {
                        processBatch.SMSDetails.Add(new SmsLog(sms, DataContext));
                    }

                    theLogReturnList.Add(processBatch);
                }
                else
                {
                    theLogReturnList.Add(new SmsLog(group.First(), DataContext));
                }
            }

            DataContext.SmsLogs = theLogReturnList;
            if (!DataContext.LoadedData.Contains(LoadableData.Log)) DataContext.LoadedData.Add(LoadableData.Log);
        }

        public List<MessageLog> GetMessageLogs() => CommunicatorService.GetMessageLogs(CompanyID);

        /// <summary>
        /// Defaults to the last seven days up to now.
        /// </summary>
        public List<Models.EmployeeStateEntry> GetStateHistory(int employeeID)
        {
            return this.GetStateHistory(employeeID, DateTime.Now.AddDays(-7), DateTime.Now);
        }

        public List<Models.EmployeeStateEntry> GetStateHistory(int employeeID, DateTime from, DateTime to)
        {
            List<Models.EmployeeStateEntry> contacts = new List<Models.EmployeeStateEntry>();

            List<Communicator.Services.DTO.EmployeeStateEntry> dtoEntryList = CommunicatorService.GetStateHistory(DataContext.CurrentCompany.Id, employeeID, from, to);

            foreach (Communicator.Services.DTO.EmployeeStateEntry dto in dtoEntryList)
            {
                contacts.Add(new Models.EmployeeStateEntry(dto, DataContext));
            }

            return contacts;
        }

        public List<Models.EmployeeStateEntry> GetStateHistory(List<int> employeeIDs, DateTime from, DateTime to)
        {
            List<Models.EmployeeStateEntry> contacts = new List<Models.EmployeeStateEntry>();

            List<Communicator.Services.DTO.EmployeeStateEntry> dtoEntryList = CommunicatorService.GetStateHistories(DataContext.CurrentCompany.Id, employeeIDs, from, to);

            foreach (Communicator.Services.DTO.EmployeeStateEntry dto in dtoEntryList)
            {
                contacts.Add(new Models.EmployeeStateEntry(dto, DataContext));
            }

            return contacts;
        }
        
        /// <summary>
        /// Refreshes local history from ten minutes ago, then collects the extension's answered
        /// calls. Incoming calls match on Phonenumber and outgoing calls on CallerPhoneNumber. The
        /// items are insertion-sorted newest first and cut to take.
        /// </summary>
        public IList<CallHistoryItem> GetLocalCallHistory(string extension, int take, int skip)
        {
            List<CallHistoryItem> callHistoryItemList = new List<CallHistoryItem>();

            try
            {                
                _localCallHistoryHandler.UpdateListFromDate(DateTime.Now.AddMinutes(-10).ToLocalTime());

                IEnumerable<ICallerHistory> inCallHistory = DataContext.LocalCallHistory.Where(h=>h.DTO.Status != "NO ANSWER").Where(c => c.IsIncoming ? c.Phonenumber == extension : c.CallerPhoneNumber == extension);
                if (inCallHistory.Any())
                {
                    foreach (ICallerHistory ech in inCallHistory)
                    {
                        bool added = false;
                        if (!callHistoryItemList.Any())
                        {
                            callHistoryItemList.Add(NewCallHistoryItem(ech.DTO, ech.IsIncoming, $"LogTag2: {new StackFrame(0, true).GetFileLineNumber()}, count: {inCallHistory.Count()}, ech.IsIncoming:{ech.IsIncoming}, {ech.DTO.Status} {ech.DTO.Starttime}"));
                            added = true;
                        }
                        else
                        {
                            for (int i = 0; i < callHistoryItemList.Count && !added; i++)
                            {
                                // Compares the local start time with the item's server start time
                                // converted to local. For example, a call at 10:05 is inserted
                                // before an item at 10:01.
                                if (ech?.Starttime > callHistoryItemList[i].DTO.Starttime.Value.ToLocalTime())
                                {
                                    callHistoryItemList.Insert(i, NewCallHistoryItem(ech.DTO, ech.IsIncoming, $"LogTag2: {callHistoryItemList[i].DTO.Starttime} {new StackFrame(0, true).GetFileLineNumber()}, count: {inCallHistory.Count()}, ech.IsIncoming:{ech.IsIncoming}, {ech.DTO.Status} {ech.DTO.Starttime}"));
                                    added = true;
                                }
                            }
                        }
                        if (!added)
                            callHistoryItemList.Add(NewCallHistoryItem(ech.DTO, ech.IsIncoming, $"LogTag2: {new StackFrame(0, true).GetFileLineNumber()}, count: {inCallHistory.Count()}, ech.IsIncoming:{ech.IsIncoming}, {ech.DTO.Status} {ech.DTO.Starttime}"));
                    }
                }

                callHistoryItemList = callHistoryItemList.Take(take).ToList();
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
            return callHistoryItemList;
        }

        /// <summary>
        /// Direction comes from the local history flag rather than from the extension. The log text
        /// is attached to the item as LogTag2.
        /// </summary>
        private CallHistoryItem NewCallHistoryItem(CDR cdr, bool isIncomming, string log = "")
        {
            bool replaceUserPhoneNumberWithCompanyName =
                !GlobalProperty.HaveAccess(ChangeHideCLIFromAnonymous);
            CallHistoryItem item = new CallHistoryItem(cdr, DataContext, replaceUserPhoneNumberWithCompanyName);
            item.OutgoingCall = !isIncomming;
            item.LogTag2 = log;
            return item;
        }
        /// <summary>
        /// Blocks on the async service call until the path list arrives.
        /// </summary>
        public List<string> GetServicePaths(ServiceTypeEnum serviceType)
        {
            int serviceEnumValue = (int)serviceType;
            return CommunicatorService.AsyncGetServicePaths(serviceEnumValue).Result;
        }

        public string ReadServicePath(string fullPath)
        {
            if (fullPath == null)
                return null;

            Match m = Regex.Match(fullPath, "net.tcp://(.*?):");
            if (m.Success)
            {
                if (m.Groups.Count > 1)
                {
                    string name = m.Groups[1].ToString();

                    // win cleaning
                    if (name.Contains("win"))
                    {
                        name = name.Split(new char[] { '.' }).FirstOrDefault();
                    }
                    return name;
                }
            }
            return "";
        }

        #endregion
    }
}

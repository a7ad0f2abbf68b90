using Communicator.Services.ClickFunction;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Helpers;
using Models;
using Models.Services.ClickFunction;
using Models.Services.ClickFunction.XMO.Impl;
using Models.Services.ClickFunction.XMO.Interfaces;
using Models.Settings;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels
{
    public class ClickFunctionViewModel : ViewModelBase
    {
        private const string CLICKS_NAMESPACE = "Models.Services.ClickFunction";

        /// <summary>
        /// Constructor Initializes all the necessary data
        /// </summary>
        public ClickFunctionViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
            _hasSubscribed = false;
            ClickFunctions = new ObservableCollection<IClickFunction>();
            ClickFunctions.CollectionChanged += ClickFunctions_CollectionChanged;

            Messenger.Default.Register<ClickFunctionLoadDataMessage>(this, OnClickFunctionLoadDataMessageReceived);
        }

        private void OnClickFunctionLoadDataMessageReceived(ClickFunctionLoadDataMessage obj)
        {
            LoadData();
        }

        /// <summary>
        /// Property for all the global data in the model. Passed in by the constructor
        /// </summary>
        public IGlobalProperty GlobalProperty { get; set; }

        /// <summary>
        /// Property to get the Click Function Setting
        /// </summary>
        public ClickFunction Settings
        {
            get
            {
                return GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.ClickFunction;
            }
        }

        private bool _locked;

        /// <summary>
        /// Property to check if the ClickWindow is locked
        /// </summary>
        public bool Locked
        {
            get
            {
                return _locked;
            }
            set
            {
                if (_locked != value)
                {
                    _locked = value;
                    RaisePropertyChanged(() => Locked);
                }
            }
        }

        private bool _localLogIsActive;

        /// <summary>
        /// Property to see if its config of clickfunction that decides if local logging should activate right from start.
        /// </summary>
        public bool LocalLogIsActive
        {
            get { return _localLogIsActive; }
            private set { _localLogIsActive = value; }
        }

        private ObservableCollection<IClickFunction> _clickFunctions;

        /// <summary>
        /// Property that holds all the different clicks
        /// </summary>
        public ObservableCollection<IClickFunction> ClickFunctions
        {
            get
            {
                return _clickFunctions;
            }
            set
            {
                if (_clickFunctions != value)
                {
                    _clickFunctions = value;
                    RaisePropertyChanged(() => ClickFunctions);
                }
            }
        }

        /// <summary>
        /// Property to give back the number the clickfunction is restdicted to if it is not possible to click with all numbers
        /// </summary>
        public string SelectedClickPhone { get { return Settings.Extension; } }

        /// <summary>
        /// Global Bool property that checks up if the ClickFunction list should be cleared when a new call arrives.
        /// </summary>
        public bool ClickFunctionClearOnNew { get { return Settings.ClearOn.GetValueOrDefault(); } }

        /// <summary>
        /// Global Property that check up if there is any restriction on listening to callstart or endwhen trigger a new ClickFunction is made.
        /// </summary>
        public CallValueEnum ClickFunctionClearValueType
        {
            get
            {
                Enum.TryParse<CallValueEnum>(Settings.CallValueType.GetValueOrDefault().ToString(), out var valueOut);
                return valueOut;
            }
        }

        /// <summary>
        /// Global Enum Property that holds the current profile that should be active at all times.
        /// This prop checks up the definning enum for the current clickfunction profile and returns that at all times
        /// </summary>
        public ClickFunctionsEnum CurrentClickProfil
        {
            get
            {
                ClickFunctionsEnum retVal = ClickFunctionsEnum.Cpr;
                Enum.TryParse<ClickFunctionsEnum>(Settings.Function.ToString(), out retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Global Bool Property to check if there should be an automatic click with each new ClickFunction Created
        /// This prop checks up the current bool value from the globalsetting file and returns it.
        /// </summary>
        public bool AutoClick { get { return Settings.AutoClick.GetValueOrDefault(); } }

        /// <summary>
        /// Global Bool Property to check if the current ClickWindow for thye ClickFunction should be maximized
        /// This prop checks up the current bool value from the globalsetting file and returns it.
        /// </summary>
        public bool MaximizeWindow { get { return Settings.Maximize.GetValueOrDefault(); } }

        public bool NoTrigger { get { return Settings.NoTrigger.GetValueOrDefault(); } }

        /// <summary>
        /// Global Property to set the ClickValueEnum, will define if the CPR shoult be clickable if it doesnt have a connected number or if the ClickFunction shouldnt
        /// be created if the profile dont havea valid CPR Number
        /// This prop checks up the current ClickValueEnum from the globalsetting file and returns it.
        /// </summary>
        private ClickValueEnum ClickValue
        {
            get
            {
                ClickValueEnum retVal = ClickValueEnum.NotValid;
                Enum.TryParse<ClickValueEnum>(Settings.ClickValueType.ToString(), out retVal);
                return retVal;
            }
        }

        private System.Collections.Generic.List<Communicator.Services.DTO.DeepdeskInfos> _deepdeskInfos;

        public System.Collections.Generic.List<Communicator.Services.DTO.DeepdeskInfos> DeepdeskInfos
        {
            get => _deepdeskInfos;
            set
            {
                if (_deepdeskInfos != value)
                {
                    _deepdeskInfos = value;
                    RaisePropertyChanged(() => DeepdeskInfos);
                }
            }
        }

        private RelayCommand<IClickFunction> _clickCommand;
        /// <summary>
        /// Command that when fire will click the selected CPR.
        /// The command is used in the xaml for this view
        /// </summary>
        public RelayCommand<IClickFunction> ClickCommand
        {
            get
            {
                if (_clickCommand == null)
                    _clickCommand = new RelayCommand<IClickFunction>(Click);
                return _clickCommand;
            }
        }

        /// <summary>
        /// Method that activates the ClickCommand
        /// </summary>
        public void Click(IClickFunction parameter)
        {
            Task.Run(() =>
            {
                try
                {
                    var cmp = GlobalProperty?.CurrentContext?.CurrentSettings?.CurrentCompany?.CompanyID ?? 0;
                    parameter.Click(cmp);
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Click(IClickFunction parameter)");
                }
            });
            ClickFunctions.Remove(parameter);
        }

        private RelayCommand<IClickFunction> _deleteCommand;
        /// <summary>
        /// Command that when fire will delete the selected CPR clickfunction.
        /// The command is used in the xaml for this view
        /// </summary>
        public RelayCommand<IClickFunction> DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                    _deleteCommand = new RelayCommand<IClickFunction>(Delete);
                return _deleteCommand;
            }
        }

        /// <summary>
        /// Method that activates the DeleteCommand
        /// </summary>
        public void Delete(IClickFunction parameter)
        {
            ClickFunctions.Remove(parameter);
        }

        private RelayCommand _removeAllCommand;
        /// <summary>
        /// Command that when fire will delet all the Clickfunctions in listview.
        /// The command is used in the xaml for this view
        /// </summary>
        public RelayCommand RemoveAllCommand
        {
            get
            {
                if (_removeAllCommand == null)
                    _removeAllCommand = new RelayCommand(RemoveAll);
                return _removeAllCommand;
            }
        }

        /// <summary>
        /// Method that activates the RemoveAllCommand
        /// </summary>
        public void RemoveAll()
        {
            ClickFunctions.Clear();
        }

        private RelayCommand _lockWindowCommand;
        /// <summary>
        /// Command that when fire will lock all the ClickWindow so it isnt moveble or resizeble.
        /// The command is used in the xaml for this view
        /// </summary>
        public RelayCommand LockWindowCommand
        {
            get
            {
                if (_lockWindowCommand == null)
                    _lockWindowCommand = new RelayCommand(LockWindow);
                return _lockWindowCommand;
            }
        }

        /// <summary>
        /// Method that activates the LockCommand
        /// </summary>
        private void LockWindow()
        {
            Locked = !Locked;
        }

        public Action FocusWindowAction { get; set; }
        public Action CloseWindowAction { get; set; }


        private bool _hasSubscribed;

        /// <summary>
        /// Method that hanldes change on the Clickfunction collection
        /// </summary>
        private void ClickFunctions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (!AutoClick)
                    FocusWindow();
            }
        }

        /// <summary>
        /// Method that load the data
        /// </summary>
        public void LoadData()
        {
            try
            {
                if (Settings.Extension == null)
                {
                    var currentContact = (AbstractContact<Employee>)GlobalProperty.SelectedContact;
                    if (currentContact != null && currentContact.DefaultExtension != null)
                        Settings.Extension = currentContact.DefaultExtension.Extension;
                }
                if (GlobalProperty.HaveAccess(Functions.ClickFunctions))
                {
                    if (Settings.IsActive.GetValueOrDefault())
                    {
                        SubscribeToEvents();
                        Messenger.Default.Send(new NotificationMessage("ShowClickFunctionWindow"));
                    }
                    else
                    {
                        UnsubscribeEvents();
                        Messenger.Default.Send(new NotificationMessage("CloseClickFunctionWindow"));
                    }
                }
                else
                {
                    UnsubscribeEvents();
                    Messenger.Default.Send(new NotificationMessage("CloseClickFunctionWindow"));
                }
                if (GlobalProperty.HaveAccess(Functions.ClickFunctionLog))
                {
                    _localLogIsActive = true;
                }
                else
                {
                    _localLogIsActive = false;
                }
                LoadDeepdeskInfos();
                RaisePropertyChanged(() => SelectedClickPhone);
                RaisePropertyChanged(() => CurrentClickProfil);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "LoadData()");
            }
        }

        private void LoadDeepdeskInfos()
        {
            _deepdeskInfos = GlobalProperty.CurrentContext.CommunicatorHandler.GetDeepdeskInfos().ToList();
        }

        /// <summary>
        /// Method that Subscribres to all the necesarry events
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_hasSubscribed)
                UnsubscribeEvents();

            GlobalProperty.CurrentContext.CommunicatorHandler.AsteriskCallbackService.AddHandler<AsteriskService.Services.DTO.Events.CallEvent>(OnCallEvent);
            _hasSubscribed = true;
        }

        /// <summary>
        /// Method that unsubscribres to all the necesarry events
        /// </summary>
        private void UnsubscribeEvents()
        {
            GlobalProperty.CurrentContext.CommunicatorHandler.AsteriskCallbackService.RemoveHandler<AsteriskService.Services.DTO.Events.CallEvent>(OnCallEvent);
            _hasSubscribed = false;
        }

        /// <summary>
        /// Method that handles a CallEvent from the Asterisk Server
        /// </summary>
        private void OnCallEvent(AsteriskService.Services.DTO.Events.CallEvent obj)
        {
            var phone = GlobalProperty.CurrentContext.DataContext.PhoneItems.FirstOrDefault(x => x.Extension == SelectedClickPhone);
            if (phone != null)
            {
                if (obj.Extension.Equals(phone.IsMobile ? phone.Mobile : phone.Extension, StringComparison.InvariantCultureIgnoreCase) &&
                    obj.CallType == AsteriskService.Services.DTO.Events.SpeakingEnum.Incoming)
                {
                    string cpr = obj.OtherName;

                    if (obj.OtherVariables != null && obj.OtherVariables.ContainsKey("CPR"))
                    {
                        cpr = obj.OtherVariables["CPR"];
                    }

                    string customerNumber = "";
                    if (obj.OtherVariables != null && obj.OtherVariables.ContainsKey("cust_kundenummer"))
                    {
                        customerNumber = obj.OtherVariables["cust_kundenummer"];
                    }

                    OnNewClickEntry(obj.OtherNumber, obj.OtherName, DateTime.Now, cpr, customerNumber, obj.Direction);
                }
            }
        }

        /// <summary>
        /// Method that checks the ClickCommand type from the enum clickFunction
        /// </summary>
        public Type GetTypeFromEnum(ClickFunctionsEnum clickFunction)
        {
            var clickName = clickFunction.ToString();
            var clickType = Helper.GetAllTypesUnderNameSpace(CLICKS_NAMESPACE);
            var result = clickType.Where(c => c.Name.Replace("Click", "").Equals(clickName, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
            if (result != null)
                return result;
            return null;
        }

        /// <summary>
        /// Method That checks up if the click fucntion should be cleared and adds the new click
        /// </summary>
        private async void OnNewClickEntry(string otherNumber, string otherName, DateTime startTime, string cpr, string customerNumber, AsteriskService.Services.DTO.Events.CallDirection callDirection)
        {
            if (ClickFunctionClearOnNew)
            {
                if ((ClickFunctionClearValueType == CallValueEnum.Start && callDirection == AsteriskService.Services.DTO.Events.CallDirection.Inbound)
                    || (ClickFunctionClearValueType == CallValueEnum.End && callDirection == AsteriskService.Services.DTO.Events.CallDirection.Outbound)
                    || ClickFunctionClearValueType == CallValueEnum.Start_End)
                {
                    await DispatcherHelper.RunAsync(() =>
                    {
                        ClickFunctions.Clear();
                    });
                }
            }

            if ((ClickValue == ClickValueEnum.NotValid || GetTypeFromEnum(CurrentClickProfil) == typeof(DentalSuiteClick)) && NoTrigger && callDirection == AsteriskService.Services.DTO.Events.CallDirection.Outbound) return;

            if (IsCprInList(cpr)) return;

            var click = CreateCPRClick(cpr, startTime, otherNumber, customerNumber, GetTypeFromEnum(CurrentClickProfil));
            click.MaximizeWindow = MaximizeWindow;
            click.ClickValue = ClickValue;
            CheckCprAndPhoneNumberEnum(ref click, cpr, otherName);
            if (ClickValue == ClickValueEnum.Valid)
            {
                if (!CheckIfValueIsValid(click))
                {
                    return;
                }
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ClickFunctions.Add(click);
                if (AutoClick)
                {
                    Click(click);
                }
            });
        }

        /// <summary>
        /// Method that checks confiured CPR to some settings option
        /// </summary>
        private void CheckCprAndPhoneNumberEnum(ref IClickFunction clkFunc, string Cpr, string otherName)
        {
            CprClick cpr = null;
            if (clkFunc != null)
                if (clkFunc is CprClick)
                    cpr = clkFunc as CprClick;

            var cprWithOutDash = Cpr?.Replace("-", "");

            if (ClickValue == ClickValueEnum.ValidOrHidden)
            {
                if (otherName != null)
                {
                    if (otherName.IndexOf("-") > -1)
                    {
                        if (otherName.Replace("-", "") == cprWithOutDash)
                        {
                            clkFunc.ClickValue = ClickValueEnum.Valid;
                            if (cpr != null)
                            {
                                cpr.CPRNumber = cprWithOutDash;
                            }
                        }
                        else
                        {
                            clkFunc.ClickValue = ClickValueEnum.NotValid;
                        }
                    }
                    else
                    {
                        clkFunc.ClickValue = ClickValueEnum.NotValid;
                    }
                }
                else
                {
                    clkFunc.ClickValue = ClickValueEnum.NotValid;
                }
            }
            else
            {
                if (cpr != null)
                {
                    cpr.CPRNumber = cprWithOutDash;
                }
            }
        }

        /// <summary>
        /// Method that checks if the clickValue should be skipped
        /// </summary>
        private bool CheckIfValueIsValid(IClickFunction click)
        {
            if (click is CprClick)
            {
                CprClick cpr = click as CprClick;
                return IsCPRValid(cpr);
            }
            return false;
        }

        /// <summary>
        /// Method that checks the CPR is valid or not
        /// </summary>
        private bool IsCPRValid(CprClick cprCick)
        {
            if (cprCick.ClickValue == ClickValueEnum.Valid)
            {
                var tmpCpr = cprCick.CPRNumber;
                if (string.IsNullOrEmpty(tmpCpr))
                    return false;
                return System.Text.RegularExpressions.Regex.IsMatch(tmpCpr, @"^\d{10}$");
            }
            return false;
        }

        /// <summary>
        /// Method that creates a clickfunction of the given type
        /// </summary>
        private IClickFunction CreateCPRClick(string cpr, DateTime startTime, string phoneNumber, string customerNumber, Type type)
        {
            CprClick click = null;
            if (type == typeof(VetvisionClick))
            {
                click = new VetvisionClick(Settings.VetvisionClickSetting, _localLogIsActive);
            }
            else if (type == typeof(DentaVision))
            {
                click = new DentaVision(Settings.DentaVisionVersionSetting, _localLogIsActive);
            }
            else if (type == typeof(Complimenta))
            {
                click = new Complimenta(Settings.ComplimentaVersionSetting, _localLogIsActive);
            }
            else if (type == typeof(DeepdeskClick))
            {
                click = new DeepdeskClick(Settings.DeepdeskVersionSetting, _localLogIsActive);
            }
            else if (type == typeof(XMOClick))
            {
                click = new XMOClick(
                    _localLogIsActive,
                    new XMOLocator(Settings.XMOVersionSetting)
                );
            }
            else if (type == typeof(DentalSuiteClick))
            {
                click = new DentalSuiteClick(Settings.DentalSuiteSetting, _localLogIsActive);
            }
            else if (type == typeof(NovaxClick))
            {
                click = new NovaxClick(Settings.NovaxSetting, _localLogIsActive);
            }
            else
            {
                click = Activator.CreateInstance(type, new object[] { _localLogIsActive }) as CprClick;
            }
            click.CPRNumber = cpr;
            click.StartDate = startTime;
            click.CallerNumber = phoneNumber;
            click.CustomerNumber = customerNumber;
            click.DeepdeskInfos = DeepdeskInfos;

            return click;
        }

        /// <summary>
        /// Method that checks is Cpr in cusrrent clickfunction list
        /// </summary>
        private bool IsCprInList(string cprNumber)
        {
            bool retVal = false;
            try
            {
                var cprWithOutDash = cprNumber?.Replace("-", "");
                foreach (var c in ClickFunctions.ToList()) // Take snapshot of current clickfunctions (thread-safety)
                {
                    if (c is CprClick)
                    {
                        CprClick click = c as CprClick;
                        if (!string.IsNullOrEmpty(cprWithOutDash) && cprWithOutDash == click.CPRNumber?.Replace("-", ""))
                        {
                            retVal = true;
                            return retVal;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "IsCprInList(string cprNumber)");
            }
            return retVal;
        }

        /// <summary>
        /// Method that fires the focus action
        /// </summary>
        private void FocusWindow()
        {
            if (FocusWindowAction != null)
                FocusWindowAction();
        }
    }
}

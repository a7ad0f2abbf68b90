/*
 * The switchboard console: the selected contact with its phones (DND, pause, call forward), its
 * state, the dial box, the active calls and the switchboard's queue, message templates to send,
 * the message log, and the panel sizes saved with the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using Models.Settings;
using Models.Tree.Interfaces;
using ViewModels.Globals;
using ViewModels.Messages;
using EmployeeState = Models.EmployeeState;
using MessageTemplate = Models.MessageTemplate;

namespace ViewModels
{
    /// <summary>
    /// Reads nearly everything live from GlobalProperty and its current context, so most properties
    /// are computed again on each get. Change notices for them are raised in RefreshContactElement,
    /// and the view opens its windows through the Action and Func properties.
    /// </summary>
    public class SwitchboardViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts as an empty list so a binding never sees null before GetMessageLogs has run.
        /// </summary>
        private List<MessageLog> _messageLogs = new List<MessageLog>();
        private MessageTemplate _selectedTemplate;
        private string _messageText;
        /// <summary>
        /// Each command is built on its first get through ??=, so a property always returns the
        /// same command instance afterwards.
        /// </summary>
        private RelayCommand<IPhoneItem> _dndCommand, _pauseCommand, _callForwardCommand, _forwardToCompanyCommand;
        private RelayCommand<object[]> _forwardToPhoneCommand;
        private RelayCommand<EmployeeState> _changeStateCommand;
        private RelayCommand<string> _makeCallCommand;
        private RelayCommand _sendMessageCommand, _refreshCommand, _openSettingsCommand, _openPhonebookCommand, _openWatchCommand,
            _openWatchFastCommand, _openStateHistoryCommand, _openChangeStateCommand, _openStateTemplateCommand, _openTemplatesCommand;

        /// <summary>
        /// Both registrations use this instance as recipient on Messenger.Default. The
        /// SwitchboardSelectedContactMessage handler also fires for the message this class sends
        /// from the SelectedContact setter.
        /// </summary>
        public SwitchboardViewModel(IGlobalProperty globalProperty, IGlobalPhoneControl globalPhoneControl)
        {
            GlobalProperty = globalProperty;
            GlobalPhoneControl = globalPhoneControl;
            // Answers a GlobalPropertyMessage by writing into it during the send, so the sender
            // reads the value back from the message once Send returns.
            Messenger.Default.Register<GlobalPropertyMessage>(this, m => m.GlobalProperty = GlobalProperty);
            Messenger.Default.Register<SwitchboardSelectedContactMessage>(this, m => RefreshContactElement());
        }

        public IGlobalProperty GlobalProperty { get; }
        public IGlobalPhoneControl GlobalPhoneControl { get; }
        /// <summary>
        /// Read through CurrentContext on every access, so a switch of context shows without
        /// building a new view model.
        /// </summary>
        private IDataContext DataContext => GlobalProperty.CurrentContext.DataContext;

        /// <summary>
        /// Also read again on every access, so SetGridDefinitions and the forward commands use the
        /// company current at that moment.
        /// </summary>
        public SwitchboardSetting Settings => GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Switchboard;

        /// <summary>
        /// The selection is stored in GlobalProperty, where WatchViewModel.SetSelectedConatct and
        /// CallHistoryViewModel read it too.
        /// </summary>
        public EmployeeElement SelectedContact
        {
            get => GlobalProperty.SwitchboardSelectedContactElement;
            set
            {
                GlobalProperty.SwitchboardSelectedContactElement = value;
                // The setter raises no property change itself. The notices come from this class's
                // own message handler calling RefreshContactElement, and the same message makes
                // CallHistoryViewModel reload its log.
                Messenger.Default.Send(new SwitchboardSelectedContactMessage());
            }
        }

        /// <summary>Own state always; a colleague's only with the right to change other states.</summary>
        public bool CanChangeStateOnSelectedContact =>
            SelectedContact != null && (SelectedContact.ID == GlobalProperty.Employee?.ID || GlobalProperty.HaveAccess(Functions.CanChangeExternalState));

        /// <summary>
        /// Keeps IDs above 1, minus the contact's current state, sorted by ID. Example: states 1 to
        /// 5 with the contact in 3 give 2, 4, 5. With no contact, the null chain removes no further
        /// state.
        /// </summary>
        public IEnumerable<EmployeeState> EmployeeStates =>
            DataContext.EmployeeStates.Where(s => s.ID > 1 && s.ID != SelectedContact?.StateEntry?.State?.ID).OrderBy(s => s.ID).ToList();

        /// <summary>The queue the switchboard answers (its extension is kept in the settings).</summary>
        public QueueElement ActiveQueue => DataContext.QueueElements.FirstOrDefault(q => q.Name == Settings.ActiveQueue);
        /// <summary>
        /// Empty when no queue's Name equals Settings.ActiveQueue, so the view always binds to a
        /// list.
        /// </summary>
        public List<IQueueWaitingItem> QueueWaitingItems => ActiveQueue?.WaitingItems ?? new List<IQueueWaitingItem>();
        /// <summary>
        /// Flattens the talk items of every phone of the logged-in contact. When nobody is logged
        /// in, the result is an empty list.
        /// </summary>
        public List<ITalkItem> ActiveCalls => DataContext.LoggedInContact?.Phones.SelectMany(p => p.TalkItems).ToList() ?? new List<ITalkItem>();
        /// <summary>The earlier calls of the current caller.</summary>
        public List<ICallerHistory> CallerHistories => ActiveCalls.FirstOrDefault(t => t.CallerHistories != null)?.CallerHistories ?? new List<ICallerHistory>();

        /// <summary>
        /// Passes the global list through. LoadMessageTemplates raises its change after the
        /// templates are reloaded.
        /// </summary>
        public IEnumerable<MessageTemplate> MessageTemplates => GlobalProperty.MessageTemplates;
        public List<MessageLog> MessageLogs { get => _messageLogs; private set => Set(ref _messageLogs, value); }

        public MessageTemplate SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                // Only a real change to a non-null template rewrites MessageText. The general tags
                // are replaced using the current time, and the SMS/email tags after that. Clearing
                // the selection leaves the typed text alone.
                if (Set(ref _selectedTemplate, value) && value != null)
                    MessageText = GlobalProperty.ReplaceTagsForSMSandEmail(GlobalProperty.ReplaceTags(value.Text, DateTime.Now));
            }
        }

        /// <summary>
        /// SendMessage empties it after a successful send.
        /// </summary>
        public string MessageText { get => _messageText; set => Set(ref _messageText, value); }

        /// <summary>
        /// Set by the view. The commands call these with ?., so a command whose action is unset
        /// does nothing.
        /// </summary>
        public Action<IContactNode> OpenChangeStateWindowAction { get; set; }
        public Action<IContactNode> OpenStateHistoryAction { get; set; }
        public Action OpenSettingsWindowAction { get; set; }
        public Action OpenPhonebookAction { get; set; }
        public Action OpenWatchWindowAction { get; set; }
        public Action OpenWatchWindowFastAction { get; set; }
        public Action OpenStateTemplateAction { get; set; }
        public Action OpenTemplatesWindowAction { get; set; }
        public Action RefreshAction { get; set; }
        /// <summary>
        /// Asked by CallForward for the target number. A missing func or a null answer becomes an
        /// empty string, which must still pass IsNumberValid.
        /// </summary>
        public Func<string> GetCallForwardNumberFunc { get; set; }

        /// <summary>
        /// Toggles: the phone's current Dnd flag is negated and sent together with the phone. The
        /// same holds for Pause below. A null parameter disables both commands.
        /// </summary>
        public RelayCommand<IPhoneItem> DndCommand => _dndCommand ??= new RelayCommand<IPhoneItem>(p => GlobalPhoneControl.SetDnd(!p.Dnd, p), p => p != null);
        public RelayCommand<IPhoneItem> PauseCommand => _pauseCommand ??= new RelayCommand<IPhoneItem>(p => GlobalPhoneControl.SetPause(!p.Pause, p), p => p != null);
        /// <summary>Removes a forward that is set; else forwards to the number asked for.</summary>
        public RelayCommand<IPhoneItem> CallForwardCommand => _callForwardCommand ??= new RelayCommand<IPhoneItem>(CallForward, p => p != null);
        /// <summary>
        /// Forwards the phone to the Settings.ActiveQueue value. SetForward drops the request when
        /// that value is empty or equals the phone's extension.
        /// </summary>
        public RelayCommand<IPhoneItem> ForwardToCompanyCommand => _forwardToCompanyCommand ??= new RelayCommand<IPhoneItem>(p => SetForward(p, Settings.ActiveQueue), p => p != null);
        /// <summary>Parameter: { target phone, phone to forward }.</summary>
        public RelayCommand<object[]> ForwardToPhoneCommand => _forwardToPhoneCommand ??= new RelayCommand<object[]>(a => SetForward(a[1] as IPhoneItem, (a[0] as IPhoneItem)?.Extension), a => a?.Length == 2);
        /// <summary>
        /// CanExecute only checks that a state is given. The right to change it is checked inside
        /// ChangeState.
        /// </summary>
        public RelayCommand<EmployeeState> ChangeStateCommand => _changeStateCommand ??= new RelayCommand<EmployeeState>(ChangeState, s => s != null);
        /// <summary>
        /// There is no CanExecute. MakeCall filters blank numbers itself, and its result is
        /// discarded here.
        /// </summary>
        public RelayCommand<string> MakeCallCommand => _makeCallCommand ??= new RelayCommand<string>(n => MakeCall(n));
        public RelayCommand SendMessageCommand => _sendMessageCommand ??= new RelayCommand(SendMessage);
        public RelayCommand RefreshCommand => _refreshCommand ??= new RelayCommand(() => RefreshAction?.Invoke());
        public RelayCommand OpenSettingsCommand => _openSettingsCommand ??= new RelayCommand(() => OpenSettingsWindowAction?.Invoke());
        public RelayCommand OpenPhonebookCommand => _openPhonebookCommand ??= new RelayCommand(() => OpenPhonebookAction?.Invoke());
        public RelayCommand OpenWatchCommand => _openWatchCommand ??= new RelayCommand(() => OpenWatchWindowAction?.Invoke());
        public RelayCommand OpenWatchFastCommand => _openWatchFastCommand ??= new RelayCommand(() => OpenWatchWindowFastAction?.Invoke());
        /// <summary>
        /// SelectedContact is passed even when it is null; the action must cope with that.
        /// </summary>
        public RelayCommand OpenStateHistoryCommand => _openStateHistoryCommand ??= new RelayCommand(() => OpenStateHistoryAction?.Invoke(SelectedContact));
        /// <summary>
        /// Disabled by the same rule as ChangeState, so the window opens only for a contact whose
        /// state may be changed.
        /// </summary>
        public RelayCommand OpenChangeStateCommand => _openChangeStateCommand ??= new RelayCommand(() => OpenChangeStateWindowAction?.Invoke(SelectedContact), () => CanChangeStateOnSelectedContact);
        public RelayCommand OpenStateTemplateCommand => _openStateTemplateCommand ??= new RelayCommand(() => OpenStateTemplateAction?.Invoke());
        public RelayCommand OpenTemplatesCommand => _openTemplatesCommand ??= new RelayCommand(() => OpenTemplatesWindowAction?.Invoke());

        /// <summary>
        /// Returns false without calling the phone control for a null, empty or whitespace number.
        /// Otherwise it returns the control's own result.
        /// </summary>
        public bool MakeCall(string number)
        {
            return !string.IsNullOrWhiteSpace(number) && GlobalPhoneControl.MakeCall(number);
        }

        /// <summary>
        /// Raises a notice for every property derived from the selected contact, the logged-in
        /// contact or the queue. Those getters recompute on read, so this is how the view picks up
        /// new data.
        /// </summary>
        public void RefreshContactElement()
        {
            RaisePropertyChanged(nameof(SelectedContact));
            RaisePropertyChanged(nameof(CanChangeStateOnSelectedContact));
            RaiseMainContactsStatCollection();
            RaisePropertyChanged(nameof(ActiveQueue));
            RaisePropertyChanged(nameof(QueueWaitingItems));
            RaisePropertyChanged(nameof(ActiveCalls));
            RaisePropertyChanged(nameof(CallerHistories));
        }

        /// <summary>
        /// Raises only EmployeeStates, whose filter depends on the selected contact's current
        /// state.
        /// </summary>
        public void RaiseMainContactsStatCollection()
        {
            RaisePropertyChanged(nameof(EmployeeStates));
        }

        public void LoadMessageTemplates()
        {
            // Clearing first means picking the same template again after a reload passes Set's
            // change check and refills the text. Setting null leaves MessageText as it is.
            SelectedTemplate = null;
            RaisePropertyChanged(nameof(MessageTemplates));
        }

        public void GetMessageLogs()
        {
            try
            {
                // Newest first by Time. A null answer gives an empty list. On an exception the
                // error is logged and the previous list stays shown.
                MessageLogs = GlobalProperty.CurrentContext.CommunicatorHandler.GetMessageLogs()?.OrderByDescending(m => m.Time).ToList() ?? new List<MessageLog>();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "GetMessageLogs()");
            }
        }

        /// <summary>
        /// Only copies the panel sizes into Settings. They are written to disk when CloseAndSave
        /// saves the settings.
        /// </summary>
        public void SetGridDefinitions(double centerButtomHeight, double right1Height, double left2Height, double left1Height, double leftLeftWidth, double rightWidth, double leftWidth)
        {
            Settings.CenterButtomHeight = centerButtomHeight;
            Settings.Right1Height = right1Height;
            Settings.Left2Height = left2Height;
            Settings.Left1Height = left1Height;
            Settings.LeftLeftWidth = leftLeftWidth;
            Settings.RightWidth = rightWidth;
            Settings.LeftWidth = leftWidth;
        }

        public void CloseAndSave()
        {
            try
            {
                // Saves all settings, panel sizes included. An error is logged and swallowed, so
                // closing goes on.
                GlobalProperty.CurrentContext.SettingsHandler.SaveSettings();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "CloseAndSave()");
            }
        }

        private void CallForward(IPhoneItem phone)
        {
            // Any forward already set is removed and the method stops, so the command toggles the
            // forward. The target number is asked for only when no forward is set.
            if (!string.IsNullOrEmpty(phone.Cfw))
            {
                GlobalPhoneControl.RemoveCallForward(phone.Extension);
                return;
            }
            // Trimmed and stripped of spaces before validation. A number that fails IsNumberValid
            // sets no forward.
            string number = GlobalPhoneControl.TrimAndRemoveSpaces(GetCallForwardNumberFunc?.Invoke() ?? "");
            if (GlobalPhoneControl.IsNumberValid(number))
                SetForward(phone, number);
        }

        private void SetForward(IPhoneItem phone, string number)
        {
            // Drops a null phone, an empty number, and a forward to the phone's own extension.
            // Example: phone extension 200 and number 200 send nothing.
            if (phone != null && !string.IsNullOrEmpty(number) && number != phone.Extension)
                GlobalPhoneControl.SetCallForward(phone.Extension, number);
        }

        private void ChangeState(EmployeeState state)
        {
            // Re-checks the right here, because ChangeStateCommand's CanExecute only tests that
            // the state is not null. The handler's result is ignored.
            if (CanChangeStateOnSelectedContact)
                GlobalProperty.CurrentContext.CommunicatorHandler.SetEmployeeState(SelectedContact.ID, state.ID);
        }

        /// <summary>Texts the message to the selected contact's SMS mobile.</summary>
        private async void SendMessage()
        {
            // The recipient is the selected contact's SMS mobile.
            string to = SelectedContact?.MobileForSMS?.Mobile;
            // Nothing is sent without a recipient or with blank text.
            if (string.IsNullOrEmpty(to) || string.IsNullOrWhiteSpace(MessageText))
                return;
            // The sender is the SMS mobile of GlobalProperty.SelectedContact, which
            // ChangeStateViewModel treats as the user's own contact. It falls back to
            // GlobalProperty.WlCompany when there is none.
            string from = GlobalProperty.SelectedContact?.MobileForSMS?.Mobile ?? GlobalProperty.WlCompany;
            // The text is cleared only when SendSMS reports success, so a failed send keeps it for
            // another try.
            if (await GlobalPhoneControl.SendSMS(new[] { to }, from, MessageText))
                MessageText = string.Empty;
        }
    }
}

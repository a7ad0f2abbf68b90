/*
 * Backs an SMS compose window and the SMS log: it holds the recipient, sender and text the window
 * binds to, sends through IGlobalPhoneControl, and lists, copies and resends logged messages. The
 * window can be opened from a messenger message, from commands or from a template. Each successful
 * opening path fills SmsTo, SmsFrom and SmsText first and then invokes OpenSmsWindowAction, which
 * is all that actually shows the window. That action, NotifySMS and NotifyClose are callbacks
 * supplied from outside, so nothing visible happens until they are set. The sender comes either
 * from the selected contact's MobileForSMS or, for users with the edit-sender right, from
 * SelectedMobile, which draws on AvailableMobiles and the company's UseMobileName setting.
 */
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using Models.Handlers;
using Models.State;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ViewModels.Globals;
using ViewModels.Handlers;
using ViewModels.Messages;

namespace ViewModels
{
    public class SMSViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        #region fields
        /// <summary>
        /// Untranslated key; its translation is compared with a log entry's To field to recognise a
        /// batch entry whose recipients are held in its SMSDetails children.
        /// </summary>
        private const string BATCH_SMS = "Multiple";

        private string _smsTo;
        private string _smsFrom;
        private string _smsText;
        /// <summary>
        /// Only a cache for the SmsCount getter, which rewrites it on every read.
        /// </summary>
        private string _smsCount;
        private RelayCommand _sendSMSCommand;
        private RelayCommand _copySelectedCommand;
        private RelayCommand _resendSMSCommand;
        private RelayCommand _cancelSMSCommand;
        private RelayCommand<IPhoneItem> _openSMSWindowCommand;
        private RelayCommand<string> _openSMSWindowWithNumberCommand;
        private RelayCommand<SMSTemplateParameter> _openSMSTemplateCommand;
        /// <summary>
        /// Null means nothing chosen yet; the SelectedMobile getter then picks the first available
        /// mobile.
        /// </summary>
        private IPhoneItem _selectedMobile = null;
        #endregion fields

        #region constructor
        public SMSViewModel(IGlobalProperty globalProperty, IGlobalPhoneControl globalPhoneControl)
        {
            GlobalProperty = globalProperty;
            GlobalPhoneControl = globalPhoneControl;
            // Registering with the default messenger, with this instance as recipient, is how
            // other code asks this view model to open the window or hands it the open callback.
            Messenger.Default.Register<SMSOpenSMSWindowMessage>(this, OnSMSOpenSMSWindowMessageReceived);

        }
        #endregion constructor

        #region event handler
        /// <summary>
        /// A message carrying an action only stores it as OpenSmsWindowAction and opens nothing. A
        /// message without one opens the window for its contact, using its number when given and
        /// otherwise a number taken from the contact.
        /// </summary>
        private void OnSMSOpenSMSWindowMessageReceived(SMSOpenSMSWindowMessage obj)
        {
            if (obj.OpenSmsWindowAction == null)
            {
                if (obj.Number != null)
                {
                    OpenSMSWindow(obj.Contact, obj.Number);
                }
                else
                {
                    OpenSMSWindow(obj.Contact);
                }
            }
            else
            {
                OpenSmsWindowAction = obj.OpenSmsWindowAction;
            }
        }


        #endregion event handler

        #region properties

        public IGlobalProperty GlobalProperty { get; set; }
        public IGlobalPhoneControl GlobalPhoneControl { get; set; }
        public string SmsTo
        {
            get
            {
                return _smsTo;
            }

            set
            {
                if (_smsTo != value)
                {
                    _smsTo = value;
                    RaisePropertyChanged(() => SmsTo);
                }
            }
        }
        public string SmsFrom
        {
            get
            {
                return _smsFrom;
            }

            set
            {
                if (_smsFrom != value)
                {
                    _smsFrom = value;
                    RaisePropertyChanged(() => SmsFrom);
                }
            }
        }
        public string SmsText
        {
            get
            {
                // Null text is turned into an empty string here so SmsCount and SendSms can call
                // string methods on it.
                if (_smsText == null) _smsText = "";
                return _smsText;
            }

            set
            {
                if (_smsText != value)
                {
                    _smsText = value;
                    RaisePropertyChanged(() => SmsText);
                    // SmsCount is computed from SmsText and has no setter of its own, so its
                    // change is raised here.
                    RaisePropertyChanged(() => SmsCount);
                }
            }
        }
        public string SmsCount
        {
            get
            {
                // Carriage returns are dropped so a CRLF line break counts as one character. Up to
                // 160 characters fit one message; longer text is counted in 153-character parts.
                // For example, 161 characters gives 161/153 = 1 remainder 8, so 2 parts and "161 /
                // 306 (2)", while 160 gives "160 / 160".
                int messageLength = this.SmsText.Replace("\r", "").Length;
                if (messageLength <= 160)
                    this._smsCount = messageLength + " / 160";
                else
                {
                    int smsCount = (messageLength / 153);
                    int remainder = messageLength % 153;
                    if (remainder > 0) smsCount++;
                    this._smsCount = messageLength + string.Format(" / {0} ({1})", 153 * smsCount, smsCount);
                }
                return this._smsCount;
            }
        }
        /// <summary>
        /// Built anew on every read, newest first; LoadSmsLog raises its change after refreshing
        /// the log.
        /// </summary>
        public IList<SmsLog> SmsLog => GlobalProperty.CurrentContext.DataContext.SmsLogs.OrderByDescending(x => x.SentTime).ToList();

        public SmsLog SelectedSmsLog { get; set; }
        public IList<SmsLog> SelectedSmsLogs { get; set; }

        public Action NotifyClose { get; set; }
        public bool HaveMessageTemplateAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.SMSEmailEditTemplates);
            }
        }

        /// <summary>
        /// True when the selected contact has any phone flagged as mobile; false with no selected
        /// contact.
        /// </summary>
        public bool SelectedContactHasMobile
        {
            get
            {
                if (GlobalProperty.SelectedContact != null)
                {
                    foreach (IPhoneItem item in GlobalProperty.SelectedContact.Phones)
                    {
                        if (item.IsMobile)
                            return true;
                    }
                }
                return false;
            }
        }

        public IPhoneItem SelectedMobile
        {
            get
            {
                // Lazy default: a read with nothing chosen takes the first available mobile, so
                // clearing the field makes the next read pick again.
                if (_selectedMobile == null && AvailableMobiles.Any())
                {
                    _selectedMobile = AvailableMobiles.FirstOrDefault();
                }
                return _selectedMobile;
            }
            set
            {
                _selectedMobile = value;
                RaisePropertyChanged(() => SelectedMobile);
            }
        }


        /// <summary>
        /// A new list on each read. The contact's own MobileForSMS comes first unless UseMobileName
        /// is on. It is followed by every PhoneItem1 in the data context with SMSGateWay set that
        /// is not already in the list, and Distinct then drops repeats.
        /// </summary>
        public List<IPhoneItem> AvailableMobiles
        {
            get
            {
                List<IPhoneItem> mobiles = new List<IPhoneItem>();

                if (SelectedContactHasMobile && !UseMobileName)
                    mobiles.Add(GlobalProperty.SelectedContact.MobileForSMS);

                // The inner Contains check runs while the last ToList materialises the filter,
                // before ForEach adds anything, so it only sees the contact's mobile.
                GlobalProperty.CurrentContext.DataContext.PhoneItems.ToList().Where(x => x is PhoneItem1 phone && phone.SMSGateWay).Cast<PhoneItem1>().Where(p => !mobiles.Contains(p)).ToList().ForEach(mobiles.Add);
                return mobiles.Distinct().ToList();
            }
        }
        public bool UseMobileName
        {
            get
            {
                // Read from and written to the current company's settings, so the choice is shared
                // beyond this view model; an unset value counts as false.
                return GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.UseMobileNameForSMS.GetValueOrDefault();
            }
            set
            {
                GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.UseMobileNameForSMS = value;
                RaisePropertyChanged(() => UseMobileName);
                // Turning it on removes the contact's mobile from AvailableMobiles. The selection
                // is therefore cleared, and the SelectedMobile getter re-picks from the new list
                // once the changes below are raised.
                if (value)
                {
                    _selectedMobile = null;
                }
                RaisePropertyChanged(() => SelectedMobile);
                RaisePropertyChanged(() => AvailableMobiles);
            }
        }
        /// <summary>
        /// Called by SendSms with whether sending succeeded.
        /// </summary>
        public Action<bool> NotifySMS { get; set; }

        /// <summary>
        /// The callback that actually shows the window; while null, the open methods fill the
        /// fields but show nothing.
        /// </summary>
        public Action OpenSmsWindowAction { get; set; }
        #endregion properties

        #region commands
        public RelayCommand SendSmsCommand
        {
            get
            {
                if (_sendSMSCommand == null)
                {
                    // Each command is created once on first read. Its run and can-execute parts
                    // are delegated to RelayCommandHelper, which receives the command property and
                    // its field.
                    _sendSMSCommand = new RelayCommand(
                                             async () => await RelayCommandHelper.RunMethodAsync(() => SendSmsCommand, _sendSMSCommand, () => SendSms()),
                                             () => RelayCommandHelper.GetCanExecuteBool(() => SendSmsCommand));
                }
                return _sendSMSCommand;
            }
        }
        private void SendSms()
        {
            // With the edit-sender right and a mobile already picked, the sender is overwritten
            // from that mobile: its name when UseMobileName is on, otherwise its number. This
            // reads the field, so the lazy default in SelectedMobile is not applied here.
            if (_selectedMobile != null && GlobalProperty.HaveAccess(Functions.SMSEmailEditSender))
            {
                SmsFrom = (UseMobileName ? _selectedMobile.Name : _selectedMobile.Mobile);
            }
            bool result = false;
            try
            {
                // Recipients are separated by semicolons, the same separator GetSMSToNumbers joins
                // with. The call blocks on the task's Result. Any exception, including one wrapped
                // by the task, is logged and leaves result false.
                result = GlobalPhoneControl.SendSMS(SmsTo.Trim().Split(';'), SmsFrom, SmsText).Result;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SendSms()");
            }

            // NotifySMS is told the outcome even after a failure.
            if (NotifySMS != null)
            {
                this.NotifySMS(result);
            }

        }
        public RelayCommand CopySelectedCommand
        {
            get
            {
                if (_copySelectedCommand == null)
                {
                    _copySelectedCommand = new RelayCommand(
                                             async () => await RelayCommandHelper.RunMethodAsync(() => CopySelectedCommand, _copySelectedCommand, () => CopySelectedToClipboard()),
                                             () => RelayCommandHelper.GetCanExecuteBool(() => CopySelectedCommand));
                }
                return _copySelectedCommand;
            }
        }
        /// <summary>
        /// Each selected entry becomes a line "To : dd.MM.yyyy HH:mm", then the message, then a
        /// blank line; an entry without a sent time prints the default date 01.01.0001 00:00. Any
        /// exception, such as a missing selection list or a clipboard failure, is logged and
        /// nothing is copied.
        /// </summary>
        public void CopySelectedToClipboard()
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                foreach (var selectedSmsLog in this.SelectedSmsLogs)
                {
                    builder.Append(selectedSmsLog.DTO.To);
                    builder.Append(" : ");
                    builder.AppendLine(selectedSmsLog.DTO.SentTime.GetValueOrDefault().ToString("dd.MM.yyyy HH:mm"));
                    builder.AppendLine(selectedSmsLog.DTO.Message);
                    builder.AppendLine();
                }
                System.Windows.Clipboard.SetText(builder.ToString());
            }
            catch (Exception e)
            {
                Logger.LogError(e, "CopySelectedToClipboard()");
            }
        }



        public RelayCommand ReSendSMSCommand
        {
            get
            {
                if (_resendSMSCommand == null)
                {
                    _resendSMSCommand = new RelayCommand(
                                             async () => await RelayCommandHelper.RunMethodAsync(() => ReSendSMSCommand, _resendSMSCommand, () => ReSendSMS()),
                                             () => RelayCommandHelper.GetCanExecuteBool(() => ReSendSMSCommand));
                }
                return _resendSMSCommand;
            }
        }


        /// <summary>
        /// Refills the compose fields from SelectedSmsLog and shows the window, with the sender set
        /// from the contact's MobileForSMS rather than SelectedMobile. Without that mobile a
        /// warning is shown; without a selected entry the method returns silently. LoadSmsLog is
        /// started afterwards and runs in the background.
        /// </summary>
        public void ReSendSMS()
        {
            if (GlobalProperty.SelectedContact == null || GlobalProperty.SelectedContact.MobileForSMS == null)
            {
                MessageHandler.ShowExplamationMessage("Exclamation", "Choose your mobile in the settings to send sms from");
                return;
            }

            if (SelectedSmsLog == null)
            {
                return;
            }
            //if only one number = only one log entry, take the number from the log entry
            //if multiple numbers = empty smslog = batch = take all to numbers from child smslog
            GetSMSToNumbers();
            SmsFrom = Helper.GetMobileNumberWithCountryCode(GlobalProperty.SelectedContact.MobileForSMS.Mobile);
            SmsText = SelectedSmsLog.DTO.Message;
            if (OpenSmsWindowAction != null) { OpenSmsWindowAction(); }
            LoadSmsLog();
        }

        private void GetSMSToNumbers()
        {
            // A batch entry is recognised only by its To text equalling the translated batch key,
            // so the check depends on the current translation. For a batch, each child's number is
            // normalised and all are joined with ';', so two children give two numbers separated
            // by one semicolon.
            if (SelectedSmsLog.DTO.To == StaticTranslations.Instance.Translate(BATCH_SMS))
            {
                SmsLog batchSms = SelectedSmsLog;
                if (batchSms is not null)
                {
                    var tos = batchSms.SMSDetails.Select(s => Helper.GetMobileNumberWithCountryCode(s.DTO.To));
                    SmsTo = string.Join(";", tos);
                }
            }
            else SmsTo = Helper.GetMobileNumberWithCountryCode(SelectedSmsLog.DTO.To);
        }


        public RelayCommand CancelSmsCommand
        {
            get
            {
                if (_cancelSMSCommand == null)
                {
                    _cancelSMSCommand = new RelayCommand(
                                             async () => await RelayCommandHelper.RunMethodAsync(() => CancelSmsCommand, _cancelSMSCommand, () => CancelSms()),
                                             () => RelayCommandHelper.GetCanExecuteBool(() => CancelSmsCommand));
                }
                return _cancelSMSCommand;
            }
        }
        /// <summary>
        /// Only invokes the close callback; the compose fields are left as they are.
        /// </summary>
        private void CancelSms()
        {
            if (NotifyClose != null)
            {
                NotifyClose();
            }
        }






        public RelayCommand<IPhoneItem> OpenSMSWindowCommand
        {
            get
            {
                if (_openSMSWindowCommand == null)
                {
                    _openSMSWindowCommand = new RelayCommand<IPhoneItem>(
                                             async (phone) => await RelayCommandHelper.RunMethodAsync(() => OpenSMSWindowCommand, _openSMSWindowCommand, () => OpenSMSWindow(phone)),
                                             (phone) => RelayCommandHelper.GetCanExecuteBool(() => OpenSMSWindowCommand));
                }
                return _openSMSWindowCommand;
            }
        }
        /// <summary>
        /// Uses the phone's mobile number when it is flagged mobile, otherwise its extension, then
        /// follows the string overload. The null-coalescing assignment always applies because
        /// number starts null.
        /// </summary>
        private void OpenSMSWindow(IPhoneItem phone)
        {
            string number = null;
            number ??= (phone.IsMobile ? phone.Mobile : phone.Extension);
            OpenSMSWindow(number);
        }
        public RelayCommand<string> OpenSMSWindowWithNumberCommand
        {
            get
            {
                if (_openSMSWindowWithNumberCommand == null)
                {
                    // Enabled only when the helper allows it, the number has at least 8 characters
                    // and the selected contact has a MobileForSMS; a 4-character number keeps it
                    // disabled.
                    _openSMSWindowWithNumberCommand = new RelayCommand<string>(
                                             async (number) => await RelayCommandHelper.RunMethodAsync(() => OpenSMSWindowWithNumberCommand, _openSMSWindowWithNumberCommand, () => OpenSMSWindow(number)),
                                             (number) => RelayCommandHelper.GetCanExecuteBool(() => OpenSMSWindowWithNumberCommand) && number != null && number.Length >= 8 && GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.MobileForSMS != null);
                }
                return _openSMSWindowWithNumberCommand;
            }
        }

        public RelayCommand<SMSTemplateParameter> OpenSMSTemplateCommand
        {
            get
            {
                if (_openSMSTemplateCommand == null)
                {
                    _openSMSTemplateCommand = new RelayCommand<SMSTemplateParameter>(
                                            async (SMSTemplateParameter template) => await RelayCommandHelper.RunMethodAsync(() => OpenSMSTemplateCommand, _openSMSTemplateCommand, () => OpenSMSWindow(template)),
                                            (SMSTemplateParameter template) => RelayCommandHelper.GetCanExecuteBool(() => OpenSMSTemplateCommand));
                }
                return _openSMSTemplateCommand;

            }
        }
        /// <summary>
        /// SmsTo is set before any check, so it changes even when an error is shown instead of the
        /// window. The contact must exist and be SMS-sendable, and needs either a MobileForSMS or
        /// the edit-sender right. With that right, SelectedMobile is reset to the first available
        /// mobile and SmsFrom is left for SendSms to fill; without it, SmsFrom is the contact's
        /// mobile. The text always starts empty.
        /// </summary>
        private void OpenSMSWindow(string number)
        {
            SmsTo = Helper.GetMobileNumberWithCountryCode(number);
            if (GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.IsSMSSendable)
            {
                if (GlobalProperty.SelectedContact.MobileForSMS != null || GlobalProperty.HaveAccess(Functions.SMSEmailEditSender))
                {
                    if (GlobalProperty.HaveAccess(Functions.SMSEmailEditSender))
                    {
                        SelectedMobile = AvailableMobiles.FirstOrDefault();
                    }
                    else
                    {
                        SmsFrom = Helper.GetMobileNumberWithCountryCode(GlobalProperty.SelectedContact.MobileForSMS.Mobile);
                    }
                    SmsText = "";
                    OpenSMSWindow();
                }
                else
                {
                    MessageHandler.ShowErrorMessage("Choose mobile", "Please select a mobil in the general settings");
                }
            }
            else
            {
                MessageHandler.ShowErrorMessage("Choose a contact", "Choose a contact in the general settings");
            }
        }

        /// <summary>
        /// Opens the window with text built from a template. The checks run in order: a contact
        /// with MobileForSMS that is SMS-sendable, then a default extension, then values with a
        /// template and a target phone. A failure of the last check is logged as an
        /// ArgumentNullException rather than shown.
        /// </summary>
        public void OpenSMSWindow(SMSTemplateParameter values)
        {
            if (!(GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.MobileForSMS != null) || !GlobalProperty.SelectedContact.IsSMSSendable)
            {
                MessageHandler.ShowExplamationMessage("Exclamation", "Choose your mobile in the settings to send sms from");
            }
            else if (GlobalProperty.SelectedContact.DefaultExtension == null)
            {
                MessageHandler.ShowExplamationMessage(GlobalProperty.Title, "Please fill in the extension under settings");
            }
            else if (values != null && values.Template != null && values.ToPhone != null)
            {
                if (values.ToPhone != null)
                {
                    SmsTo = Helper.GetMobileNumberWithCountryCode(values.ToPhone.Mobile != null ? values.ToPhone.Mobile : "");
                }
                else
                {
                    SmsTo = "";
                }

                IPhoneItem phoneItem = GlobalProperty.SelectedContact.MobileForSMS;
                string mobile = phoneItem.Mobile;
                // The sender here is the contact's MobileForSMS even for users with the
                // edit-sender right.
                SmsFrom = Helper.GetMobileNumberWithCountryCode(mobile);
                // Tags are filled from the first talk item of the contact's default extension, or
                // without one when that extension has none.
                SmsText = GetSmsText(values.Template, GlobalProperty.SelectedContact.DefaultExtension.TalkItems.FirstOrDefault());
                OpenSMSWindow();
            }
            else
            {
                Logger.LogError(new ArgumentNullException(nameof(values)));
            }
        }

        /// <summary>
        /// Returns an empty string for a null template. With a talk item, the other party's number
        /// is matched against phone item extensions. If a match has DDI numbers, its first DDI
        /// replaces the caller number and its non-blank name replaces the caller name before the
        /// tags are filled together with the current time. Without a talk item, only the overload
        /// taking the current time is applied, followed by ReplaceTagsForSMSandEmail.
        /// </summary>
        public string GetSmsText(MessageTemplate template, Models.Tree.Interfaces.ITalkItem talkItem)
        {
            string message = string.Empty;
            if (template != null)
            {
                if (talkItem != null)
                {
                    string callerNumber = talkItem.OtherNumber;
                    string callerName = talkItem.OtherName;
                    var shareNumberPhoneItem = GlobalProperty.CurrentContext.DataContext.PhoneItems.FirstOrDefault(p => p.Extension.Equals(callerNumber));
                    if (shareNumberPhoneItem is not null && shareNumberPhoneItem.DDINumbers.Any())
                    {
                        callerNumber = shareNumberPhoneItem.DDINumbers.FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(shareNumberPhoneItem.Name))
                        {
                            callerName = shareNumberPhoneItem.Name;
                        }
                    }

                    message = GlobalProperty.ReplaceTags(template.Text, callerNumber, callerName, talkItem.Number, DateTime.Now);
                }
                else
                {
                    message = GlobalProperty.ReplaceTags(template.Text, DateTime.Now);
                    message = GlobalProperty.ReplaceTagsForSMSandEmail(message);
                }
            }
            return message;
        }

        /// <summary>
        /// Used by the messenger handler. With no number, the contact's mobile or extension is
        /// used, as in the IPhoneItem overload. Unlike the string overload, it needs only a
        /// selected contact with a MobileForSMS, ignores IsSMSSendable and the edit-sender right,
        /// and always sends from that mobile.
        /// </summary>
        public void OpenSMSWindow(IPhoneItem contact, string number)
        {
            if (number == null)
            {
                number = (contact.IsMobile ? contact.Mobile : contact.Extension);
            }
            SmsTo = Helper.GetMobileNumberWithCountryCode(number);
            if (GlobalProperty.SelectedContact != null)
            {
                if (GlobalProperty.SelectedContact.MobileForSMS != null)
                {
                    SmsFrom = Helper.GetMobileNumberWithCountryCode(GlobalProperty.SelectedContact.MobileForSMS.Mobile);
                    SmsText = "";
                    OpenSMSWindow();
                }
                else
                {
                    MessageHandler.ShowErrorMessage("Choose mobile", "Please select a mobil in the general settings");
                }
            }
            else
            {
                MessageHandler.ShowErrorMessage("Choose a contact", "Choose a contact in the general settings");
            }
        }
        /// <summary>
        /// Runs on a thread-pool task and returns at once, and errors are only logged. The property
        /// change for SmsLog is raised from that background thread after GetSMSLog finishes.
        /// </summary>
        public void LoadSmsLog()
        {
            Task.Run(() =>
            {
                try
                {
                    GlobalProperty.CurrentContext.CommunicatorHandler.GetSMSLog();
                    RaisePropertyChanged(() => SmsLog);
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "LoadSmsLog()");
                }
            });
        }
        /// <summary>
        /// Shared by the open paths; does nothing while no action has been supplied.
        /// </summary>
        private void OpenSMSWindow()
        {
            OpenSmsWindowAction?.Invoke();
        }

        #endregion commands
    }
}

/*
 * Validates and normalizes phone numbers, then sends call, transfer, hold, DND, pause, queue, SMS
 * and mail actions to one of two places: a phone command center that works by the phone's IP, or
 * the Asterisk service handler reached through the current context. The shared IGlobalProperty
 * supplies the selected contact's default extension, the AlternativePhoneControl and
 * HandleAllTransfersOnBackend flags, and company and employee settings, and these decide the
 * route. Where a method switches on the default extension's ConnectionMethod, Direct goes to the
 * command center, WhenAvailable and Overwrite go to Asterisk with that method passed along, and
 * Ask falls through to false. Outgoing calls can also arrive as messenger messages, which feed the
 * same MakeCall path. The only state kept here is the hold flag; each valid dialled number is also
 * written back as the redial number.
 */
using System;
using System.Threading.Tasks;

namespace ViewModels.Globals
{
    using System.Linq;
    using System.Collections.Generic;
    using Communicator.Commands;
    using GalaSoft.MvvmLight.Messaging;
    using Helpers;
    using Models;
    using Models.Tree.Interfaces;
    using AsteriskService.Services.DTO;
    using ViewModels.Handlers;
    using Models.Tree.Abstract;

    public class GlobalPhoneControl : IGlobalPhoneControl
    {
        #region Member Variables
        /// <summary>
        /// Shared source of the selected contact, feature flags, command center and settings that
        /// almost every method reads; assigned once in the constructor.
        /// </summary>
        private IGlobalProperty _globalProperty;
        /// <summary>
        /// Tracks only the results of HoldCall on this instance; it is not read back from the
        /// phone.
        /// </summary>
        bool _isOnHold = false;
        #endregion

        #region Constructor

        public GlobalPhoneControl(IGlobalProperty globalProperty)
        {
            _globalProperty = globalProperty;
            // Registers this instance with the default messenger, so any
            // PhoneControlMakeCallMessage sent anywhere goes through MakeCall(string) with the
            // same cleanup and validation as a direct call.
            Messenger.Default.Register<ViewModels.Messages.PhoneControlMakeCallMessage>(this, OnPhoneControlMakeCallMessageReceived);
        }
        #endregion


        private void OnPhoneControlMakeCallMessageReceived(ViewModels.Messages.PhoneControlMakeCallMessage obj)
        {
            // The bool result is dropped, so the sender of the message learns of a failure only
            // through the message boxes MakeCall shows.
            MakeCall(obj.Number);
        }
        public IGlobalProperty GlobalProperty { get => _globalProperty; }

        /// <summary>
        /// Access Point To Asterisk Service
        /// </summary>
        public AsteriskServiceHandler AsteriskServiceHandler
        {
            // Resolved again on every access, so it always follows whichever context is current; a
            // null CurrentContext or CommunicatorHandler throws here rather than returning null.
            get => this.GlobalProperty.CurrentContext.CommunicatorHandler.AsteriskServiceHandler;
        }

        public bool IsOnHold
        {
            get => _isOnHold;
            set
            {
                // Plain backing-field write; no change notification is raised.
                if (_isOnHold != value)
                    _isOnHold = value;
            }
        }
        #region Methods


        #region Other
        /// <summary>
        /// Needs all three arguments to be non-null, and needs either a valid sender number or the
        /// SMSTxtMessage access right, which lets a sender that is not a number through. Recipients
        /// are checked as given and not cleaned up first, so "12 34" fails because spaces are not
        /// allowed. The method returns false when the preconditions fail or any recipient is
        /// invalid.
        /// </summary>
        public async Task<bool> SendSMS(string[] smsTo, string smsFrom, string smsText)
        {
            if (smsTo != null && smsFrom != null && smsText != null && (this.IsNumberValid(smsFrom) || this.GlobalProperty.HaveAccess(Functions.SMSTxtMessage)))
            {
                var wrongNumbers = new List<string>();
                // Checks every recipient instead of stopping at the first bad one, so the user
                // sees all invalid numbers at once.
                for (int size = smsTo.Count(), i = 0; i < size; i++)
                {
                    if (!this.IsNumberValid(smsTo[i]))
                    {
                        wrongNumbers.Add(smsTo[i]);
                    }
                }

                if (wrongNumbers.Count > 0)
                {
                    if (wrongNumbers.Count == 1)
                    {
                        MessageHandler.ShowErrorMessage("Invalid number", wrongNumbers.FirstOrDefault() + " is an invalid number.");
                    }
                    else
                    {
                        string msg = "These numbers are invalid: ";
                        // Puts each number on its own line with a trailing comma; ["12a","x"]
                        // gives "These numbers are invalid: \n12a,\nx,".
                        wrongNumbers.ForEach(o => msg += "\n" + o + ",");
                        MessageHandler.ShowErrorMessage("Invalid numbers", msg);
                    }
                }
                else
                {
                    // Any exception from tag replacement or sending is rethrown unchanged to the
                    // awaiting caller, so this method does not turn such failures into false.
                    try
                    {
                        // Handle tags
                        smsText = this.GlobalProperty.ReplaceTagsForSMSandEmail(smsText);

                        // Tags in the text are replaced before sending, and the communicator's
                        // result is returned as it is.
                        return await this.GlobalProperty.CurrentContext.CommunicatorHandler.SendSMS(smsFrom, smsTo, smsText);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }
            }
            // Reached when the preconditions fail or any recipient is invalid; in the invalid case
            // the error box has already been shown.
            return false;
        }
        #endregion

        #region Calls

        /// <summary>
        /// Dials the item's ExtensionMobile value through the string overload, so that value gets
        /// the same cleanup and validation.
        /// </summary>
        public bool MakeCall(IPhoneItem phone)
        {
            if (phone == null)
                return false;
            else
            {
                string number = phone.ExtensionMobile;
                return this.MakeCall(number);
            }
        }

        /// <summary>
        /// The number is cleaned before it is validated, so " (12) 34-56 " becomes "123456" and
        /// passes. The redial number is stored before any routing check, so it is updated even when
        /// the call later fails.
        /// </summary>
        public bool MakeCall(string number)
        {
            if (string.IsNullOrEmpty(number))
                return false;

            number = this.TrimAndRemoveSpaces(number);
            if (!IsNumberValid(number))
                return false;

            this.SetRedial(number);

            // Without a selected contact that has a default extension there is nothing to call
            // from, so the user is told to set one up and false is returned.
            if (this.GlobalProperty.SelectedContact != null && this.GlobalProperty.SelectedContact.DefaultExtension != null)
            {
                IPhoneItem defaultExtension = this.GlobalProperty.SelectedContact.DefaultExtension;
                // With exactly one talk item and either flag set, the new number is treated as the
                // target of an attended transfer of the existing call. Zero, two or more talk
                // items, or both flags off, lead to a plain call.
                if (defaultExtension.TalkItems.Count() == 1 && (this.GlobalProperty.AlternativePhoneControl || this.GlobalProperty.HandleAllTransfersOnBackend))
                {
                    // Make sure transfer flag is set to attended when trying to merge two calls
                    return StartAttendedTransferCall(number, defaultExtension);
                }
                else
                {
                    return this.MakeCall(
                        this.GlobalProperty.CurrentContext,
                        defaultExtension,
                        number,
                        this.GlobalProperty.CommandCenter);
                }
            }

            MessageHandler.ShowExplamationMessage(this.GlobalProperty.Title, "Please fill in the extension under settings");
            return false;
        }

        /// <summary>
        /// Decision tree for a plain call: mobile extensions go through Asterisk; registered
        /// extensions use the routed path, the command center, or Asterisk as fallback;
        /// unregistered ones are refused. Every branch that shows a message returns false.
        /// </summary>
        private bool MakeCall(IContextCenter contextCenter, IPhoneItem defaultextension, string number, IPhoneCommandCenter commandCenter)
        {
            // Knock-on stays false unless the current context, settings and company all exist and
            // the company's value is set.
            var knockOnIsActive = false;

            if ((this.GlobalProperty.CurrentContext != null) && (this.GlobalProperty.CurrentContext.CurrentSettings != null)
                 && (this.GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany != null))
                knockOnIsActive = this.GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.KnockOnIsActive.GetValueOrDefault();

            // Mobile extensions skip the IsRegistered and IP checks completely. The call is placed
            // through Asterisk from the mobile number, and the third argument is that number with
            // a fixed "0045" prefix.
            if (defaultextension.IsMobile)
            {
                if (!defaultextension.Dnd)
                {
                    return this.AsteriskServiceHandler.MakeCall(defaultextension.Mobile, number, "0045" + defaultextension.Mobile, number, knockOnIsActive);
                }
                else
                {
                    MessageHandler.ShowErrorMessage("Can't perform call", "You appear to be DND");
                    return false;
                }
            }

            // An extension that is not mobile and not registered is shown as offline, and no call
            // is attempted.
            if (defaultextension.IsRegistered)
            {
                string ip = this.GetIpFromSelectedContact(defaultextension);
                // In alternative mode the routed path decides alone; if it returns false, nothing
                // falls back to the command center or Asterisk code below.
                if (this.GlobalProperty.AlternativePhoneControl)
                {
                    return this.MakeCallRouted(defaultextension, number, ip, commandCenter);
                }

                // The command center is tried first when one exists, and Asterisk is used when
                // there is none or its MakeCall returns false.
                bool useBackendService = commandCenter == null;
                if (commandCenter != null)
                {
                    if (commandCenter.MakeCall(ip, number))
                    {
                        return true;
                    }
                    else
                    {
                        useBackendService = true;
                    }
                }

                if (useBackendService)
                {
                    // With LockIP on, a command center present and a known IP that fails the
                    // connection check, an error is shown and Asterisk is not tried, since the
                    // phone itself cannot be reached.
                    if (contextCenter.CurrentSettings.CurrentCompany.LockIP == true && commandCenter != null && !string.IsNullOrEmpty(ip) && !commandCenter.CheckConnection(ip))
                        MessageHandler.ShowErrorMessage("Can't perform call", string.Format("|#DM#|Unable to connect to phone on IP address|#DM#|: {0}", ip));
                    else
                    {
                        // The employee's NotUseAsterisk setting blocks calls started through
                        // Asterisk; the message tells the user which setting to turn off.
                        if (!contextCenter.CurrentSettings.EmployeeSetting.NotUseAsterisk.GetValueOrDefault())
                        {
                            if (!defaultextension.Dnd)
                            {
                                // The extension is passed as both the first and third argument,
                                // unlike the mobile path, which prefixes the third.
                                return this.AsteriskServiceHandler.MakeCall(defaultextension.Extension, number, defaultextension.Extension, number, knockOnIsActive);
                            }
                            MessageHandler.ShowErrorMessage("Can't perform call", "Unable to make callback because your phone is DND");
                        }
                        else
                            MessageHandler.ShowErrorMessage("Can't perform call", "You can't make a call try disabling the setting 'Disable originate calls'.");
                    }
                }
            }
            else
            {
                MessageHandler.ShowExplamationMessage(this.GlobalProperty.Title, "Cannot call from an offline phone");
            }
            // Shared failure exit for the offline, DND, unreachable-IP and disabled-Asterisk
            // cases.
            return false;
        }

        /// <summary>
        /// The ConnectionMethod and the null checks come from the selected contact's default
        /// extension, while the Asterisk arguments come from the parameter; the only caller passes
        /// that same extension.
        /// </summary>
        private bool MakeCallRouted(IPhoneItem defaultextension, string number, string ip, IPhoneCommandCenter commandCenter)
        {
            if (this.GlobalProperty.SelectedContact != null && this.GlobalProperty.SelectedContact.DefaultExtension != null && this.GlobalProperty.SelectedContact.DefaultExtension.Name != null)
            {
                if (this.GlobalProperty.CurrentContext != null)
                {
                    switch (this.GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod)
                    {
                        case ConnectionMethod.Direct:
                            // The null check is on GlobalProperty.CommandCenter while the call
                            // uses the parameter; MakeCall(string) passes that same property, so
                            // the check covers it.
                            if (this.GlobalProperty.CommandCenter != null)
                            {
                                return commandCenter.MakeCall(ip, number);
                            }
                            break;

                        case ConnectionMethod.WhenAvailable:
                        case ConnectionMethod.Overwrite:
                            return this.AsteriskServiceHandler.MakeCall(defaultextension.Extension, number, defaultextension.Extension, number
                                , this.GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod);
                        // Ask places no call, so the method ends with false.
                        case ConnectionMethod.Ask:
                            break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// In alternative mode the phone's IP (Direct) or the mobile-or-extension number
        /// (WhenAvailable, Overwrite) identifies the caller. In backend mode the single active talk
        /// item's channel is used. The defaultExtension parameter is used only in the backend
        /// branch; with both flags off the result is false.
        /// </summary>
        public bool StartAttendedTransferCall(string number, IPhoneItem defaultExtension)
        {
            if (!this.IsNumberValid(number))
                return false;

            if (this.GlobalProperty.AlternativePhoneControl)
            {
                if (this.GlobalProperty.SelectedContact != null && this.GlobalProperty.SelectedContact.DefaultExtension != null && this.GlobalProperty.SelectedContact.DefaultExtension.Name != null
                    && this.GlobalProperty.SelectedContact.DefaultExtension.TalkItems != null && this.GlobalProperty.SelectedContact.DefaultExtension.TalkItems.FirstOrDefault().OtherChannel != null
                    && this.GlobalProperty.CurrentContext != null)
                {
                    switch (this.GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod)
                    {
                        case ConnectionMethod.Direct:
                            if (this.GlobalProperty.CommandCenter != null)
                            {
                                return this.GlobalProperty.CommandCenter.StartAttendedTransfer(this.GetIpFromSelectedContact(this.GlobalProperty.SelectedContact.DefaultExtension), number);
                            }
                            break;

                        case ConnectionMethod.WhenAvailable:
                        case ConnectionMethod.Overwrite:
                            return this.AsteriskServiceHandler.StartAttendedTransferCall(GatherProperExtension(), number
                                , this.GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod);
                        case ConnectionMethod.Ask:
                            break;
                    }
                }
            }
            else if (this.GlobalProperty.HandleAllTransfersOnBackend)
            {
                // Single() throws unless there is exactly one talk item; MakeCall(string) enters
                // here only after checking Count() == 1.
                ITalkItem talkItem = defaultExtension.TalkItems.Single();
                // Passes the talk item's own Channel, whereas the transfer methods pass
                // OtherChannel.
                return this.AsteriskServiceHandler.StartAttendedTransferCall(talkItem.Channel, number);
            }
            return false;
        }

        /// <summary>
        /// Transfers the current call of the selected contact's default extension to the number.
        /// Alternative mode also requires HasDefaultExtensionActiveCall and routes by
        /// ConnectionMethod. Otherwise Asterisk moves the other party's channel, which needs a Name
        /// on the extension and an OtherChannel on the first talk item.
        /// </summary>
        public bool TransferCall(string number)
        {
            if (!this.IsNumberValid(number))
                return false;

            if (this.GlobalProperty.AlternativePhoneControl)
            {
                if (this.GlobalProperty.SelectedContact != null && this.GlobalProperty.SelectedContact.DefaultExtension != null && this.GlobalProperty.SelectedContact.DefaultExtension.Name != null
                    && this.GlobalProperty.SelectedContact.HasDefaultExtensionActiveCall && this.GlobalProperty.SelectedContact.DefaultExtension.TalkItems.FirstOrDefault().OtherChannel != null
                    && this.GlobalProperty.CurrentContext != null)
                {
                    switch (this.GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod)
                    {
                        case ConnectionMethod.Direct:
                            if (this.GlobalProperty.CommandCenter != null)
                            {
                                return this.GlobalProperty.CommandCenter.TransferCall(this.GetIpFromSelectedContact(this.GlobalProperty.SelectedContact.DefaultExtension), number);
                            }
                            break;

                        case ConnectionMethod.WhenAvailable:
                        case ConnectionMethod.Overwrite:
                            // Asterisk gets the extension, the other party's channel from the
                            // first talk item, the target number and the connection method.
                            return this.AsteriskServiceHandler.TransferCall(this.GlobalProperty.SelectedContact.DefaultExtension.Extension,
                                this.GlobalProperty.SelectedContact.DefaultExtension.TalkItems.FirstOrDefault().OtherChannel, number, this.GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod);
                        case ConnectionMethod.Ask:
                            break;
                    }
                }
            }
            else
            {
                // Stays null unless the selected contact has an active call on its default
                // extension, in which case that extension is used.
                IPhoneItem phoneItem = null;
                if (this.GlobalProperty.SelectedContact != null)
                {
                    if (this.GlobalProperty.SelectedContact.HasDefaultExtensionActiveCall)
                    {
                        phoneItem = this.GlobalProperty.SelectedContact.DefaultExtension;
                        ITalkItem talkItem = phoneItem.TalkItems.FirstOrDefault();

                        if (this.GlobalProperty.CurrentContext != null && phoneItem.Name != null && talkItem.OtherChannel != null)
                        {
                            return this.AsteriskServiceHandler.TransferCall(talkItem.OtherChannel, number, phoneItem.Name);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Mobile items are transferred to their mobile number and others to their extension;
        /// either value is validated as it is, with no cleanup first.
        /// </summary>
        public bool TransferCall(IPhoneItem phone)
        {
            if (phone != null)
                return this.TransferCall(phone.IsMobile ? phone.Mobile : phone.Extension);
            return false;
        }

        /// <summary>
        /// Always sends the call back to backToCaller's Extension, even when that item is a mobile.
        /// </summary>
        public bool TransferCallBack(IPhoneItem callOwner, IPhoneItem backToCaller)
        {
            if (callOwner != null && backToCaller != null)
                return this.TransferCallBack(callOwner, backToCaller.Extension);
            return false;
        }

        private bool TransferCallBack(IPhoneItem callOwner, string extension)
        {
            if (callOwner != null && extension != null)
            {
                // Only a Connected call owner qualifies. The other party on its first talk item is
                // moved to the extension, which must be a valid number.
                if (callOwner.CallStatus == EnumCallStatus.Connected)
                {
                    ITalkItem talkItem = callOwner.TalkItems.FirstOrDefault();
                    if (talkItem != null &&
                        !string.IsNullOrWhiteSpace(talkItem.OtherChannel) &&
                        !string.IsNullOrWhiteSpace(extension) &&
                        this.IsNumberValid(extension))
                    {
                        return this.AsteriskServiceHandler.TransferCall(talkItem.OtherChannel, extension, callOwner.Name);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Works only through the command center by the phone's IP; there is no Asterisk path.
        /// Exceptions are logged and give false.
        /// </summary>
        public bool HoldCall()
        {
            try
            {
                if (this.GlobalProperty.CommandCenter != null && this.GlobalProperty.SelectedContact != null)
                {
                    // DefaultExtension is not null-checked here; an exception raised while looking
                    // up the IP is caught below.
                    string ip = this.GetIpFromSelectedContact(this.GlobalProperty.SelectedContact.DefaultExtension);

                    if (!string.IsNullOrWhiteSpace(ip))
                    {
                        bool ok = this.GlobalProperty.CommandCenter.HoldCall(ip);
                        // Success flips the flag, so false becomes true (held) and true becomes
                        // false (resumed); a failed request resets it to false whatever it was.
                        this.IsOnHold = ok ? !this.IsOnHold : false;

                        return ok;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "HoldCall()");
            }
            return false;
        }

        /// <summary>
        /// Sets DND through Asterisk on the item's extension. A null phone or an invalid extension
        /// gives false without a call, and exceptions from the handler are logged and give false.
        /// </summary>
        public bool SetDnd(bool DND, IPhoneItem phone)
        {
            bool res = false;
            try
            {
                string extension = null;
                // The extension is taken only when it is valid; otherwise it stays null and the
                // next check returns false.
                if (phone != null && this.IsNumberValid(phone.Extension)) extension = phone.Extension;
                if (!this.IsNumberValid(extension)) return false;
                res = this.AsteriskServiceHandler.SetDND(extension, DND);
            }
            catch (Exception e)
            {
                res = false;
                Logger.LogError(e, "SetDnd(bool DND, IPhoneItem phone)");
            }
            return res;
        }

        /// <summary>
        /// Unlike SetDnd, the extension is not checked with IsNumberValid, only for null.
        /// </summary>
        public bool SetDndOnDefaultExtension(bool DND)
        {
            if (this.GlobalProperty.SelectedContact != null && this.GlobalProperty.SelectedContact.DefaultExtension != null && this.GlobalProperty.SelectedContact.DefaultExtension.Extension != null)
            {
                string extension = this.GlobalProperty.SelectedContact.DefaultExtension.Extension;
                return this.AsteriskServiceHandler.SetDND(extension, DND);
            }
            return false;
        }

        public bool SetPauseOnDefaultExtension(bool pause)
        {
            // Skips the request when Pause already equals the wanted state, so false here can mean
            // "no change needed" as well as failure.
            if (this.GlobalProperty.SelectedContact != null && this.GlobalProperty.SelectedContact.DefaultExtension != null && this.GlobalProperty.SelectedContact.DefaultExtension.Extension != null && this.GlobalProperty.SelectedContact.DefaultExtension.Pause != pause)
            {
                string extension = this.GlobalProperty.SelectedContact.DefaultExtension.Extension;
                return this.AsteriskServiceHandler.SetPause(extension, pause);
            }
            return false;
        }

        /// <summary>
        /// An empty channel is refused even on the Direct path, which ignores the channel and hangs
        /// up by IP. Alternative mode expects a selected contact with a default extension, and
        /// Direct expects a command center. Outside alternative mode the channel goes straight to
        /// Asterisk.
        /// </summary>
        public bool HangUpCall(string channel)
        {
            if (string.IsNullOrEmpty(channel))
            {
                return false;
            }

            if (this.GlobalProperty.AlternativePhoneControl)
            {
                switch (this.GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod)
                {
                    case ConnectionMethod.Direct:
                        return this.GlobalProperty.CommandCenter.HangUpCall(GetIpFromSelectedContact(this.GlobalProperty.SelectedContact.DefaultExtension));
                    case ConnectionMethod.WhenAvailable:
                    case ConnectionMethod.Overwrite:
                        return this.AsteriskServiceHandler.HangupCall(channel, this.GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod);
                    case ConnectionMethod.Ask:
                        break;
                }
            }
            else
                return this.AsteriskServiceHandler.HangupCall(channel);
            return false;
        }

        /// <summary>
        /// Answers only while the default extension is Alerting, and only through the command
        /// center; the headset flag tells the phone how to answer.
        /// </summary>
        public bool AnswerCall()
        {
            if (this.GlobalProperty.SelectedContact != null && this.GlobalProperty.SelectedContact.DefaultExtension != null)
            {
                IPhoneItem defaultExtesion = this.GlobalProperty.SelectedContact.DefaultExtension;
                if (defaultExtesion.CallStatus == EnumCallStatus.Alerting)
                {
                    string ip = GetIpFromSelectedContact(defaultExtesion);
                    if (!string.IsNullOrEmpty(ip) && this.GlobalProperty.CommandCenter != null)
                    {
                        return this.GlobalProperty.CommandCenter.AnswerCall(ip, this.IsUsingHeadset());
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Validates the extension but, unlike SetPauseOnDefaultExtension, does not compare it with
        /// the current pause state.
        /// </summary>
        public bool SetPause(bool pause, IPhoneItem phone)
        {
            if (phone != null && this.IsNumberValid(phone.Extension))
                return this.AsteriskServiceHandler.SetPause(phone.Extension, pause);
            return false;
        }




        #endregion

        #region Channels

        /// <summary>
        /// In alternative mode bridging is done by completing the attended transfer with the item's
        /// extension, which may be null. Otherwise the item must have exactly two talk items, and
        /// their OtherChannels are joined; any other count gives false.
        /// </summary>
        public bool BridgeChannels(IPhoneItem phoneItem)
        {

            if (this.GlobalProperty.AlternativePhoneControl)
            {
                return CompleteTransfer(phoneItem?.Extension);
            }
            else
            {
                if (phoneItem != null && phoneItem.TalkItems.Count() == 2)
                {
                    ITalkItem talkItem1 = phoneItem.TalkItems.First();
                    ITalkItem talkItem2 = phoneItem.TalkItems.Last();

                    if (!string.IsNullOrEmpty(talkItem1.OtherChannel) && !string.IsNullOrEmpty(talkItem2.OtherChannel))
                        return BridgeChannels(talkItem1.OtherChannel, talkItem2.OtherChannel);
                }
                return false;
            }

        }

        /// <summary>
        /// Exceptions from the handler are logged and turned into false.
        /// </summary>
        bool BridgeChannels(string channel1, string channel2)
        {
            try
            {
                return this.AsteriskServiceHandler.BridgeChannels(channel1, channel2);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "BridgeChannels(string channel1, string channel2)");
            }

            return false;
        }

        /// <summary>
        /// This and the pass-throughs below do no validation; arguments and results go straight to
        /// and from the Asterisk handler.
        /// </summary>
        public bool SetCallForward(string extension, string callForwardExtension)
        {
            return this.AsteriskServiceHandler.SetCallForward(extension, callForwardExtension);
        }

        public bool RemoveCallForward(string extension)
        {
            return this.AsteriskServiceHandler.RemoveCallForward(extension);
        }

        public bool SetDualCall(string extension, string dualExtension)
        {
            return this.AsteriskServiceHandler.SetDualCall(extension, dualExtension);
        }

        public bool RemoveDualCall(string extension)
        {
            return this.AsteriskServiceHandler.RemoveDualCall(extension);
        }

        public bool SetNOC(string extension, bool noc)
        {
            return this.AsteriskServiceHandler.SetNOC(extension, noc);
        }

        public bool TakeCallByAutoAnswer(string channel, string extension, bool autoAnswer)
        {
            return this.AsteriskServiceHandler.TakeCallByAutoAnswer(channel, extension, autoAnswer);
        }

        public bool TakeCall(string channel, string extension)
        {
            return this.AsteriskServiceHandler.TakeCall(channel, extension);
        }

        /// <summary>
        /// Forwards a phone-action log entry to the Asterisk handler; nothing is returned.
        /// </summary>
        public void ActionOverPhoneLogs(int companyID, string action, string from, string to, string fromDescription, string toDescription)
        {
            this.AsteriskServiceHandler.LogActionOverPhone(companyID, action, from, to, fromDescription, toDescription);
        }
        #endregion

        #region Queues
        /// <summary>
        /// Priority must lie in 0..99 inclusive; values outside throw instead of returning false,
        /// unlike most methods here.
        /// </summary>
        public bool AddMemberToQueue(string queueNumber, string extension, int priority)
        {
            if (priority < 0 || priority > 99)
            {
                throw new ArgumentOutOfRangeException("Priority should be between 0 and 99");
            }
            return this.AsteriskServiceHandler.AddMemberToQueue(queueNumber, extension, priority);

        }
        /// <summary>
        /// Position has the same 0..99 inclusive range and throws the same exception type.
        /// </summary>
        public bool AddMemberToLinearQueue(string queueNumber, string extension, int position)
        {
            if (position < 0 || position > 99)
            {
                throw new ArgumentOutOfRangeException("Priority should be between 0 and 99");
            }
            return this.AsteriskServiceHandler.AddMemberToLinearQueue(queueNumber, extension, position);
        }

        public bool RemoveMemberFromQueue(IQueueAgent queueAgent)
        {
            if (queueAgent == null)
                return false;
            // The member is identified by its queue's Name and its Iface; a null agent gives
            // false, but a null Queue is not checked.
            return this.AsteriskServiceHandler.RemoveMemberFromQueue(queueAgent.Queue.Name, queueAgent.Iface);
        }



        #endregion

        #region Attended Transfers

        /// <summary>
        /// Alternative mode ignores number and identifies the caller by IP (Direct) or by the
        /// mobile-or-extension number; backend mode passes number to Asterisk. With both flags off
        /// the result is false.
        /// </summary>
        public bool CancelAttendedTransfer(string number)
        {
            if (this.GlobalProperty.AlternativePhoneControl)
            {
                if (this.GlobalProperty.SelectedContact != null && this.GlobalProperty.SelectedContact.DefaultExtension != null
                    && this.GlobalProperty.SelectedContact.DefaultExtension.TalkItems != null)
                {
                    switch (this.GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod)
                    {
                        case ConnectionMethod.Direct:
                            if (this.GlobalProperty.CommandCenter != null)
                            {
                                return this.GlobalProperty.CommandCenter.CancelAttendedTransfer(this.GetIpFromSelectedContact(this.GlobalProperty.SelectedContact.DefaultExtension));
                            }
                            break;

                        case ConnectionMethod.WhenAvailable:
                        case ConnectionMethod.Overwrite:
                            return this.AsteriskServiceHandler.CancelAttendedTransferCall(GatherProperExtension(), this.GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod);
                        case ConnectionMethod.Ask:
                            break;
                    }
                }
            }
            else if (this.GlobalProperty.HandleAllTransfersOnBackend)
            {
                return this.AsteriskServiceHandler.CancelAttendedTransferCall(number);
            }

            return false;
        }

        /// <summary>
        /// Mirrors CancelAttendedTransfer: extension is used only in backend mode, and alternative
        /// mode works from the selected contact's default extension.
        /// </summary>
        public bool CompleteTransfer(string extension)
        {
            if (this.GlobalProperty.AlternativePhoneControl)
            {
                if (this.GlobalProperty.SelectedContact != null && this.GlobalProperty.SelectedContact.DefaultExtension != null
                    && this.GlobalProperty.SelectedContact.DefaultExtension.TalkItems != null)

                {
                    switch (this.GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod)
                    {
                        case ConnectionMethod.Direct:
                            if (this.GlobalProperty.CommandCenter != null)
                            {
                                return this.GlobalProperty.CommandCenter.CompleteAttendedTransfer(this.GetIpFromSelectedContact(this.GlobalProperty.SelectedContact.DefaultExtension));
                            }

                            break;
                        case ConnectionMethod.WhenAvailable:
                        case ConnectionMethod.Overwrite:
                            return this.AsteriskServiceHandler.CompleteAttendedTransferCall(GatherProperExtension(), this.GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod);
                        case ConnectionMethod.Ask:
                            break;
                    }
                }
            }
            else if (this.GlobalProperty.HandleAllTransfersOnBackend)
            {
                return this.AsteriskServiceHandler.CompleteAttendedTransferCall(extension);
            }

            return false;
        }

        /// <summary>
        /// Gives the mobile number for mobile extensions and the extension otherwise. It needs a
        /// selected contact with a default extension; its callers check both first.
        /// </summary>
        string GatherProperExtension()
        {
            IPhoneItem defaultExtention = this.GlobalProperty.SelectedContact.DefaultExtension;
            if (defaultExtention.IsMobile)
                return defaultExtention.Mobile;
            return defaultExtention.Extension;
        }

        #endregion

        #region Send Mail
        /// <summary>
        /// Opens mail to the address with no subject or body; an empty address gives false without
        /// touching the context.
        /// </summary>
        public bool SendMail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }

            return this.GlobalProperty.CurrentContext.SendMailLocal(email, null, null);
        }

        public bool SendMail(IPhoneItem phoneItem)
        {
            if (phoneItem == null)
            {
                return false;
            }

            return this.SendMail(phoneItem.Email);
        }

        /// <summary>
        /// Fills a template and mails it to the item's address. If the selected contact's default
        /// extension has a talk item, the call data fills the tags; otherwise only the time and the
        /// SMS/email tags are replaced. The call data comes from the selected contact, not from
        /// phoneItem.
        /// </summary>
        public bool SendMail(IPhoneItem phoneItem, MessageTemplate messageTemplate)
        {
            if (!(phoneItem != null && messageTemplate != null) || string.IsNullOrWhiteSpace(phoneItem.Email))
                return false;

            string mail = phoneItem.Email;

            string subject = "";
            string body = "";

            ITalkItem talkItem = null;

            if (this.GlobalProperty.SelectedContact != null && this.GlobalProperty.SelectedContact.DefaultExtension != null && this.GlobalProperty.SelectedContact.DefaultExtension.TalkItems != null)
            {
                talkItem = this.GlobalProperty.SelectedContact.DefaultExtension.TalkItems.FirstOrDefault();
            }
            if (talkItem != null)
            {
                // Tags get the other party's number and name, this side's number and the current
                // local time; the SMS/email tag pass is not applied on this branch.
                body = this.GlobalProperty.ReplaceTags(messageTemplate.Text, talkItem.OtherNumber, talkItem.OtherName, talkItem.Number, DateTime.Now.ToLocalTime());
                subject = this.GlobalProperty.ReplaceTags(messageTemplate.Subject, talkItem.OtherNumber, talkItem.OtherName, talkItem.Number, DateTime.Now.ToLocalTime());
            }
            else
            {
                // With no active call there is no call data, so only time tags and then the
                // general SMS/email tags are replaced.
                body = this.GlobalProperty.ReplaceTags(messageTemplate.Text, DateTime.Now.ToLocalTime());
                body = this.GlobalProperty.ReplaceTagsForSMSandEmail(body);
                subject = this.GlobalProperty.ReplaceTags(messageTemplate.Subject, DateTime.Now.ToLocalTime());
                subject = this.GlobalProperty.ReplaceTagsForSMSandEmail(subject);
            }

            return this.GlobalProperty.CurrentContext.SendMailLocal(mail, subject, body);
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Returns false when there is no employee setting or its Headset value is null; a missing
        /// context or settings throws.
        /// </summary>
        bool IsUsingHeadset()
        {
            return this.GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting != null ? this.GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.Headset.GetValueOrDefault() : false;
        }

        /// <summary>
        /// Stores the number both in the global property and in the company settings. An exception,
        /// such as from missing settings, is logged so that a redial failure never stops the call.
        /// </summary>
        void SetRedial(string number)
        {
            try
            {
                this.GlobalProperty.RedialNumber = number;
                this.GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Redial = number;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SetRedial(string number)");
            }
        }

        /// <summary>
        /// Asks Asterisk for the extension's IP only when the company ID is non-zero; with LockIP
        /// on, the company's fixed IP always overrides it. Example: company ID 0 and LockIP off
        /// gives null, which callers treat as no IP.
        /// </summary>
        string GetIpFromSelectedContact(IPhoneItem phoneItem)
        {
            string ip = null;
            int companyId = this.GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.CompanyID.GetValueOrDefault();
            if (companyId != 0)
            {
                ip = this.AsteriskServiceHandler.GetExtensionIP(companyId, phoneItem.Extension);
            }

            if (this.GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.LockIP.GetValueOrDefault())
                ip = this.GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.IP;

            return ip;
        }

        /// <summary>
        /// Blank input gives null; otherwise only plain spaces are removed, and the result is not
        /// validated.
        /// </summary>
        private string CheckNumber(string number)
        {
            if (String.IsNullOrWhiteSpace(number)) return null;

            try
            {
                number = number.Replace(" ", "");
            }
            catch (Exception e)
            {
                Logger.LogError(e, "CheckNumber(string number)");
            }
            return number;
        }

        /// <summary>
        /// Removes outer whitespace, inner spaces, non-breaking spaces, hyphens and parentheses, so
        /// " (12) 34-56 " becomes "123456". Dots or slashes stay and make IsNumberValid fail.
        /// </summary>
        public string TrimAndRemoveSpaces(string text)
        {
            if (text == null) return null;

            string temp = text.Trim();
            temp = temp.Replace(" ", "");

            temp = temp.Replace("\u00A0", ""); //nbsp
            temp = temp.Replace("-", "");
            temp = temp.Replace("(", "");
            temp = temp.Replace(")", "");

            return temp;
        }

        /// <summary>
        /// Allows only digits, '*', '#' and '+', anywhere in the string, so "*21#" and "1+2" pass
        /// while "12 34", "" and null fail. char.IsDigit also accepts non-ASCII decimal digits.
        /// </summary>
        public bool IsNumberValid(string number)
        {
            return (!string.IsNullOrWhiteSpace(number) && number.All(c => c == '*' || c == '#' || c == '+' || char.IsDigit(c)));
        }

        #endregion
        #endregion

    }
}

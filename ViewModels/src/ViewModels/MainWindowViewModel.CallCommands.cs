/*
 * Call-handling commands of the main window view model: transfer, mail, hold, DND, state changes,
 * call forward, dual call, NOC, hang up, answer and taking a ringing call. Each command is created
 * on first get and kept in a field. Its execute delegate runs the matching method through
 * RelayCommandHelper.RunMethodAsync, and its CanExecute asks RelayCommandHelper.GetCanExecuteBool.
 * The methods turn the parameter into a number, channel or line index and call GlobalPhoneControl.
 * Hold and hang up first send the line index to the softphone in a SoftphoneMessage. User input
 * and errors go through MessageHandler dialogs, and the methods with try blocks log their
 * exceptions instead of passing them on.
 */
using BackendService.Contracts;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Microsoft.Win32;
using Models;
using Models.Tree.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System.Windows;
using ViewModels.Handlers;
using ViewModels.Messages;
using Application = System.Windows.Application;
using Timer = System.Timers.Timer;

namespace ViewModels
{
    public partial class MainWindowViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// The parameter is a phone; the transfer goes to its mobile number for a mobile phone,
        /// else to its extension.
        /// </summary>
        public RelayCommand<IPhoneItem> TransferCallCommand
        {
            get
            {
                // Created only on the first get; later gets return the same instance, so every
                // binding shares one command.
                if (_tranferCallCommand == null)
                {
                    _tranferCallCommand = new RelayCommand<IPhoneItem>(async (phone) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => TransferCallCommand, _tranferCallCommand, () => TransferCall(phone), 5);
                    }, (phone) => RelayCommandHelper.GetCanExecuteBool(() => TransferCallCommand));
                }
                return _tranferCallCommand;
            }
        }
        private void TransferCall(IPhoneItem phone)
        {
            try
            {
                // A null phone is logged and nothing is transferred.
                if (phone == null)
                    Logger.LogError(new NullReferenceException($"TranferCall parameters are both null"));
                else
                {
                    var number = phone.IsMobile ? phone.Mobile : phone.Extension;
                    TransferCall(number);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "TransferCall(IPhoneItem phone)");
            }
        }

        /// <summary>
        /// The parameter is a typed number rather than a phone.
        /// </summary>
        public RelayCommand<string> TransferNumberCommand
        {
            get
            {
                if (_transferNumberCommand == null)
                {
                    _transferNumberCommand = new RelayCommand<string>(async (number) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => TransferNumberCommand, _transferNumberCommand, () => TransferCall(number), 5);
                    }, (phone) => RelayCommandHelper.GetCanExecuteBool(() => TransferNumberCommand));
                }
                return _transferNumberCommand;
            }
        }
        private void TransferCall(string number)
        {
            try
            {
                if (number == null)
                    Logger.LogError(new NullReferenceException($"TranferCall parameters are both null"));
                else
                {
                    // Spaces are removed everywhere, not just trimmed: " 12 34 " becomes "1234".
                    number = number.Trim().Replace(" ", "");
                    // When the transfer fails, an error dialog names the number and the search
                    // text stays as it was.
                    if (!GlobalPhoneControl.TransferCall(number))
                    {
                        MessageHandler.ShowErrorMessage("Error", "You can't transfer to: " + number);
                        return;
                    }
                    // After a successful transfer the search box is cleared unless
                    // KeepSearchOnCall is true; an unset value counts as false.
                    if (!Settings.EmployeeSetting.KeepSearchOnCall.GetValueOrDefault())
                        GlobalProperty.SearchTxt = string.Empty;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "TransferCall(string number)");
            }
        }

        /// <summary>
        /// The phone goes straight to GlobalPhoneControl.SendMail.
        /// </summary>
        public RelayCommand<IPhoneItem> SendMailCommand
        {
            get
            {
                if (_sendMailCommand == null)
                {
                    _sendMailCommand = new RelayCommand<IPhoneItem>(async (phone) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => SendMailCommand, _sendMailCommand, () => GlobalPhoneControl.SendMail(phone), 30);
                    }, (phone) => RelayCommandHelper.GetCanExecuteBool(() => SendMailCommand));
                }
                return _sendMailCommand;
            }
        }

        /// <summary>
        /// The parameter carries both the phone and the mail template.
        /// </summary>
        public RelayCommand<Models.State.MailPhoneParameter> SendMailCommandTemplate
        {
            get
            {
                if (_sendMailCommandTemplate == null)
                {
                    _sendMailCommandTemplate = new RelayCommand<Models.State.MailPhoneParameter>(async (phone) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => SendMailCommandTemplate, _sendMailCommandTemplate, () => SendMailTemplate(phone), 30);
                    }, (phone) => RelayCommandHelper.GetCanExecuteBool(() => SendMailCommandTemplate));
                }
                return _sendMailCommandTemplate;
            }
        }
        private void SendMailTemplate(Models.State.MailPhoneParameter values)
        {
            GlobalPhoneControl.SendMail(values.Phone, values.Template);
        }
        public RelayCommand<ITalkItem> HoldCallCommand
        {
            get
            {
                if (_holdCallCommand == null)
                {
                    _holdCallCommand = new RelayCommand<ITalkItem>(async (talkItem) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => HoldCallCommand, _holdCallCommand, () => HoldCall(talkItem), 5);
                    }, (talkItem) => RelayCommandHelper.GetCanExecuteBool(() => HoldCallCommand));
                }
                return _holdCallCommand;
            }
        }
        /// <summary>
        /// The talk item's position among its parent's talk items is sent as the softphone line
        /// before holding. For example, the second line gives 1; an item not in the list gives -1.
        /// </summary>
        private void HoldCall(ITalkItem talkItem)
        {
            var number = talkItem.Parent.TalkItems.ToList().IndexOf(talkItem);
            Messenger.Default.Send(new SoftphoneMessage { lastPhoneline = number,  });
            GlobalPhoneControl.HoldCall();

        }
        public RelayCommand<IPhoneItem> DndCommand
        {
            get
            {
                if (_dndCommand == null)
                {
                    _dndCommand = new RelayCommand<IPhoneItem>(async (phoneItem) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => DndCommand, _dndCommand, () => SetDND(phoneItem), 5);
                    }, (phoneItem) => RelayCommandHelper.GetCanExecuteBool(() => DndCommand));
                }
                return _dndCommand;
            }
        }
        private void SetDND(IPhoneItem phoneItem)
        {
            // Toggles DND: the phone's current value is read and the opposite is set.
            var dnd = phoneItem.Dnd;
            GlobalPhoneControl.SetDnd(!dnd, phoneItem);
        }
        /// <summary>
        /// PropertyChanged is raised only when a different value is assigned.
        /// </summary>
        public IContactNode SelectedEmployeeElement
        {
            get
            {
                return _selectedEmployeeElement;
            }
            set
            {
                if (_selectedEmployeeElement != value)
                {
                    _selectedEmployeeElement = value;
                    RaisePropertyChanged(() => SelectedEmployeeElement);
                }
            }
        }
        public RelayCommand<IContactNode> OpenChangeStateWindowCommand
        {
            get
            {
                if (_openChangeStateWindowCommand == null)
                {
                    _openChangeStateWindowCommand = new RelayCommand<IContactNode>(async (contact) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => OpenChangeStateWindowCommand, _openChangeStateWindowCommand, () => OpenChangeStateWindow(contact), 30);
                    }, (contact) => RelayCommandHelper.GetCanExecuteBool(() => OpenChangeStateWindowCommand));
                }
                return _openChangeStateWindowCommand;
            }
        }
        /// <summary>
        /// The view sets this action. When it is null, the command does nothing.
        /// </summary>
        public Action<IContactNode> OpenChangeStateWindowAction { get; set; }

        public void OpenChangeStateWindow(IContactNode contact)
        {
            OpenChangeStateWindowAction?.Invoke(contact);
        }
        public RelayCommand<object> ChangeContactsStateCommand
        {
            get
            {
                if (_changeContactsStateCommand == null)
                {
                    _changeContactsStateCommand = new RelayCommand<object>(async (state) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => ChangeContactsStateCommand, _changeContactsStateCommand, () => ChangeContactsState(state), 5);
                    }, (talkItem) => RelayCommandHelper.GetCanExecuteBool(() => ChangeContactsStateCommand));
                }
                return _changeContactsStateCommand;
            }
        }
        /// <summary>
        /// An EmployeeState changes the selected contact's state; a ParameterChangeState changes
        /// the state of the employee it names; any other value is ignored.
        /// </summary>
        public void ChangeContactsState(object value)
        {
            if (value is EmployeeState)
            {
                // The cast picks the EmployeeState overload below, so this is not a recursive
                // call.
                ChangeContactsState((EmployeeState)value);
            }
            else if (value is Models.State.ParameterChangeState change)
            {
                GlobalProperty.CurrentContext.CommunicatorHandler.SetEmployeeState(change.Employee.ID, change.NewState.ID);
            }
        }
        public RelayCommand<EmployeeState> ChangeSelectedStateCommand
        {
            get
            {
                if (_changeSelectedStateCommand == null)
                {
                    _changeSelectedStateCommand = new RelayCommand<EmployeeState>(async (state) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => ChangeSelectedStateCommand, _changeSelectedStateCommand, () => ChangeContactsState(state), 5);
                    }, (state) => RelayCommandHelper.GetCanExecuteBool(() => ChangeSelectedStateCommand));
                }
                return _changeSelectedStateCommand;
            }
        }

        /// <summary>
        /// With no selected contact, nothing changes.
        /// </summary>
        public void ChangeContactsState(EmployeeState value)
        {
            if (GlobalProperty.SelectedContact != null)
            {
                var contact = GlobalProperty.SelectedContact;
                GlobalProperty.CurrentContext.CommunicatorHandler.SetEmployeeState(contact.ID, value.ID);
            }

        }
        public RelayCommand<IPhoneItem> CallForwardCommand
        {
            get
            {
                if (_callForwardCommand == null)
                {
                    _callForwardCommand = new RelayCommand<IPhoneItem>(async (phoneItem) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => CallForwardCommand, _callForwardCommand, () => CallForward(phoneItem), 10);
                    }, (phoneItem) => RelayCommandHelper.GetCanExecuteBool(() => CallForwardCommand));
                }
                return _callForwardCommand;
            }
        }
        /// <summary>
        /// A toggle: a phone that already forwards (Cfw set) has the forward removed; otherwise the
        /// user is asked for a number.
        /// </summary>
        private void CallForward(IPhoneItem phone)
        {
            try
            {
                var company = GlobalProperty.CurrentCompany;
                if (!string.IsNullOrEmpty(phone.Cfw))
                {
                    GlobalPhoneControl.RemoveCallForward(phone.Extension);
                }
                else
                {
                    // A null result means the box was cancelled.
                    var result = MessageHandler.ShowInputBox("Call forward", "Phone number", "");
                    if (result == null)
                        return;
                    result = TrimAndRemoveSpaces(result);
                    // Validity is checked before emptiness, so an empty result that passes the
                    // check returns without a message.
                    if (GlobalPhoneControl.IsNumberValid(result))
                    {
                        if (!string.IsNullOrEmpty(result))
                        {
                            // Forwarding to the phone's own extension or any of its DDI numbers is
                            // refused. For example, extension 201 cannot forward to "201".
                            if(phone.Extension == result || phone.DDINumbers.Any(d=> d == result) )
                                MessageHandler.ShowErrorMessage("Call forward not allowed", "You cannot set callforward to the same as the phone's number");
                            else
                                GlobalPhoneControl.SetCallForward(phone.Extension, result);
                           
                        }
                        else
                            return;
                    }
                    else
                    {
                        MessageHandler.ShowErrorMessage("Error", "Is not a valid number.");
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "CallForward(IPhoneItem contact)");
            }
        }

        public RelayCommand<IPhoneItem> DuoCallCommand
        {
            get
            {
                if (_duoCallCommand == null)
                {
                    _duoCallCommand = new RelayCommand<IPhoneItem>(async (phoneItem) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => DuoCallCommand, _duoCallCommand, () => DuoCall(phoneItem), 30);
                    }, (phoneItem) => RelayCommandHelper.GetCanExecuteBool(() => DuoCallCommand));
                }
                return _duoCallCommand;
            }
        }
        /// <summary>
        /// Same toggle as call forward, using Duo: an active dual call is removed, else a number is
        /// asked for and set. There is no own-number check here.
        /// </summary>
        private void DuoCall(IPhoneItem phone)
        {
            try
            {
                var company = GlobalProperty.CurrentCompany;
                if (!string.IsNullOrEmpty(phone.Duo))
                {
                    GlobalPhoneControl.RemoveDualCall(phone.Extension);
                }
                else
                {
                    var result = MessageHandler.ShowInputBox("Dual call", "Phone number", "");
                    if (result == null)
                        return;
                    result = TrimAndRemoveSpaces(result);
                    if (GlobalPhoneControl.IsNumberValid(result))
                    {
                        if (!string.IsNullOrEmpty(result))
                        {
                            GlobalPhoneControl.SetDualCall(phone.Extension, result);
                        }
                        else
                            return;
                    }
                    else
                    {
                        MessageHandler.ShowErrorMessage("Error", "Is not a valid number.");
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "DuoCallAsync(IPhoneItem phone)");
            }
        }

        public RelayCommand<IPhoneItem> NocCommand
        {
            get
            {
                if (_nocCommand == null)
                {
                    _nocCommand = new RelayCommand<IPhoneItem>(async (phoneItem) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => NocCommand, _nocCommand, () => NocAsync(phoneItem), 30);
                    }, (phoneItem) => RelayCommandHelper.GetCanExecuteBool(() => NocCommand));
                }
                return _nocCommand;
            }
        }
        /// <summary>
        /// Toggles NOC on the phone's extension from the phone's current NOC flag.
        /// </summary>
        private void NocAsync(IPhoneItem phone)
        {
            try
            {
                if (phone.NOC)
                {
                    GlobalPhoneControl.SetNOC(phone.Extension, false);
                }
                else
                {
                    GlobalPhoneControl.SetNOC(phone.Extension, true);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "NocAsync(IPhoneItem phone)");
            }
        }

        public RelayCommand<ITalkItem> HangupCommand
        {
            get
            {
                if (_hangupCommand == null)
                {
                    _hangupCommand = new RelayCommand<ITalkItem>(async (talkItem) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => HangupCommand, HangupCommand, () => HangupAsync(talkItem), 5);
                    }, (talkItem) => RelayCommandHelper.GetCanExecuteBool(() => HangupCommand));
                }
                return _hangupCommand;
            }
        }
        private void HangupAsync(ITalkItem talkItem)
        {
            try
            {
                var company = GlobalProperty.CurrentCompany;
                // The line index goes to the softphone before hanging up, as in hold.
                var lineIndex = talkItem.Parent.TalkItems.ToList().IndexOf(talkItem);
                Messenger.Default.Send(new SoftphoneMessage { lastPhoneline = lineIndex,  });
                // With exactly two talk items, when transfers run on the backend or alternative
                // phone control is on, hang up cancels the attended transfer on the parent's
                // number (mobile or extension) instead of hanging up a channel.
                if (talkItem.Parent.TalkItems.Count() == 2 && (GlobalProperty.HandleAllTransfersOnBackend || GlobalProperty.AlternativePhoneControl) )
                {
                    if (talkItem.Parent.IsMobile)
                    {
                        GlobalPhoneControl.CancelAttendedTransfer(talkItem.Parent.Mobile);
                        return;
                    }
                    else
                    {
                        GlobalPhoneControl.CancelAttendedTransfer(talkItem.Parent.Extension);
                        return;
                    }
                }
                else
                {
                    // Otherwise only this talk item's channel is hung up.
                    GlobalPhoneControl.HangUpCall(talkItem.Channel);
                }

            }
            catch (Exception e)
            {
                Logger.LogError(e, "HangupAsync(ITalkItem talkItem)");
            }

        }

        public RelayCommand<ITalkItem> AnswerCallCommand
        {
            get
            {
                if (_answerCallCommand == null)
                {
                    _answerCallCommand = new RelayCommand<ITalkItem>(async (talkItem) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => AnswerCallCommand, AnswerCallCommand, () => AnswerCallAsync(talkItem), 5);
                    }, (talkItem) => RelayCommandHelper.GetCanExecuteBool(() => AnswerCallCommand));
                }
                return _answerCallCommand;
            }
        }
        /// <summary>
        /// Answers through GlobalPhoneControl without using the talk item.
        /// </summary>
        private void AnswerCallAsync(ITalkItem talkItem)
        {
            GlobalPhoneControl.AnswerCall();
        }

        public RelayCommand<ITalkItem> TakeRingingCallCommand
        {
            get
            {
                if (_takeRingingCallCommand == null)
                {
                    _takeRingingCallCommand = new RelayCommand<ITalkItem>(async (talkItem) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => TakeRingingCallCommand, _takeRingingCallCommand, ()=> TakeRingingCallAsync(talkItem), 10);
                    }, (talkItem) => RelayCommandHelper.GetCanExecuteBool(() => TakeRingingCallCommand));
                }
                return _takeRingingCallCommand;
            }
        }
        /// <summary>
        /// Takes the ringing call to the selected contact's default extension. An unset auto-answer
        /// setting counts as false.
        /// </summary>
        private void TakeRingingCallAsync(ITalkItem talkItem)
        {
            try
            {
                var currentemployee = GlobalProperty.SelectedContact;
                // With no selected contact or no default extension, nothing happens and no message
                // is shown.
                if (currentemployee != null && currentemployee.DefaultExtension != null)
                {
                    if (!currentemployee.DefaultExtension.Dnd)
                    {
                        var currentextension = currentemployee.DefaultExtension.Extension;
                        var currentextensionname = currentemployee.DefaultExtension.Name;
                        // A talk item with no other channel cannot be taken, so nothing happens.
                        if (talkItem.OtherChannel != null)
                        {
                            GlobalPhoneControl.TakeCallByAutoAnswer(talkItem.OtherChannel, currentextension, GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.AutoAnswer.GetValueOrDefault());
                        }
                    }
                    else
                    {
                        // A default extension in DND cannot take the call, so the user is told
                        // instead.
                        MessageHandler.ShowInformationMessage("Information", "Your phone is DND, it's not possible to take the call.");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "TakeRingingCallAsync(ITalkItem talkItem)");
            }           
        }

        /// <summary>
        /// The parameter here is a contact node, passed to TryTakeRingingCallAsync.
        /// </summary>
        public RelayCommand<IContactNode> TryTakeRingingCallCommand
        {
            get
            {
                if (_tryTakeRingingCallCommand == null)
                {
                    _tryTakeRingingCallCommand = new RelayCommand<IContactNode>(async (Item) =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => TryTakeRingingCallCommand, _tryTakeRingingCallCommand, () => TryTakeRingingCallAsync(Item), 10);
                    }, (Item) => RelayCommandHelper.GetCanExecuteBool(() => TryTakeRingingCallCommand));
                }
                return _tryTakeRingingCallCommand;
            }
        }
    }
}

/*
 * Adds to the main window view model the commands behind phone-related menu actions: taking a
 * ringing call, opening call history, joining and leaving queues, pausing a phone, bridging or
 * completing a transfer, choosing the default phone, showing calendars, running a program for the
 * current call, creating groups, saving a caller into a "My Contacts" group and ticking every SMS
 * recipient. Most commands are built lazily in their getter and send execution through
 * RelayCommandHelper.RunMethodAsync and availability through RelayCommandHelper.GetCanExecuteBool,
 * each passing a getter for the command itself. The work reads and writes shared state on
 * GlobalProperty, such as the selected contact, selected group and current context, and acts
 * through GlobalPhoneControl, MessageHandler and the messenger. Views the view model cannot open
 * itself are reached through Action properties that other code must assign before use.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using RunProgram = Models.RunProgram;
using Models.Settings;
using Models.Tree.Abstract;
using Models.Tree.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ViewModels.Messages;
using ViewModels.Handlers;
using Communicator.Services.DTO;
using Models.Tree.Peanut;
using Models.Tree.Peanut.Functions;
using ContactPhone = Models.ContactPhone;
using CallDirection = AsteriskService.Services.DTO.Events.CallDirection;

namespace ViewModels
{
    public partial class MainWindowViewModel: ViewModelBase
    {
        #region CallControlleer
        /// <summary>
        /// Answers a ringing call on another employee's phone from the selected contact's default
        /// extension. Nothing happens unless the node is an EmployeeElement and the selected
        /// contact has a default extension. If that extension is DND, the user gets an information
        /// message instead. The target talk item is found by extension when the employee has a
        /// default one. For example, default extension "201" picks the phone whose Extension is
        /// "201" and takes its first talk item. Otherwise it is the first talk item of the first
        /// phone in Alerting state.
        /// </summary>
        private void TryTakeRingingCallAsync(IContactNode node)
        {
            // Every exception, including one raised while the default extension is looked up, is
            // logged and not rethrown, so the command never fails toward the UI.
            try
            {

                EmployeeElement employee = node as EmployeeElement;
                if (employee != null)
                {
                    //Can take the ringing call it dnd is not checked on that employee. 
                    EmployeeElement selectedcontact = GlobalProperty.SelectedContact;
                    if (selectedcontact != null && selectedcontact.DefaultExtension != null)
                    {
                        if (!selectedcontact.DefaultExtension.Dnd)
                        {

                            var defaultExtension = "";
                            // With no cached default extension, the lookup goes to the
                            // communicator handler by employee ID and blocks on its result. An
                            // empty or whitespace answer switches the choice to the alerting-phone
                            // branch below.
                            if (employee.DefaultExtension == null)
                                defaultExtension = GlobalProperty.CurrentContext.CommunicatorHandler.GetDefaultExtensionAsync(employee.ID).Result;
                            else
                                defaultExtension = employee.DefaultExtension.Extension;

                            ITalkItem talkItem = null;
                            if (!string.IsNullOrWhiteSpace(defaultExtension))
                            {
                                talkItem = employee.Phones.FirstOrDefault(x => x.Extension == defaultExtension)?.TalkItems?.FirstOrDefault();
                            }
                            else
                            {
                                //get te first ringing phone for talkiem
                                talkItem = employee.Phones.FirstOrDefault(p => p.CallStatus == EnumCallStatus.Alerting)?.TalkItems?.FirstOrDefault();
                            }

                            // A missing talk item, whether no matching phone was found or it has
                            // no talk items, ends the method silently with no message.
                            if (talkItem != null)
                            {
                                // Only inbound calls can be taken. An outbound talk item leads to
                                // an error message and nothing is sent to the phone control.
                                if (talkItem.CallDirection == CallDirection.Inbound)
                                {
                                    string extensionName = selectedcontact.DefaultExtension.Extension;
                                    string extensionDisplayName = selectedcontact.DefaultExtension.Name;

                                    // The call is taken by its other channel and routed to the
                                    // selected contact's own default extension. The employee
                                    // setting AutoAnswer decides auto answer, and a null setting
                                    // counts as false.
                                    if (talkItem.OtherChannel != null)
                                        GlobalPhoneControl.TakeCallByAutoAnswer(talkItem.OtherChannel, extensionName, GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.AutoAnswer ?? false);
                                    else
                                    {
                                        MessageHandler.ShowErrorMessage("No default extension", "You don't have default extension");
                                    }
                                }
                                else
                                    MessageHandler.ShowErrorMessage("Wrong direction", "You are attempting to take an outgoingcall");
                            }
                        }
                        else
                            MessageHandler.ShowInformationMessage("Information", "Your phone is DND, it's not possible to take the call.");
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "TryTakeRingingCallAsync(ITalkItem talkItem)");
            }
        }

        #endregion callControlller


        /// <summary>
        /// Backing field for the lazily created command. It stays null until the getter is first
        /// read.
        /// </summary>
        RelayCommand<IPhoneItem> _openCallHistoryCommand;
        public RelayCommand<IPhoneItem> OpenCallHistoryCommand
        {
            get
            {
                if (_openCallHistoryCommand == null)
                {
                    _openCallHistoryCommand = new RelayCommand<IPhoneItem>(
                        async (IPhoneItem phone) =>
                        {
                            // The helper receives a getter for the public property, the field, the
                            // work to run and the number 30. The same pattern is repeated by the
                            // other helper-based commands below, each with its own field.
                            await RelayCommandHelper.RunMethodAsync<IPhoneItem, RelayCommand<IPhoneItem>>(() => OpenCallHistoryCommand, _openCallHistoryCommand, () => OpenCallHistory(phone), 30);
                        },
                        (IPhoneItem phone) =>
                        {
                            // Availability comes only from the helper's view of this command, so
                            // the phone argument does not affect whether the menu item is enabled.
                            return RelayCommandHelper.GetCanExecuteBool(() => OpenCallHistoryCommand);
                        });
                }
                return _openCallHistoryCommand;
            }
        }


        /// <summary>
        /// Must be assigned by the code that shows the call history. OpenCallHistory calls it
        /// without a null check.
        /// </summary>
        public Action NotifyOpenCallHistory { get; set; }
        /// <summary>
        /// Stores the phone in GlobalProperty.SelectedPhoneItem before the notification, so
        /// whatever handles the notification can read which phone to show. The order matters:
        /// swapping the two lines would let the handler see the previous phone.
        /// </summary>
        private void OpenCallHistory(IPhoneItem phone)
        {
            try
            {
                GlobalProperty.SelectedPhoneItem = phone;
                // If no handler is assigned, this throws and the catch below only logs it, so the
                // history simply does not open.
                NotifyOpenCallHistory.Invoke();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "OpenCallHistory(IPhoneItem phone)");
            }
        }

        RelayCommand<IPhoneItem> _addToQueueCommand;
        public RelayCommand<IPhoneItem> AddToQueueCommand
        {
            get
            {
                if (_addToQueueCommand == null)
                {
                    _addToQueueCommand = new RelayCommand<IPhoneItem>(
                        async (IPhoneItem phone) =>
                        {
                            await RelayCommandHelper.RunMethodAsync<IPhoneItem, RelayCommand<IPhoneItem>>(() => AddToQueueCommand, _addToQueueCommand, () => OpenAddMemberToQueueWindow(phone), 30);
                        },
                        (IPhoneItem phone) =>
                        {
                            return RelayCommandHelper.GetCanExecuteBool(() => AddToQueueCommand);
                        });
                }
                return _addToQueueCommand;
            }
        }

        /// <summary>
        /// Set from outside to open the add-to-queue window for a phone. Leaving it null makes the
        /// command a no-op.
        /// </summary>
        public Action<IPhoneItem> OpenAddMemberToQueueAction { get; set; }
        private void OpenAddMemberToQueueWindow(IPhoneItem phoneItem)
        {
            if (OpenAddMemberToQueueAction != null)
            {
                OpenAddMemberToQueueAction.Invoke(phoneItem);
            }
        }

        RelayCommand<IPhoneItem> _pausePhoneCommand;
        public RelayCommand<IPhoneItem> PausePhoneCommand
        {
            get
            {
                if (_pausePhoneCommand == null)
                {
                    _pausePhoneCommand = new RelayCommand<IPhoneItem>(
                        async (IPhoneItem phoneItem) =>
                        {
                            // This command passes 10 to the helper, where the other helper-based
                            // commands in this file pass 30.
                            await RelayCommandHelper.RunMethodAsync<IPhoneItem, RelayCommand<IPhoneItem>>(() => PausePhoneCommand, _pausePhoneCommand, () => PausePhoneAsync(phoneItem), 10);
                        },
                        (IPhoneItem phoneItem) =>
                        {
                            return RelayCommandHelper.GetCanExecuteBool(() => PausePhoneCommand);
                        });
                }
                return _pausePhoneCommand;
            }
        }
        /// <summary>
        /// Flips the phone's pause state by sending the opposite of its current Pause value. A
        /// paused phone is unpaused and an active one is paused. The method runs synchronously
        /// despite its name.
        /// </summary>
        private void PausePhoneAsync(IPhoneItem phone)
        {
            GlobalPhoneControl.SetPause(!phone.Pause, phone);
        }

        RelayCommand<IPhoneItem> _bridgeCallCommand;
        public RelayCommand<IPhoneItem> BridgeCallCommand
        {
            get
            {
                if (_bridgeCallCommand == null)
                {
                    _bridgeCallCommand = new RelayCommand<IPhoneItem>(
                        async (IPhoneItem phoneItem) =>
                        {
                            await RelayCommandHelper.RunMethodAsync<IPhoneItem, RelayCommand<IPhoneItem>>(() => BridgeCallCommand, _bridgeCallCommand, () => BridgeCall(phoneItem), 30);
                        },
                        (IPhoneItem phoneItem) =>
                        {
                            return RelayCommandHelper.GetCanExecuteBool(() => BridgeCallCommand);
                        });
                }
                return _bridgeCallCommand;
            }
        }
        /// <summary>
        /// Chooses how a consultation call is joined. When transfers are handled on the backend or
        /// alternative phone control is on, the transfer is completed toward the phone's number:
        /// the mobile number for mobile phones, otherwise the extension. In every other case the
        /// two channels are bridged using the phone item itself.
        /// </summary>
        private void BridgeCall(IPhoneItem phoneItem)
        {
            if (GlobalProperty.HandleAllTransfersOnBackend || GlobalProperty.AlternativePhoneControl)
            {
                if (phoneItem.IsMobile)
                    GlobalPhoneControl.CompleteTransfer(phoneItem.Mobile);
                else
                    GlobalPhoneControl.CompleteTransfer(phoneItem.Extension);
            }
            else
            {
                GlobalPhoneControl.BridgeChannels(phoneItem);
            }
        }

        RelayCommand<IPhoneItem> _setPhoneForCallCommand;
        public RelayCommand<IPhoneItem> SetPhoneForCallCommand
        {
            get
            {
                if (_setPhoneForCallCommand == null)
                {
                    _setPhoneForCallCommand = new RelayCommand<IPhoneItem>(
                            async (IPhoneItem phone) =>
                            {
                                await RelayCommandHelper.RunMethodAsync<IPhoneItem, RelayCommand<IPhoneItem>>(() => SetPhoneForCallCommand, _setPhoneForCallCommand, () => SetPhoneForCall(phone), 30);
                            },
                        (IPhoneItem phone) =>
                        {
                            // Unlike the other commands, availability also requires that the phone
                            // belongs to the selected contact, so only the user's own phones can
                            // be made the default.
                            return RelayCommandHelper.GetCanExecuteBool(() => SetPhoneForCallCommand) && SetPhoneForCallCanExecute(phone);
                        });
                }
                return _setPhoneForCallCommand;
            }
        }
        /// <summary>
        /// Returns false for null. It returns true only when the phone's ContactElements holds
        /// GlobalProperty.SelectedContact. When no contact is selected it returns true only if the
        /// collection contains a null entry.
        /// </summary>
        public bool SetPhoneForCallCanExecute(IPhoneItem phoneItem)
        {
            if (phoneItem == null)
                return false;

            else if (phoneItem.ContactElements.Contains(GlobalProperty.SelectedContact))
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Makes the phone the default for calls, then adjusts the company's knock-on flag to
        /// match. A mobile phone gets the memorized knock-on value back, and any other phone turns
        /// knock-on off. MessageHandler.SettingsChanged is then called so listeners see the new
        /// settings. A null phone does nothing.
        /// </summary>
        private void SetPhoneForCall(IPhoneItem phone)
        {
            if (phone != null)
            {
                GlobalProperty.SetDefaultPhoneItem(phone);
                // The knock-on change is skipped when the context, settings or current company is
                // missing, but the default phone is still set and settings change is still
                // signalled.
                if (GlobalProperty.CurrentContext?.CurrentSettings?.CurrentCompany != null)
                {
                    CompanySetting company = GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany;
                    company.KnockOnIsActive = phone.IsMobile ? company.KnockOnIsActiveMemorizedValue : false;

                }
                MessageHandler.SettingsChanged();
            }
        }

        RelayCommand<IPhoneItem> _calendarCommand;
        public RelayCommand<IPhoneItem> CalendarCommand
        {
            get
            {
                if (_calendarCommand == null)
                {
                    _calendarCommand = new RelayCommand<IPhoneItem>(
                        async (IPhoneItem phone) =>
                        {
                            await RelayCommandHelper.RunMethodAsync<IPhoneItem, RelayCommand<IPhoneItem>>(() => CalendarCommand, _calendarCommand, () => Calendar(phone), 30);
                        },
                        (IPhoneItem phone) =>
                        {
                            return RelayCommandHelper.GetCanExecuteBool(() => CalendarCommand);
                        });
                }
                return _calendarCommand;
            }
        }
        /// <summary>
        /// Sends the phone's calendars together with its name through the default messenger,
        /// wrapped in a new ObservableCollection. A phone without calendars sends nothing, so no
        /// receiver is triggered for an empty list.
        /// </summary>
        private void Calendar(IPhoneItem phone)
        {
            if (phone.Calendars.Any())
            {
                Messenger.Default.Send(new CalendarExtendedSetCalendarMessage(new ObservableCollection<ICalendarItem>(phone.Calendars), phone.Name));
            }
        }

        RelayCommand<IQueueAgent> _removeFromQueueCommand;
        public RelayCommand<IQueueAgent> RemoveFromQueueCommand
        {
            get
            {
                if (_removeFromQueueCommand == null)
                {
                    _removeFromQueueCommand = new RelayCommand<IQueueAgent>(
                        async (IQueueAgent queueAgent) =>
                        {
                            await RelayCommandHelper.RunMethodAsync<IQueueAgent, RelayCommand<IQueueAgent>>(() => RemoveFromQueueCommand, _removeFromQueueCommand, () => RemoveFromQueueAsync(queueAgent), 30);
                        },
                        (IQueueAgent queueAgent) =>
                        {
                            return RelayCommandHelper.GetCanExecuteBool(() => RemoveFromQueueCommand);
                        });
                }
                return _removeFromQueueCommand;
            }
        }


        /// <summary>
        /// Removes one queue membership. Users without the CanEditAllContacts right may only remove
        /// a phone that belongs to the selected contact. Otherwise they are warned and nothing is
        /// changed. Any exception is logged and swallowed.
        /// </summary>
        private void RemoveFromQueueAsync(IQueueAgent queueAgent)
        {
            try {
                if (!GlobalProperty.HaveAccess(Functions.CanEditAllContacts))
                {
                    if (GlobalProperty.SelectedContact != null && !GlobalProperty.SelectedContact.Phones.Contains(queueAgent.Phone))
                    {
                        MessageHandler.ShowExplamationMessage(StaticTranslations.Instance.Translate("Access level"), StaticTranslations.Instance.Translate("You do only have access to add and remove your own phone from queues"));
                        return;
                    }
                }

                GlobalPhoneControl.RemoveMemberFromQueue(queueAgent);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "RemoveFromQueueAsync(IQueueAgent queueAgent)");
            }
        }

        RelayCommand<IPhoneItem> _removeFromAllQueuesCommand;
        public RelayCommand<IPhoneItem> RemoveFromAllQueuesCommand
        {
            get
            {
                if (_removeFromAllQueuesCommand == null)
                {
                    _removeFromAllQueuesCommand = new RelayCommand<IPhoneItem>(
                        async (IPhoneItem phone) =>
                        {
                            await RelayCommandHelper.RunMethodAsync<IPhoneItem, RelayCommand<IPhoneItem>>(() => RemoveFromAllQueuesCommand, _removeFromAllQueuesCommand, () => RemoveFromAllQueues(phone), 30);
                        },
                        (IPhoneItem phone) =>
                        {
                            return RelayCommandHelper.GetCanExecuteBool(() => RemoveFromAllQueuesCommand);
                        });
                }
                return _removeFromAllQueuesCommand;
            }
        }

        /// <summary>
        /// Asks for confirmation first, then applies the same own-phone access rule as single
        /// removal, and only then removes every queue membership of the phone. Answering No ends
        /// the method before any check or change.
        /// </summary>
        private void RemoveFromAllQueues(IPhoneItem phone)
        {
            string tileText = StaticTranslations.Instance.Translate("Remove from queues");
            string messageText = StaticTranslations.Instance.Translate("Are you sure you want to remove this phone from all the queues?");
            bool isDelete = MessageHandler.ShowDialogMessage(tileText, messageText, ViewModel.Messenger.ButtonsEnum.YesNo, ViewModel.Messenger.ImageEnum.Question);
            if (isDelete)
            {
                if (!GlobalProperty.HaveAccess(Functions.CanEditAllContacts) && !GlobalProperty.SelectedContact.Phones.Contains(phone))
                {
                    MessageHandler.ShowExplamationMessage(StaticTranslations.Instance.Translate("Access level"), StaticTranslations.Instance.Translate("You do only have access to add and remove your own phone from queues"));
                    return;
                }

                // Each link from GlobalProperty down to the QueueAgents collection is checked, so
                // a missing context or data set ends the method quietly after the confirmation.
                if (GlobalProperty != null && GlobalProperty.CurrentContext != null && GlobalProperty.CurrentContext.DataContext != null && GlobalProperty.CurrentContext.DataContext.QueueAgents != null)
                {
                    // Queue agents are matched by reference to this exact phone object, since ==
                    // on an interface type compares references. The query is lazy and is run once
                    // by Any and again by the loop.
                    IEnumerable<IQueueAgent> queueAgents = GlobalProperty.CurrentContext.DataContext.QueueAgents.Where(q => q.Phone == phone);
                    if (queueAgents != null && queueAgents.Any())
                    {
                        foreach (IQueueAgent queueAgent in queueAgents)
                        {
                            GlobalPhoneControl.RemoveMemberFromQueue(queueAgent);
                        }
                    }
                }
            }
        }

        RelayCommand<RunProgram> _runProgramCommand;
        public RelayCommand<RunProgram> RunProgramCommand
        {
            get
            {
                if (_runProgramCommand == null)
                {
                    _runProgramCommand = new RelayCommand<RunProgram>(
                        async (RunProgram runProgram) =>
                        {
                            await RelayCommandHelper.RunMethodAsync<RunProgram, RelayCommand<RunProgram>>(() => RunProgramCommand, _runProgramCommand, () => RunProgramManuelAsync(runProgram), 30);
                        },
                        (RunProgram runProgram) =>
                        {
                            return RelayCommandHelper.GetCanExecuteBool(() => RunProgramCommand);
                        });
                }
                return _runProgramCommand;
            }
        }
        /// <summary>
        /// Runs a configured program with data from the selected contact's active call. A call
        /// counts as active when it is neither on hold nor on music hold. The first phone with such
        /// a call is used, and its last active talk item supplies the numbers, names and variables.
        /// The LastOrDefault cannot return null here, because the same condition already found a
        /// match on that phone.
        /// </summary>
        public void RunProgramManuelAsync(RunProgram runProgram)
        {
            if (runProgram != null && GlobalProperty.SelectedContact != null)
            {
                EmployeeElement selectedContact = GlobalProperty.SelectedContact;
                IEnumerable<IPhoneItem> phonesWithCall = selectedContact.Phones.Where(p => p.TalkItems.Any(t => !t.OnHold && !t.OnMusicHold));
                if (phonesWithCall.Any())
                {
                    ITalkItem talkItem = phonesWithCall.First().TalkItems.LastOrDefault(t => !t.OnHold && !t.OnMusicHold);
                    // The program gets the parent's mobile extension when it has one, and the
                    // plain extension otherwise. For example, ExtensionMobile "" with Extension
                    // "201" gives "201".
                    string extension = !string.IsNullOrEmpty(talkItem.Parent.ExtensionMobile) ? talkItem.Parent.ExtensionMobile : talkItem.Parent.Extension;
                    // The call's variables are also stored globally before the program starts, so
                    // other code can read the same values the program received.
                    GlobalProperty.SetVariables = talkItem.Variables;
                    GlobalProperty.CurrentContext.RunProgramHandler.RunProgramAsync(runProgram, talkItem.OtherNumber, talkItem.OtherName,
                                     extension, talkItem.Parent.Name, talkItem.Number, talkItem.Variables);
                }
                else
                {
                    // Shown only when a contact is selected but none of its phones has an active
                    // call. A null program or no selected contact produces no message at all.
                    MessageHandler.ShowInformationMessage("Information", "Can only be used when you have a call");
                }
            }
        }


        public Action<string> OpenUrlInProgramAction { get; set; }
        /// <summary>
        /// Command dor Opening new group
        /// </summary>
        public RelayCommand NewGroupCommand
        {
            get
            {
                if (_newGroupCommand == null)
                {
                    _newGroupCommand = new RelayCommand(async () =>
                    {
                        // The in-progress flag guards against a second start while the first run
                        // is still awaited. Raising CanExecuteChanged before and after lets bound
                        // controls grey out and re-enable.
                        if (_isNewGroupInProgress)
                            return;
                        _isNewGroupInProgress = true;
                        _newGroupCommand.RaiseCanExecuteChanged();
                        await NewGroupCommandExecute();
                        _isNewGroupInProgress = false;
                        _newGroupCommand.RaiseCanExecuteChanged();
                    }, () => !_isNewGroupInProgress);
                }
                return _newGroupCommand;
            }
        }
        /// <summary>
        /// Creates a group under the selected group on a background thread. If the selected group
        /// or any ancestor has ID 513, the request goes through AddQueueRequest with that node.
        /// Otherwise it goes through DefaultActions with Create on the selected node. Either way
        /// the user sees a success or error message, and the element tree is refreshed.
        /// </summary>
        Task NewGroupCommandExecute()
        {
            return Task.Run(() =>
            {
                IGroupNode node = GlobalProperty.SelectedGroup;
                bool isQueue = false;
                if((node != null && node.ID == 513))
                {
                    isQueue = true;

                }
                else
                {
                    // Walks up the parent chain and stops at the first ancestor with ID 513. That
                    // ancestor replaces the node so the queue request is made on it rather than on
                    // the selected child. With no selected group the loop does not run and the
                    // default branch gets a null node.
                    var parent = node?.Parent;
                    while(parent != null)
                    {
                        if(parent.ID == 513)
                        {
                            isQueue = true;
                            node = parent;
                            break;
                        }
                        parent = parent.Parent;
                    }
                    
                }

                var result = new PeanutResult();
                if (isQueue)
                {
                    //Try to create the group
                    result = GlobalProperty.CurrentContext.ManageQueueAgentsFluent.AddQueueRequest("SampleProvider",
                        "00000000-0000-0000-0000-000000000000", node);
                    
                }
                else
                {
                    result = GlobalProperty.CurrentContext.ManageQueueAgentsFluent.DefaultActions(node, UnitActions.Create);

                }
                // Success is compared to true, so a false or unset result shows the error message.
                // The tree is refreshed in both cases.
                if(result.Success == true )
                {
                    MessageHandler.ShowSuccessMessage("SuccessfullyCreated", "Your group was succesfully created");
                }
                else
                {
                    MessageHandler.ShowErrorMessage("Error", "Your group was not created");
                }

                GlobalProperty.UpdateElements();
            });
        }




        RelayCommand<CallHistoryItem> _addToMyContactsCommand;
        public RelayCommand<CallHistoryItem> AddToMyContactsCommand
        {
            get
            {
                if (_addToMyContactsCommand == null)
                {
                    _addToMyContactsCommand = new RelayCommand<CallHistoryItem>(async (CallHistoryItem callHistoryItem) =>
                    {
                        if (_isAddToMyContactsInProgress)
                            return;
                        _isAddToMyContactsInProgress = true;
                        _addToMyContactsCommand.RaiseCanExecuteChanged();
                        await AddToMyContactsCommandExecute(callHistoryItem);
                        _isAddToMyContactsInProgress = false;
                        _addToMyContactsCommand.RaiseCanExecuteChanged();
                    }, (CallHistoryItem dialNumber) => !_isAddToMyContactsInProgress);
                }
                return _addToMyContactsCommand;
            }
        }
        /// <summary>
        /// Saves a call history number as a contact in the "My Contacts" group, creating and saving
        /// the group first when no group with that name exists. The contact is named after the
        /// caller's resolved name, or after the dialled number when there is none. For example,
        /// TryGetName null and DialNumber "5551234" give contact name "5551234" and an empty phone
        /// name. Errors are logged and not rethrown, and the work runs on a thread-pool thread.
        /// </summary>
        Task AddToMyContactsCommandExecute(CallHistoryItem callHistoryItem)
        {
            return Task.Run(() =>
            {
                try
                {

                    string dialNumber = callHistoryItem.DialNumber;
                    string contactName = callHistoryItem.TryGetName ?? callHistoryItem.DialNumber;
                    string name = callHistoryItem.TryGetName ?? "";
                    string email = callHistoryItem.PhoneItem?.Email ?? "";
                    string groupName = "My Contacts";
                    string groupDescription = "My Contacts";
                    //Try to find the group
                    ContactGroupNode myContactsGroup = GlobalProperty.CurrentContext.DataContext.Groups.FirstOrDefault(x => x.Name == groupName) as ContactGroupNode;
                    if (myContactsGroup == null)
                    {
                        //Try to create the group
                        myContactsGroup = GlobalProperty.CurrentContext.CommunicatorHandler.CreateContactGroup(groupName, groupDescription, false);
                        myContactsGroup.DTO = GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(myContactsGroup.DTO) as ContactGroup;
                    }
                    //Try to find the contact in the group
                    bool isNewContact = false;
                    // A contact is added and the group saved only when no contact with the same
                    // name exists. The saved DTO replaces the local one, so IDs assigned during
                    // the save are what the member check below compares. isNewContact tells the
                    // edit step whether this is a fresh entry.
                    if (!myContactsGroup.DTO.Contacts.Any(x => x.ContactName == contactName))
                    {
                        Contact newContact = new Contact() { CompanyID = GlobalProperty.CurrentCompany.Id };
                        newContact.ContactName = contactName;
                        myContactsGroup.DTO.Contacts.Add(newContact);
                        myContactsGroup.DTO = GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(myContactsGroup.DTO) as ContactGroup;
                        isNewContact = true;
                    }
                    myContactsGroup.IsExpanded = true;
                    //Update members
                    foreach (var newContact2 in myContactsGroup.DTO.Contacts.ToList())
                    {
                        if (!myContactsGroup.Members.Cast<ContactElement>().Any(o => o.DTO.ID == newContact2.ID))
                        {
                            var contact = GlobalProperty.CurrentContext.CommunicatorHandler.CreateContactElement(myContactsGroup, contactName);
                            contact.DTO = newContact2;
                        }
                    }

                    //Try to find the contact in the group
                    ContactElement contactNode = myContactsGroup.Members.Cast<ContactElement>().Where(h => h.Name == contactName).FirstOrDefault();
                    if (contactNode != null)
                    {
                        // The dialled number is added as a phone only if the contact has no phone
                        // with that extension, so saving the same caller twice does not duplicate
                        // the number. The edit step then runs in either case.
                        if (!contactNode.Phones.Any(x => x.Extension == dialNumber))
                        {
                            contactNode.AddPhone(new ContactPhone(new Communicator.Services.DTO.ContactPhone() { Extension = dialNumber, Name = name, Email = email }, DataContext));
                        }

                        EditContactCommandExecute(contactNode, isNewContact);
                    }

                    GlobalProperty.UpdateElements();
                    // The refresh and the message are sent even when no matching contact element
                    // was found, so listeners are notified on every successful pass.
                    Messenger.Default.Send(new AddPhoneEditContactMessage());
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "AddToMyContactsCommandExecute()");
                }
            });
        }


        RelayCommand<bool> _chooseSMSSelectAllCommand;
        public RelayCommand<bool> ChooseSMSSelectAllCommand
        {
            get
            {
                if (_chooseSMSSelectAllCommand == null)
                {
                    _chooseSMSSelectAllCommand = new RelayCommand<bool>(ChooseSMSSelectAll);
                }
                return _chooseSMSSelectAllCommand;
            }
        }

        /// <summary>
        /// Sets Checked on every item of ClickedSMSGroup to the given value, so one checkbox
        /// selects or clears all recipients. ToList copies the items first, and an empty group
        /// changes nothing.
        /// </summary>
        private void ChooseSMSSelectAll(bool isChecked)
        {
            ClickedSMSGroup.ToList().ForEach(p => p.Checked = isChecked);
        }
    }
}

/*
 * Wires the main window's commands for taking a queued call, opening the state-history and
 * add-to-queue windows, and importing contacts from Google, Outlook or a CSV file, with the slow
 * work run on thread-pool tasks. It also drives global hotkeys: SetupHotkeys clears and
 * re-registers keyboard hooks from the employee settings, HotkeyIsEqual matches a pressed key
 * against a stored hotkey, and the *HotkeyPressed methods act through GlobalPhoneControl. Startup
 * runs LoadData to prepare the settings and log folders, LoadCompany to load the context, and
 * SetCompanySettings to choose the selected contact and clear DND or pause. Drag-and-drop
 * reordering of groups and contacts rewrites their Order values and then refreshes the tree. The
 * three import commands share _isImportContactsInProgress, so while one import runs the others
 * return at once.
 */
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Microsoft.CSharp.RuntimeBinder;
using Models;
using Company = Models.Company;
using Models.Interfaces;
using Models.Settings;
using Models.Tree.Contacts;
using ViewModels.Contracts.Handlers;
using ViewModels.Globals;
using ViewModels.Handlers;
using ViewModels.Messages;
using Serilog;
using Serilog.Formatting.Display;
using System.Windows;
using WindowsInputV2;
using WindowsInputV2.Native;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Interop;

namespace ViewModels
{
    public partial class MainWindowViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Built on first access. IsAnsweringCall both disables the command through CanExecute and
        /// is re-checked inside, so a repeated click cannot start a second answer.
        /// RaiseCanExecuteChanged is called before and after the await so bound buttons grey out
        /// and come back.
        /// </summary>
        public RelayCommand<QueueWaitingItem> TakeCallFromQueueCommand
        {
            get
            {
                if (_takeCallFromQueueCommand == null)
                {
                    _takeCallFromQueueCommand = new RelayCommand<QueueWaitingItem>(async (queueWaitingItem) =>
                    {
                        // A click that arrives before CanExecute is re-queried still lands here,
                        // so this early return is what actually blocks the duplicate.
                        if (IsAnsweringCall) return;
                        IsAnsweringCall = true;
                        _takeCallFromQueueCommand.RaiseCanExecuteChanged();
                        await TakeCallFromQueue(queueWaitingItem);
                        IsAnsweringCall = false;
                        _takeCallFromQueueCommand.RaiseCanExecuteChanged();

                    }, (queueWaitingItem) => !IsAnsweringCall);
                }
                return _takeCallFromQueueCommand;
            }
        }

        /// <summary>
        /// Runs on a pool thread and does nothing when the item is null or there is no selected
        /// contact or default extension. When the phone is not ready, the user gets a message
        /// instead of a call. Any exception is logged and swallowed, so the awaiting command never
        /// sees a fault and always resets IsAnsweringCall.
        /// </summary>
        public Task TakeCallFromQueue(QueueWaitingItem queueWaitingItem)
        {
           return Task.Run(() =>
            {
                try
                {
                    if (queueWaitingItem != null)
                    {
                        var selectedContact = GlobalProperty.SelectedContact;
                        if (selectedContact != null && selectedContact.DefaultExtension != null)
                        {
                            if (selectedContact.IsCallReady)
                            {
                                var ext = selectedContact.DefaultExtension.Extension;
                                // Takes the queue item's channel onto the selected contact's
                                // default extension; a null AutoAnswer setting becomes false
                                // through GetValueOrDefault.
                                GlobalPhoneControl.TakeCallByAutoAnswer(queueWaitingItem.Channel, ext, GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.AutoAnswer.GetValueOrDefault());
                                
                               
                            }
                            else
                            {
                                MessageHandler.ShowInformationMessage("Information", "Your phone is not ready to take a call.");
                            }
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "TakeCallFromQueue(QueueWaitingItem queueWaitingItem)");
                } 
            }); 
        }
      
        
        /// <summary>
        /// Execution and CanExecute are both delegated to RelayCommandHelper, keyed by the same
        /// property expression; the helper is what finally calls OpenStateHistory with the contact.
        /// </summary>
        public RelayCommand<IContactNode> OpenStateHistoryCommand
        {
            get
            {
                if (_openStateHistoryCommand is null)
                {
                    _openStateHistoryCommand = new RelayCommand<IContactNode>(
                        async (contact) =>
                        {
                            await RelayCommandHelper.RunMethodAsync(() => OpenStateHistoryCommand, _openStateHistoryCommand, () => OpenStateHistory(contact), 30);
                        }
                        , (contact) => RelayCommandHelper.GetCanExecuteBool(() => OpenStateHistoryCommand));
                }
                return _openStateHistoryCommand;
            }
        }        
      
        /// <summary>
        /// Forwards to OpenStateHistoryAction only when something has been assigned to it; with no
        /// action set the command silently does nothing.
        /// </summary>
        private void OpenStateHistory(IContactNode contact)
        {
            if (OpenStateHistoryAction!=null)
                OpenStateHistoryAction(contact);
        }

        /// <summary>
        /// Has no CanExecute predicate, so it is always enabled; it just forwards the queue element
        /// to OpenAddNumberToQueueAction.
        /// </summary>
        public RelayCommand<QueueElement> OpenAddNumberToQueueCommand
        {
            get
            {
                if (_openAddumberToQueueCommand == null)
                {
                    _openAddumberToQueueCommand = new RelayCommand<QueueElement>(OpenAddNumberToQueueWindow);
                }
                return _openAddumberToQueueCommand;
            }
        }

        /// <summary>
        /// Assigned from outside the view model to open the add-number window; while it is null,
        /// OpenAddNumberToQueueWindow does nothing.
        /// </summary>
        public Action<QueueElement> OpenAddNumberToQueueAction { get; set; }

        private void OpenAddNumberToQueueWindow(QueueElement queueElement)
        {
            if (OpenAddNumberToQueueAction != null)
            {
                OpenAddNumberToQueueAction(queueElement);
            }
        }

        /// <summary>
        /// Uses the same guard pattern as the other two imports, through the shared
        /// _isImportContactsInProgress flag.
        /// </summary>
        public RelayCommand ImportGoogleContactCommand
        {
            get
            {
                if (_importGoogleContactCommand == null)
                {
                    _importGoogleContactCommand = new RelayCommand(async () =>
                    {
                        if (_isImportContactsInProgress) return;
                        _isImportContactsInProgress = true;
                        ImportGoogleContactCommand.RaiseCanExecuteChanged();
                        await ImportGoogleContacts();
                        _isImportContactsInProgress = false;
                        ImportGoogleContactCommand.RaiseCanExecuteChanged();

                    }, () => !_isImportContactsInProgress);
                }
                return _importGoogleContactCommand;
            }
        }

        /// <summary>
        /// Runs the Google handler's import on a pool thread; the task returned here is what the
        /// command awaits before clearing the in-progress flag.
        /// </summary>
        public Task ImportGoogleContacts()
        {
            return Task.Run(() =>
           {
              var googleHandler = this.GlobalProperty.CurrentContext.GoogleHandler;
                        return googleHandler.ImportGoogleContacts();
            });
           
           
        }

        /// <summary>
        /// Shares the in-progress flag with the Google and CSV imports; the flag is cleared only
        /// after the awaited import returns.
        /// </summary>
        public RelayCommand ImportOutlookCommand
        {
            get
            {
                if (_importOutlookCommand == null)
                {
                    _importOutlookCommand = new RelayCommand(async () =>
                    {
                        if (_isImportContactsInProgress) return;
                        _isImportContactsInProgress = true;
                        ImportOutlookCommand.RaiseCanExecuteChanged();
                        await ImportOutlookContacts();
                        _isImportContactsInProgress = false;
                        ImportOutlookCommand.RaiseCanExecuteChanged();

                    }, () => !_isImportContactsInProgress);
                }
                return _importOutlookCommand;
            }
        }
        /// <summary>
        /// Opens a progress view, then blocks its pool thread on the asynchronous Outlook import
        /// with Wait so that it can close the view and report the bool result synchronously. A true
        /// result shows and logs "Importing completed"; false shows and logs "Importing failed".
        /// </summary>
        public Task ImportOutlookContacts()
        {
            return Task.Run(() =>
            {
                var progressMsg = MessageHandler.OpenProgressView(GlobalProperty.Title, "Importing outlook contacts..");
                var task = this.GlobalProperty.CurrentContext.OutlookHandler.ImportOutlookContactsAsync();
                task.Wait();
                // Close is a delegate on the progress message and may be unset, so it is checked
                // before being invoked.
                if (progressMsg.Close != null)
                {
                    progressMsg.Close();
                }

                if (task.Result)
                {
                    Handlers.MessageHandler.ShowInformationMessage(GlobalProperty.Title, "Importing completed");
                    Logger.LogInfo("Importing completed");
                }
                else
                {
                    Handlers.MessageHandler.ShowInformationMessage(GlobalProperty.Title, "Importing failed");
                    Logger.LogInfo("Importing failed");
                }

            });
           
        }

        /// <summary>
        /// Uses the same in-progress guard as the Google and Outlook commands.
        /// </summary>
        public RelayCommand ImportContactsFromCSVCommand
        {
            get
            {
                if (_importContactsFromCSVCommand == null)
                {
                    _importContactsFromCSVCommand = new RelayCommand(async () =>
                    {
                        if (_isImportContactsInProgress) return;
                        _isImportContactsInProgress = true;
                        ImportContactsFromCSVCommand.RaiseCanExecuteChanged();
                        await ImportContactsFromCSV();
                        _isImportContactsInProgress = false;
                        ImportContactsFromCSVCommand.RaiseCanExecuteChanged();

                    }, () => !_isImportContactsInProgress);
                }
                return _importContactsFromCSVCommand;
            }
        }

        /// <summary>
        /// Asks for a file; an empty path, as from a cancelled dialog, ends the import. The file is
        /// parsed into a group before the user is asked for a name, and an empty name discards that
        /// parsed group. Only after that are the company and employee IDs stamped, the DTO saved,
        /// and the custom contacts refreshed. Exceptions are logged, not rethrown.
        /// </summary>
        private Task ImportContactsFromCSV()
        {
            return Task.Run(() =>
            {
                try
                {
                    var path = MessageHandler.OpenFileDialog("CSV files (.csv)|*.csv", "");
                    if (string.IsNullOrEmpty(path))
                    {
                        return;
                    }
                    IImportFromFileHandler importFromFileHandler = new ImportFromFileHandler(GlobalProperty);
                    var importedGroup = importFromFileHandler.ImportFromCSV(path);
                    // The default group name is the file name up to its first dot; for example,
                    // "team.sales.csv" gives "team".
                    var defaultNameFromFile = new DirectoryInfo(path).Name.Split('.').First();
                    var newGroupName = MessageHandler.ShowInputBox("Import from csv file", "Group name", defaultNameFromFile);
                    if (string.IsNullOrEmpty(newGroupName))
                    {
                        return;
                    }
                    importedGroup.Name = newGroupName;
                    importedGroup.DTO.CompanyID = GlobalProperty.CurrentCompany.Id;
                    importedGroup.DTO.EmployeeID = GlobalProperty.Employee.ID;
                    GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(importedGroup.DTO);
                    GlobalProperty.CurrentContext.CommunicatorHandler.RefreshCustomContacts();
                    
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "ImportContactsFromCSV()");
                }
            });
        }
        /// <summary>
        /// The answer hotkey answers through GlobalPhoneControl, with no checks on the selected
        /// contact.
        /// </summary>
        private void AnswerHotkeyPressed()
        {
            GlobalPhoneControl.AnswerCall();
        }

        /// <summary>
        /// Publishes a RetransferClickedMessage on the default MvvmLight messenger; the transfer
        /// itself is done by whatever has registered for that message.
        /// </summary>
        private void RetransferHotkeyPressed()
        {
            Messenger.Default.Send(new RetransferClickedMessage());
        }

        /// <summary>
        /// Requires a selected contact with a default extension that has at least one talk item.
        /// Each talk item is then hung up in parallel through PLINQ.
        /// </summary>
        private void HangUpHotkeyPressed()
        {
            if (GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.DefaultExtension != null &&
                GlobalProperty.SelectedContact.DefaultExtension.TalkItems.Count() > 0)
            {
                // For an item on hold, null is passed instead of the item's channel.
                GlobalProperty.SelectedContact.DefaultExtension.TalkItems.AsParallel()
                    .ForAll(t => GlobalPhoneControl.HangUpCall(t.OnHold == true ? null : t.Channel));
            }
        }

        /// <summary>
        /// Dials whatever number is on the clipboard. With Copy access it first sends Ctrl+C to the
        /// foreground application and waits one second so the copied selection can reach the
        /// clipboard. Without text on the clipboard nothing happens; text that fails IsNumberValid
        /// after trimming produces a message instead of a call.
        /// </summary>
        private void CallHotkeyPressed()
        {
            string number = "";

            // Check if user have access to copy
            if (GlobalProperty.HaveAccess(Models.Functions.Copy))
            {
                var inputSimulator = new WindowsInputV2.InputSimulator();
                inputSimulator.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_C);
                Thread.Sleep(1000);
            }
            if (System.Windows.Clipboard.ContainsText())
            {
                // The WPF clipboard must be read from an STA thread, so a dedicated STA thread
                // fetches the text; Join makes sure number is filled before it is trimmed.
                Thread thread = new Thread(() => { number = System.Windows.Clipboard.GetText(); });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
                number = GlobalPhoneControl.TrimAndRemoveSpaces(number);
                if (GlobalPhoneControl.IsNumberValid(number))
                {
                    GlobalPhoneControl.MakeCall(number);
                }
                else
                {
                    MessageHandler.ShowInformationMessage("Make call", "Your clipboard does not contain a valid number. Clip or copy a valid number and try again");
                }
            }
        }

        private void AttendedTransferHotkeyPressed()
        {
            if (GlobalProperty.SelectedContact != null)
                GlobalPhoneControl.BridgeChannels(GlobalProperty.SelectedContact.DefaultExtension);
        }

        /// <summary>
        /// Builds the stored modifier set, where only a true Ctrl, Alt or Shift counts, and
        /// converts the key text with KeysConverter. It returns true only when both the key and the
        /// whole modifier set match; for example, a stored Ctrl+F5 does not match a press of
        /// Ctrl+Alt+F5. A blank key always gives false.
        /// </summary>
        private bool HotkeyIsEqual(Models.Settings.Hotkey hotkey, Keys key, ModifierKeys modifiers)
        {
            bool result = false;
            if (!string.IsNullOrWhiteSpace(hotkey.Key))
            {
                var mod = (hotkey.Ctrl == true ? ModifierKeys.Control : ModifierKeys.None) | (hotkey.Alt == true ? ModifierKeys.Alt : ModifierKeys.None) | (hotkey.Shift == true ? ModifierKeys.Shift : ModifierKeys.None);
                var convKey = (Keys)(new KeysConverter()).ConvertFromString(hotkey.Key);
                result = convKey == key && mod == modifiers;
            }
            return result;
        }

        /// <summary>
        /// UnhookAll runs first, so calling this again after a settings change replaces the hooks
        /// rather than adding to them. Hotkeys are hooked only when the whole settings chain down
        /// to Hotkeys is non-null. Each one is hooked in parallel, and SetupHotkey catches its own
        /// errors, so one bad entry does not stop the others.
        /// </summary>
        private void SetupHotkeys()
        {
            Keyboard.UnhookAll();
            if (GlobalProperty.CurrentContext != null && GlobalProperty.CurrentContext.CurrentSettings != null &&
                GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting != null &&
                GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.Hotkeys != null)
            {
                var hotkeys = GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.Hotkeys;
                hotkeys.AsParallel().ForAll(h => SetupHotkey(h));
            }
        }

        /// <summary>
        /// Hooks the key with the modifiers built from the nullable flags, where null counts as
        /// off; a blank key is skipped. Hooking does not consult IsActive or Type, which appear
        /// only in the error log. On failure, the log records the hotkey's flags and whether
        /// Keyboard is null.
        /// </summary>
        private void SetupHotkey(Hotkey hotkey)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(hotkey.Key))
                {
                    var converter = new KeysConverter();
                    var key = converter.ConvertFromString(hotkey.Key);
                    Keyboard.Hook((Keys)key, (hotkey.Ctrl.GetValueOrDefault() ? ModifierKeys.Control : ModifierKeys.None) | (hotkey.Alt.GetValueOrDefault() ? ModifierKeys.Alt : ModifierKeys.None) | (hotkey.Shift.GetValueOrDefault() ? ModifierKeys.Shift : ModifierKeys.None));
                }
            }
            catch (Exception ex)
            {
                var msg = $"Hotkey: ";
                if (hotkey != null)
                {
                    msg += $" - Alt: {hotkey.Alt}";
                    msg += $" - Ctrl: {hotkey.Ctrl}";
                    msg += $" - Shift: {hotkey.Shift}";
                    msg += $" - IsActive: {hotkey.IsActive}";
                    msg += $" - Type: {hotkey.Type}";
                }
                msg += $" - Keyboard: {(Keyboard!=null?"is good":"is null")}";

                Logger.LogError(ex, msg);
            }
        }


        /// <summary>
        /// Raises PropertyChanged for RunProgramManuels so bindings re-read that list.
        /// </summary>
        public void UpdateRunPrograms()
        {
            RaisePropertyChanged(() => RunProgramManuels);
        }

        /// <summary>
        /// Picks the settings folder name: normally the product name, but with a debugger attached
        /// the company name and folder are overwritten with fixed values. Settings go under the
        /// roaming ApplicationData folder and logs go to its log subfolder. The inner catch covers
        /// folder creation, the file move and the web host start; the outer catch covers the steps
        /// before that.
        /// </summary>
        private void LoadData()
        {
            try
            {
                if (!Debugger.IsAttached)
                {
                    WLSettingsFolder = GlobalProperty.WlProductName;
                }
                else
                {
                    GlobalProperty.WlCompany = "zalmenix";
                    WLSettingsFolder = GlobalProperty.WlCompany + " Communicator";
                }
                // For a folder name F, SettingsPath becomes <ApplicationData>\F and Logger.LogPath
                // becomes <ApplicationData>\F\log.
                SettingsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) +
                               @"\" + WLSettingsFolder;

                Logger.LogPath = SettingsPath + "\\log";
                try
                {
                    if (!Directory.Exists(SettingsPath)) Directory.CreateDirectory(SettingsPath);
                    if (!Directory.Exists(Logger.LogPath)) Directory.CreateDirectory(Logger.LogPath);

                    // Must run after the settings folder exists, because it moves a file into it;
                    // the web service host is started last.
                    CopyUserFiles();
                    WebServiceHostService.StartHostAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "LoadData() 1. ex");
                }
            }catch (Exception ex)
            {
                Logger.LogError(ex, "LoadData() 2. ex");
            }
        }

        /// <summary>
        /// Logs the exception object from an unhandled-exception event, cast to Exception.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.LogError((Exception) e.ExceptionObject);
        }

        /// <summary>
        /// Does nothing when the group is dropped onto itself. The group is removed first and then
        /// inserted at the target's index after removal, so it lands just before the target. For
        /// example, in [A,B,C,D], moving D onto B gives [A,D,B,C], and moving A onto C gives
        /// [B,A,C,D].
        /// </summary>
        public void MoveGroup(List<IGroupNode> groups, IGroupNode fromGroup, IGroupNode toGroup)
        {
            if (fromGroup!=toGroup)
            {
                try
                {
                    groups.Remove(fromGroup);
                    // If toGroup is not in the list, IndexOf returns -1 and Insert throws; the
                    // exception is logged, and the remaining groups are still renumbered without
                    // fromGroup.
                    groups.Insert(groups.IndexOf(toGroup), fromGroup);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, $"fromGroup: {fromGroup} toGroup: {toGroup} groups: {groups} Count: {groups.Count}");
                }
                // Every group's Order becomes its list index, and QueueOrderedList is rebuilt from
                // the queue groups' names in the new order with a trailing comma, such as
                // "Q1,Q2,". UpdateElements then refreshes the tree.
                DataContext.CurrentSettings.EmployeeSetting.QueueOrderedList = "";
                foreach (var g in groups)
                {
                    g.Order = groups.IndexOf(g);
                    if (g.Type == SettingType.QueueGroup)
                    {
                        DataContext.CurrentSettings.EmployeeSetting.QueueOrderedList += (g.Name + ",");
                    }
                }
                this.GlobalProperty.UpdateElements();
            }
            
        }

        /// <summary>
        /// Works on a new list of the parent's group members, so the new order reaches the tree
        /// only through the Order values; parent.Members itself is not rearranged here.
        /// </summary>
        public void MoveGroup(IGroupNode parent, IGroupNode fromGroup, IGroupNode toGroup)
        {
            var list = parent.Members.OfType<IGroupNode>().ToList();
            MoveGroup(list, fromGroup, toGroup);
        }

        /// <summary>
        /// Reorders only within the first group that both contacts belong to; with no shared
        /// parent, or one that is not a group node, nothing changes. The remove-then-insert step
        /// places the moved contact just before the target, every Order is renumbered, and
        /// RaiseMembers refreshes the group.
        /// </summary>
        public void MoveContact(IContactNode fromContact, IContactNode toContact)
        {
            if (fromContact == toContact) return;

            var groupNode = fromContact.Parents.Where(p => toContact.Parents.Contains(p)).FirstOrDefault() as IGroupNode;
            if (groupNode != null)
            {
                var list = groupNode.Members.OfType<IContactNode>().ToList();
                list.Remove(fromContact);
                list.Insert(list.IndexOf(toContact), fromContact);
                foreach (var item in list)
                {
                    item.Order = list.IndexOf(item);
                }
                groupNode.RaiseMembers();
            }
        }

        /// <summary>
        /// Chooses the overload by the runtime type of the drop target; any other target type is
        /// ignored.
        /// </summary>
        public void MoveContact(IContactNode contact, object target)
        {
            if (target is IContactNode) MoveContact(contact, target as IContactNode);
            else if (target is IGroupNode) MoveContact(contact, target as IGroupNode);
        }

        /// <summary>
        /// Acts only when the target is a ContactGroupNode other than the contact's first parent.
        /// On a pool thread it creates a new contact in that group, copies every non-DDI phone to
        /// it, saves the DTO and stores the saved result back. When the old parent was itself a
        /// ContactGroupNode, the original is then removed, so the drag is a move; otherwise it is a
        /// copy. Being async void, callers cannot await it, and errors are only logged.
        /// </summary>
        private async void MoveContact(IContactNode contact, IGroupNode groupNode)
        {
            try
            {
                var group = groupNode as ContactGroupNode;
                if (group != null)
                {
                    var parent = contact.Parents.FirstOrDefault();
                    if (parent == groupNode) return;

                    ContactGroupNode parentGroup = parent as ContactGroupNode;
                    await Task.Run(() =>
                    {
                        // An EmployeeElement is wrapped in a new Contact for this company and
                        // group. This value is used only for its Name, because the next line
                        // replaces it with the element returned by CreateContactElement.
                        var con = contact is EmployeeElement ? new ContactElement(new Contact { CompanyID = this.DataContext.CurrentCompany.Id, ContactGroupID = group.ID, ContactName = contact.Name }, this.DataContext) : contact as ContactElement;
                        con = GlobalProperty.CurrentContext.CommunicatorHandler.CreateContactElement(group, con.Name);
                        group.IsExpanded = true;
                        if (contact != null)
                        {
                            contact.Phones.Where(p => !p.IsDDINumber)
                                 .ToList()
                                 .ForEach(
                                     x =>
                                     {
                                         GlobalProperty.CurrentContext.CommunicatorHandler.CreatePhoneItem(con, new ContactDetails() { Extension = x.Extension, Email = x.Email, PhoneName = x.Name, IsCustomPhone = x.IsCustomPhone});
                                     });
                        }

                        con.SetDTO(GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(con.DTO) as Contact);
                    });
                    if (parentGroup != null)
                    {
                        GlobalProperty.CurrentContext.CommunicatorHandler.RemoveCustomContact(contact);
                        DataContext.ContactElements.Remove(contact);
                        parentGroup.RaiseMembers();
                    }
                    this.GlobalProperty.UpdateElements();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "NewContactCommandExecute");
            }
        }

        /// <summary>
        /// Moves the user settings file from a fixed subfolder of the Documents folder into the
        /// settings folder, but only when the old file exists and the new one does not, so an
        /// existing file is never overwritten.
        /// </summary>
        private void CopyUserFiles()
        {
            var oldPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\zalmenixCommunicator\\user_ApplicationSettings.xml";
            var newPath = SettingsPath + "\\user_ApplicationSettings.xml";
            if (File.Exists(oldPath) && !File.Exists(newPath))
            {
                System.IO.File.Move(oldPath, newPath);
            }
        }

        /// <summary>
        /// Unloads the previous company before loading the current one, with isRefresh passed
        /// through. Errors are logged, and the Reload flag set by ChangeUser is cleared whether or
        /// not loading succeeded.
        /// </summary>
        public void LoadCompany(bool isRefresh)
        {
            try
            {
                UnloadOldCompany();

                Company company = GlobalProperty.CurrentCompany;
                GlobalProperty.RaiseIsVirtualizing();
                GlobalProperty.CurrentContext.LoadContext(company, isRefresh);            
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "LoadCompany(bool isRefresh)");
            }

            if (Reload)
            {
                Reload = false;
            }
        }
        
        

        /// <summary>
        /// Starts from the contact named in the company settings. Without ChangeUser access, a
        /// contact other than the logged-in employee is swapped for the employee's own, and the
        /// user is told. A null result also falls back to the logged-in employee.
        /// RemoveDNDOnSelectedContact reads Startup, so it must run before Startup is cleared at
        /// the end.
        /// </summary>
        public void SetCompanySettings(CommunicatorSetting setting)
        {
            EmployeeElement selectedContact = SetSelectedContactFromSettings(setting.CurrentCompany);
            if (!GlobalProperty.HaveAccess(Functions.ChangeUser))
            {
                if (selectedContact != null && selectedContact.ID != GlobalProperty.Employee.ID)
                {
                    selectedContact = SetSelectedContactFromLoggedInUser(GlobalProperty.Employee);
                    MessageHandler.ShowInformationMessage("Information", "Your selected contact has been changed!");

                }
            }
            if (selectedContact == null)
            {
                selectedContact = SetSelectedContactFromLoggedInUser(GlobalProperty.Employee);
            }
            GlobalProperty.SelectedContact = selectedContact;
            UpdateRunPrograms();
            GlobalProperty.CheckPhoneType();
            GetSharedMobilePhones();
            RemoveDNDOnSelectedContact();            
            Startup = false;
        }

        /// <summary>
        /// Finds the employee element whose DTO ID matches, and sets its default extension to its
        /// first non-DDI phone and its SMS mobile to its first mobile, if any. It returns null when
        /// no such employee is loaded.
        /// </summary>
        private EmployeeElement SetSelectedContactFromLoggedInUser(Communicator.Services.DTO.Employee employee)
        {
            var selectedContact = GlobalProperty.CurrentContext.DataContext.ContactElements.Where(c => c is EmployeeElement).Cast<EmployeeElement>().Where(e => e.DTO.ID == employee.ID).FirstOrDefault();
            if (selectedContact != null)
            {
                selectedContact.DefaultExtension = selectedContact.Phones.FirstOrDefault(x => !x.IsDDINumber);
                if (selectedContact.MobilePhones != null)
                    selectedContact.MobileForSMS = selectedContact.MobilePhones.FirstOrDefault();
            }
            return selectedContact;
        }

        /// <summary>
        /// The handler is detached first so that repeated calls do not stack subscriptions. Only
        /// during startup, with a default extension, is anything done. DND is cleared immediately,
        /// while Pause is cleared later, when the data context raises AsteriskStatesCompletedEvent.
        /// Other RemoveOnStartup values do nothing.
        /// </summary>
        private void RemoveDNDOnSelectedContact()
        {
            try
            {
                GlobalProperty.CurrentContext.DataContext.AsteriskStatesCompletedEvent -= DataContext_AsteriskStatesCompletedEvent;

                if (Startup && GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.DefaultExtension != null)
                {
                    switch (DataContext.CurrentSettings.EmployeeSetting.RemoveOnStartup)
                    {
                        case EnumPhoneActions.DND:
                            GlobalPhoneControl.SetDndOnDefaultExtension(false);
                            break;

                        case EnumPhoneActions.Pause:
                            GlobalProperty.CurrentContext.DataContext.AsteriskStatesCompletedEvent += DataContext_AsteriskStatesCompletedEvent;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "RemoveDNDOnSelectedContact()");
            }

        }

        /// <summary>
        /// Clears pause on the default extension and ends startup; it stays subscribed until
        /// RemoveDNDOnSelectedContact detaches it, so it runs on each raise of the event.
        /// </summary>
        private void DataContext_AsteriskStatesCompletedEvent()
        {
            GlobalPhoneControl.SetPauseOnDefaultExtension(false);
            Startup = false;
        }
        
        /// <summary>
        /// Deletes all stored settings, re-selects the company from the reset settings, and does a
        /// full load rather than a refresh.
        /// </summary>
        public void ResetCommunicator()
        {
            GlobalProperty.CurrentContext.SettingsHandler.DeleteAllSettings();
            SetCurrentCompany(GlobalProperty.CurrentContext.CurrentSettings);
            LoadCompany(false);
        }

        /// <summary>
        /// Loads nothing itself: it only clears the current company and sets Reload, which
        /// LoadCompany clears again.
        /// </summary>
        public void ChangeUser()
        {
            GlobalProperty.CurrentCompany = null;
            Reload = true;;
        }

        /// <summary>
        /// Clears the search box when the selected contact moves from Waiting to Ringing, then
        /// records the new status for the next comparison.
        /// </summary>
        public void OnCallStatusChanged()
        {
            if (GlobalProperty.SelectedContact != null)
            {
                if (GlobalProperty.SelectedContact.CallStatus == EnumCallStatus.Ringing && CurrentStatus == EnumCallStatus.Waiting)
                {
                    GlobalProperty.SearchTxt = "";
                }
                CurrentStatus = GlobalProperty.SelectedContact.CallStatus;
            }
        }

        /// <summary>
        /// Returns null when no extension is configured, when no non-DDI phone has that extension,
        /// or when that phone's first contact is not an employee. Otherwise it sets the default
        /// extension and its IP from the settings.
        /// </summary>
        private EmployeeElement SetSelectedContactFromSettings(CompanySetting setting)
        {
            EmployeeElement selectedContact = null;

            if (setting.Extension != null)
            {
                var phoneItem = GlobalProperty.CurrentContext.DataContext.PhoneItems.Where(p => p.ExtensionInt == setting.Extension && !p.IsDDINumber).FirstOrDefault();
                if (phoneItem != null)
                {
                    selectedContact = phoneItem.ContactElements.FirstOrDefault() as EmployeeElement;
                }

                if (selectedContact != null)
                {
                    selectedContact.DefaultExtension = phoneItem;
                    if (selectedContact.DefaultExtension != null)
                    {
                        selectedContact.DefaultExtension.PhoneIp = setting.IP;
                    }
                    // SMS settings change only when SMSExtension is set; here any phone item, DDI
                    // included, may match. Sending is enabled only when a match is found and the
                    // value is non-zero, so an SMSExtension of 0 always disables SMS.
                    if (setting.SMSExtension != null)
                    {
                        selectedContact.MobileForSMS = GlobalProperty.CurrentContext.DataContext.PhoneItems.FirstOrDefault(p => p.ExtensionInt.Equals(setting.SMSExtension));
                        if (setting.SMSExtension == 0 || selectedContact.MobileForSMS == null)
                        {
                            selectedContact.IsSMSSendable = false;
                        }
                        else
                        {
                            selectedContact.IsSMSSendable = true;
                        }
                    }
                }

            }

            return selectedContact;
        }
    }
}   

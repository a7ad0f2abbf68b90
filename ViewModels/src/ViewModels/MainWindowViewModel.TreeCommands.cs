/*
 * Builds the tree context-menu commands of the main window's view model: renaming, creating and
 * deleting groups and contacts, editing a contact, expanding and collapsing nodes, mailing or
 * texting a group, and opening the watch, overview, switchboard, translation and queue windows.
 * Each command is created on the first read of its property and reused after that. Several follow
 * one pattern: an async lambda sets an _is...InProgress flag, raises CanExecuteChanged, awaits a
 * Task.Run body that catches its own errors, then clears the flag. Anything that needs a window
 * goes through an Action property set by the view.
 */
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using GalaSoft.MvvmLight.Threading;
using Helpers;
using Models;
using Models.Settings;
using Models.Tree.Interfaces;
using ViewModels.Messages;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ViewModel.Messenger;
using ViewModels.Handlers;
using ViewModels.Interfaces;
using Application = System.Windows.Application;
using CommunicatorManager;
using Serilog;
using CallCommunicator;

namespace ViewModels
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase
    {
        #region Commands

        #region RenameGroupCommand

        /// <summary>
        /// Rename group command
        /// </summary>
        public RelayCommand<IGroupNode> RenameGroupCommand
        {
            get
            {
                if (_renameGroupCommand == null)
                {
                    // IsEditable gates the command, so it is disabled for read-only groups and
                    // when no node is passed.
                    _renameGroupCommand = new RelayCommand<IGroupNode>(RenameGroupCommandExecute, IsEditable);
                }

                return _renameGroupCommand;
            }
        }

        private void RenameGroupCommandExecute(IGroupNode groupNode)
        {
            // Runs on a worker thread. Only a ContactGroupNode is renamed; any other node does
            // nothing.
            Task.Run(() =>
            {
                try
                {
                    if (groupNode is ContactGroupNode)
                    {
                        var group = groupNode as ContactGroupNode;
                        string groupName = MessageHandler.ShowInputBox("Rename", "Group name", "");
                        // A null answer (cancel) keeps the old name, while an empty string is
                        // accepted as the new name.
                        if (groupName != null)
                        {
                            // The name is changed before saving and put back if SaveDTO throws, so
                            // the tree keeps no name the save refused. The rethrow reaches the
                            // outer catch, which logs it.
                            var oldName = group.Name;
                            group.Name = groupName;
                            try
                            {
                                group.DTO = GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(group.DTO) as Communicator.Services.DTO.ContactGroup;
                            }
                            catch
                            {
                                group.Name = oldName;
                                throw;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, nameof(RenameGroupCommandExecute));
                }
            });
        }

        #region IsEditable

        private bool IsEditable(IGroupNode groupNode)
        {
            // A null node counts as not editable, which keeps commands disabled when no parameter
            // is bound.
            return groupNode != null && groupNode.Editable;
        }
        #endregion

        #endregion

        #region NewContactCommand

        /// <summary>
        /// Gets the NewContactCommand.
        /// </summary>
        public RelayCommand<IGroupNode> NewContactCommand
        {
            get
            {
                if (_newContactCommand == null)
                {
                    _newContactCommand = new RelayCommand<IGroupNode>(async (IGroupNode group) =>
                    {
                        // The flag is checked again inside the lambda, which covers a call that
                        // arrives before CanExecute has been queried again.
                        if (_isNewContactInProgress) return;
                        _isNewContactInProgress = true;
                        _newContactCommand.RaiseCanExecuteChanged();
                        await NewContactCommandExecute(group);

                        // No try/finally is needed here: NewContactCommandExecute catches inside
                        // its task, so the await returns normally and the flag is always cleared.
                        _isNewContactInProgress = false;
                        _newContactCommand.RaiseCanExecuteChanged();
                    },
                        (IGroupNode group) => CanExecuteNewContact(group) && !_isNewContactInProgress);
                }

                return _newContactCommand;

            }
        }

        private bool CanExecuteNewContact(IGroupNode groupNode)
        {
            // An editable group that has a group key takes no new contacts. Any other group only
            // has to be non-null and editable.
            if (groupNode is ContactGroupNode group)
            {
                if (group.Editable && group.HasGroupKey)
                {
                    return false;
                }
            }
            return groupNode != null && groupNode.Editable;
        }

        private Task NewContactCommandExecute(IGroupNode groupNode)
        {
            return Task.Run(() =>
            {
                try
                {
                    var group = groupNode as ContactGroupNode;

                    string name = MessageHandler.ShowInputBox("New contact", "Contact name", "");

                    // A null or empty name cancels.
                    if (!string.IsNullOrEmpty(name))
                    {
                        // The contact is saved first, and the returned DTO carries the ID that the
                        // loop below compares.
                        var contactDto = new Communicator.Services.DTO.Contact { CompanyID = GlobalProperty.CurrentCompany.Id };
                        contactDto.ContactName = name;
                        contactDto.ContactGroupID = group.DTO.ID;
                        contactDto = GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(contactDto) as Communicator.Services.DTO.Contact;
                        // The saved DTO joins the group's DTO list. The loop then creates a tree
                        // element for every DTO contact that has no element yet, and cElement ends
                        // as the last one created, which is normally the new contact.
                        group.DTO.Contacts.Add(contactDto);
                        group.IsExpanded = true;
                        ContactElement cElement = null;
                        foreach (var contact in group.DTO.Contacts.ToList())
                        {
                            if (!group.Members.Cast<ContactElement>().Any(c => c.DTO.ID == contact.ID))
                            {
                                cElement = GlobalProperty.CurrentContext.CommunicatorHandler.CreateContactElement(group, contact.ContactName);
                                cElement.DTO = contact;
                            }
                        }
                        GlobalProperty.UpdateElements();

                        // The new contact opens for editing with isNew true after the elements are
                        // refreshed.
                        if (cElement != null)
                        {
                            EditContactCommandExecute(cElement, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, nameof(NewContactCommandExecute));
                }
            });
        }
        #endregion

        #region DeleteGroupCommand

        /// <summary>
        /// Gets the DeleteGroupCommand.
        /// </summary>
        public RelayCommand<IGroupNode> DeleteGroupCommand
        {
            get
            {
                if (_deleteGroupCommand == null)
                {
                    _deleteGroupCommand = new RelayCommand<IGroupNode>(
                        async (IGroupNode group) => {
                            // Same in-progress guard as NewContactCommand, using its own flag.
                            if (_isDeleteGroupInProgress) return;
                            _isDeleteGroupInProgress = true;
                            _deleteGroupCommand.RaiseCanExecuteChanged();
                            await DeleteGroupCommandExecute(group);
                            _isDeleteGroupInProgress = false;
                            _deleteGroupCommand.RaiseCanExecuteChanged();
                        }
                        , (IGroupNode group) => IsEditable(group) && !_isDeleteGroupInProgress);
                }

                return _deleteGroupCommand;
            }
        }

        private Task DeleteGroupCommandExecute(IGroupNode groupNode)
        {
            return Task.Run(() =>
            {
                try
                {
                    var group = groupNode as ContactGroupNode;
                    if (group != null)
                    {
                        // Only a ContactGroupNode is deleted, and only after the user answers yes.
                        // Example question: Delete 'Friends' ? with 'Delete' translated.
                        if (MessageHandler.ShowDialogMessage("Delete", string.Format("{0} '{1}' ?", StaticTranslations.Instance.Translate("Delete"), group.Name), ButtonsEnum.YesNo, ImageEnum.Question))
                        {
                            // Only editable contacts that belong to this group alone are removed
                            // with it; a contact that is also in another group stays.
                            IList<IContactNode> contactsToRemove = GlobalProperty.CurrentContext.DataContext.ContactElements.Where(a => a.ContainsGroup(group) && a.Editable && a.CountGroups <= 1).ToList();
                            foreach (var contact in contactsToRemove)
                            {
                                // For each of those contacts, custom phones used by no other
                                // contact are removed from PhoneItems. This happens first, while
                                // the contacts are still there to match against.
                                var phonesToRemove =
                                    GlobalProperty.CurrentContext.DataContext.PhoneItems.Where(
                                        p => p.ContactElements.Contains(contact) && p.IsCustomPhone && p.ContactElements.Count <= 1).ToList();
                                phonesToRemove.ForEach((item) => GlobalProperty.CurrentContext.DataContext.PhoneItems.Remove(item));
                            }

                            // The same filter runs again, this time to remove the contacts
                            // themselves from ContactElements.
                            var contactsToRemov = GlobalProperty.CurrentContext.DataContext.ContactElements.Where(b => b.ContainsGroup(group) && b.Editable && b.CountGroups <= 1).ToList();
                            contactsToRemov.ForEach((item) => GlobalProperty.CurrentContext.DataContext.ContactElements.Remove(item));

                            // RemoveCustomContact is given the group itself, and UpdateElements
                            // then refreshes the elements.
                            GlobalProperty.CurrentContext.CommunicatorHandler.RemoveCustomContact(group);
                            GlobalProperty.UpdateElements();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, nameof(DeleteGroupCommandExecute));
                }
            });
        }
        #endregion

        #region EditContactCommand
        /// <summary>
        /// Gets the EditContactCommand.
        /// </summary>
        public RelayCommand<IContactNode> EditContactCommand
        {
            get
            {
                if (_editContactCommand == null)
                {
                    _editContactCommand = new RelayCommand<IContactNode>(async (IContactNode contact) =>
                    {
                        if (_isEditContactInProgress) return;
                        _isEditContactInProgress = true;
                        _editContactCommand.RaiseCanExecuteChanged();
                        // false marks an existing contact; NewContactCommandExecute passes true
                        // for a contact it has just created.
                        await EditContactCommandExecute(contact, false);

                        _isEditContactInProgress = false;
                        _editContactCommand.RaiseCanExecuteChanged();
                    }
                        , (IContactNode contact) => CanEditContact(contact) && !_isEditContactInProgress);
                }

                return _editContactCommand;
            }
        }

        /// <summary>
        /// Set by the view. When it is null, the contact is still stored in ContactToEdit but
        /// nothing opens.
        /// </summary>
        public Action<IContactNode> EditContactAction { get; set; }

        private Task EditContactCommandExecute(IContactNode contactNode, bool isNew)
        {
            return Task.Run(() =>
            {
                try
                {
                    var contact = contactNode as ContactElement;
                    contact.IsNew = isNew;
                    // ContactToEdit is set before EditContactAction runs, so it is already in
                    // place when the action is called.
                    GlobalProperty.ContactToEdit = contact;
                    if (EditContactAction != null)
                    {
                        EditContactAction(contact);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, nameof(EditContactCommandExecute));
                }
            });
        }


        private bool CanEditContact(IContactNode contactNode)
        {

            if (contactNode is ContactElement)
            {
                var contact = contactNode as ContactElement;
                // An editable contact in exactly one group, where that group has a group key,
                // cannot be edited; otherwise Editable alone decides. Example: an editable contact
                // whose only parent is a keyed group gives false, and the same contact in two
                // groups gives true.
                if (contact.Editable && contact.Parents.Count() == 1)
                {
                    var group = contact.Parents.FirstOrDefault() as ContactGroupNode;
                    if (group != null)
                    {
                        if (group.HasGroupKey)
                            return false;
                    }

                }

            }
            return contactNode != null && contactNode.Editable;
        }

        /// <summary>
        /// Same test as the group overload; DeleteContactCommand uses it as its can-execute.
        /// </summary>
        private bool IsEditable(IContactNode contactNode)
        {
            return contactNode != null && contactNode.Editable;
        }
        #endregion

        #region DeleteContactCommand
        /// <summary>
        /// Gets the DeleteContactCommand.
        /// </summary>
        public RelayCommand<IContactNode> DeleteContactCommand
        {
            get
            {
                if (_deleteContactCommand == null)
                {
                    _deleteContactCommand = new RelayCommand<IContactNode>(
                        async (IContactNode contact) => {
                            if (_isDelteContactInProgress) return;
                            _isDelteContactInProgress = true;
                            _deleteContactCommand.RaiseCanExecuteChanged();
                            await DeleteContactCommandExecute(contact);
                            _isDelteContactInProgress = false;
                            _deleteContactCommand.RaiseCanExecuteChanged();
                        }
                        , (IContactNode contact) => IsEditable(contact) && !_isDelteContactInProgress);
                }

                return _deleteContactCommand;
            }
        }



        private Task DeleteContactCommandExecute(IContactNode contactNode)
        {
            return Task.Run(() =>
            {
                try
                {
                    var contact = contactNode as ContactElement;
                    if (contact != null)
                    {
                        if (MessageHandler.ShowDialogMessage("Delete", string.Format("{0} '{1}' ?", StaticTranslations.Instance.Translate("Delete"), contact.Name), ButtonsEnum.YesNo, ImageEnum.Question))
                        {
                            // Only the first ContactGroupNode parent loses the contact, and
                            // RemoveCustomContact is then called for the contact whether or not a
                            // group was found.
                            var group = contact.Parents.OfType<ContactGroupNode>().FirstOrDefault();
                            if (group != null)
                            {
                                group.RemoveContact(contact);
                            }
                            GlobalProperty.CurrentContext.CommunicatorHandler.RemoveCustomContact(contact);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, nameof(DeleteContactCommandExecute));
                }
            });
        }
        #endregion

        #region ExpandCommand

        /// <summary>
        /// Gets the ExpandCommand.
        /// </summary>
        public RelayCommand<IExpandableNode> ExpandCommand
        {
            get
            {
                if (_expandCommand == null)
                {
                    _expandCommand = new RelayCommand<IExpandableNode>(
                        async item => {
                            // The four expand and collapse commands all pass the same
                            // _isExpandingInProgress getter to RelayCommandHelper, each with 30 as
                            // the last argument.
                            await RelayCommandHelper.RunMethodAsync<IExpandableNode, bool>(() => _isExpandingInProgress, _expandCommand , () => ExpandCommandExecute(item), 30);
                        }
                        ,
                        item => RelayCommandHelper.GetCanExecuteBool(() => _isExpandingInProgress));
                }

                return _expandCommand;
            }

        }

        private void ExpandCommandExecute(IExpandableNode node)
        {
            // ExpandSubItems runs on another task, and this method returns without waiting for it.
            Task.Run(() =>
            {
                if (node != null)
                {
                    ExpandSubItems(node, true);
                }
            });
        }
        #endregion

        #region ExpandAllCommand
        /// <summary>
        /// Gets the ExpandAllCommand.
        /// </summary>
        public RelayCommand ExpandAllCommand
        {
            get
            {
                if (_expandAllCommand == null)
                {
                    _expandAllCommand = new RelayCommand(
                        async () => {
                            await RelayCommandHelper.RunMethodAsync(() => _isExpandingInProgress, _expandAllCommand, () => ExpandAllCommandExecute(), 30);
                        }
                        , () => RelayCommandHelper.GetCanExecuteBool(() => _isExpandingInProgress));
                }
                return _expandAllCommand;
            }
        }

        private void ExpandAllCommandExecute()
        {
            Task.Run(() =>
            {

                // The wait cursor is set and later cleared on the UI thread through
                // CheckBeginInvokeOnUI, because Mouse.OverrideCursor belongs to the UI thread. The
                // tree walk itself stays on the worker thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                });
                // Each top-level group is expanded together with all of its subgroups; null
                // entries are skipped.
                foreach (var element in GlobalProperty.CurrentContext.DataContext.Groups)
                {
                    if (element != null)
                    {
                        ExpandSubItems(element, true);
                    }
                }
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Mouse.OverrideCursor = null;
                });
            });
        }
        #endregion

        #region CollapseCommand

        /// <summary>
        /// Gets the CollapseCommand.
        /// </summary>
        public RelayCommand<IExpandableNode> CollapseCommand
        {
            get
            {
                if (_collapseCommand == null)
                {
                    _collapseCommand = new RelayCommand<IExpandableNode>(
                        async item => {
                            await RelayCommandHelper.RunMethodAsync<IExpandableNode, bool>(() => _isExpandingInProgress, _collapseCommand, () => CollapseCommandExecute(item), 30);
                        }
                        , item => !_isExpandingInProgress);
                }

                return _collapseCommand;
            }
        }

        private void CollapseCommandExecute(IExpandableNode node)
        {
            Task.Run(() =>
            {
                if (node != null)
                {
                    ExpandSubItems(node, false);
                }
            });
        }
        #endregion

        #region CollapseAllCommand
        /// <summary>
        /// Gets the CollapseAllCommand.
        /// </summary>
        public RelayCommand CollapseAllCommand
        {
            get
            {
                if (_collapseAllCommand == null)
                {
                    _collapseAllCommand = new RelayCommand(
                        async () => {
                            await RelayCommandHelper.RunMethodAsync(() => _isExpandingInProgress, _collapseAllCommand, () => CollapseAllCommandExecute(), 30);
                        }
                        , () => RelayCommandHelper.GetCanExecuteBool(() => _isExpandingInProgress));
                }
                return _collapseAllCommand;
            }
        }

        private void CollapseAllCommandExecute()
        {
            // Mirrors ExpandAllCommandExecute, passing false to collapse every group and subgroup.
            Task.Run(() =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                });
                foreach (var element in GlobalProperty.CurrentContext.DataContext.Groups)
                {
                    if (element != null)
                    {
                        ExpandSubItems(element, false);
                    }
                }
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Mouse.OverrideCursor = null;
                });
            });
        }
        #endregion

        #region GroupEmailCommand
        /// <summary>
        /// Gets the GroupEmailCommand.
        /// </summary>
        public RelayCommand<IGroupNode> GroupEmailCommand
        {
            get
            {
                if (_groupEmailCommand == null)
                {
                    _groupEmailCommand = new RelayCommand<IGroupNode>(
                        async (IGroupNode group) => {
                            if (_isGroupEmailInProgress) return;
                            _isGroupEmailInProgress = true;
                            _groupEmailCommand.RaiseCanExecuteChanged();
                            await GroupEmailCommandExecute(group);
                            _isGroupEmailInProgress = false;
                            _groupEmailCommand.RaiseCanExecuteChanged();
                        }
                        , (IGroupNode group) => !_isGroupEmailInProgress);
                }

                return _groupEmailCommand;
            }
        }

        /// <summary>
        /// Collects every e-mail address in the group's subtree and opens the mail client with
        /// them, all on a worker thread.
        /// </summary>
        private Task GroupEmailCommandExecute(IGroupNode groupNode)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (groupNode != null)
                    {
                        StringBuilder emailAddressString = new StringBuilder();

                        // Takes the contacts of the whole subtree and the non-empty e-mail
                        // addresses of their phones, with duplicates removed and the rest sorted.
                        // Example: b@x, a@x and a@x give a@x;b@x.
                        var emails = this.GetAllContacts(groupNode)
                            .SelectMany(c => c.Phones.Where(p => !string.IsNullOrEmpty(p.Email))).Select(x => x.Email).Distinct().OrderBy(x => x);
                        foreach (var email in emails)
                        {
                            // The ';' goes between addresses, never before the first one.
                            if (emailAddressString.Length > 0)
                            {
                                emailAddressString.Append(";");
                            }
                            emailAddressString.Append(email);
                        }

                        // With no address at all, no mail client is opened.
                        if (emailAddressString.Length > 0)
                        {
                            try
                            {
                                OpenEmailClient(emailAddressString.ToString());
                            }
                            catch (Exception ex)
                            {
                                // This marker separates a failure to open the client from a
                                // failure while collecting addresses, which is logged below.
                                Logger.LogError(ex, nameof(GroupEmailCommandExecute) + "(IGroupNode groupNode) 1. ex");
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, nameof(GroupEmailCommandExecute) + "(IGroupNode groupNode) 2. ex");
                }
            });
        }

        /// <summary>
        /// Gets all contacts of a group
        /// </summary>
        /// <param name="groupNode"></param>
        /// <returns></returns>
        private List<IContactNode> GetAllContacts(IGroupNode groupNode)
        {
            // Depth-first. A contact reached through two subgroups is added twice; the Distinct on
            // addresses in GroupEmailCommandExecute absorbs this.
            List<IContactNode> contacts = new List<IContactNode>();

            foreach (ITreeNode item in groupNode.Members)
            {
                IContactNode elem = item as IContactNode;
                if (elem != null)
                {
                    contacts.Add(elem);
                }
                else
                {
                    // Members that are neither a contact nor a group are skipped.
                    var grp = item as IGroupNode;
                    if (grp != null)
                    {
                        contacts.AddRange(GetAllContacts(grp));
                    }
                }

            }

            return contacts;
        }
        #endregion

        #region GroupSMSCommand
        /// <summary>
        /// Gets the GroupSMSCommand.
        /// </summary>
        public RelayCommand<IGroupNode> GroupSMSCommand
        {
            get
            {
                if (_groupSMSCommand == null)
                {
                    _groupSMSCommand = new RelayCommand<IGroupNode>(
                        async (IGroupNode group) => {
                            if (_isGroupSMSInProgress) return;
                            _isGroupSMSInProgress = true;
                            _groupSMSCommand.RaiseCanExecuteChanged();
                            await GroupSMSCommandExecute(group);
                            _isGroupSMSInProgress = false;
                            _groupSMSCommand.RaiseCanExecuteChanged();
                        }
                        , (IGroupNode group) => !_isGroupSMSInProgress);
                }

                return _groupSMSCommand;
            }
        }

        private Task GroupSMSCommandExecute(IGroupNode groupNode)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (groupNode != null)
                    {
                        // GroupSMS runs inside this worker task, including its call to
                        // OpenChooseSMSFunc.
                        GroupSMS(groupNode);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, nameof(GroupSMSCommandExecute));
                }
            });
        }
        #endregion

        #region OpenWatchCommand

        /// <summary>
        /// Gets the OpenWatchCommand.
        /// </summary>
        public RelayCommand<IContactNode> OpenWatchCommand
        {
            get
            {
                if (_openWatchCommand == null)
                {
                    // No can-execute test is given, so every node, null included, is handed to
                    // OpenWatchViewAction.
                    _openWatchCommand = new RelayCommand<IContactNode>(WatchCommandExecute);
                }

                return _openWatchCommand;
            }
        }

        /// <summary>
        /// Set by the view; when it is null the command does nothing.
        /// </summary>
        public Action<IContactNode> OpenWatchViewAction { get; set; }

        private void WatchCommandExecute(IContactNode node)
        {
            if (OpenWatchViewAction != null)
            {
                OpenWatchViewAction(node);
            }
        }
        #endregion

        #region EditWatchesCommand

        /// <summary>
        /// Gets the EditWatchesCommand.
        /// </summary>
        public RelayCommand EditWatchesCommand
        {
            get
            {
                if (_editWatchesCommand == null)
                {
                    _editWatchesCommand = new RelayCommand(OpenEditWatches);
                }

                return _editWatchesCommand;
            }
        }

        public void OpenEditWatches()
        {
            // Without the ChangeWatch right nothing happens. The message naming the watch tab is
            // sent before the settings window opens.
            if (GlobalProperty.HaveAccess(Functions.ChangeWatch))
            {
                Messenger.Default.Send<OpenSettingsMessage>(new OpenSettingsMessage(Tab.Watch));
                OpenSettingsWindow();
            }
        }
        #endregion

        #region ShowOverviewCommand
        /// <summary>
        /// Gets the ShowOverviewCommand.
        /// </summary>
        public RelayCommand ShowOverviewCommand
        {
            get
            {
                if (_showOverviewCommand == null)
                {
                    _showOverviewCommand = new RelayCommand(ShowOverview);
                }

                return _showOverviewCommand;
            }
        }

        public Action ShowOverviewAction { get; set; }

        public void ShowOverview()
        {
            // Also reached through MainShowOverviewMessage. It does nothing until the view has set
            // ShowOverviewAction.
            if (ShowOverviewAction != null)
            {
                ShowOverviewAction();
            }
        }
        #endregion

        #region CloseOverviewCommand

        /// <summary>
        /// Gets the CloseOverviewCommand.
        /// </summary>
        public RelayCommand CloseOverviewCommand
        {
            get
            {
                if (_closeOverviewCommand == null)
                {
                    _closeOverviewCommand = new RelayCommand(CloseOverview);
                }

                return _closeOverviewCommand;
            }
        }

        public void CloseOverview()
        {
            // UnloadOldCompany also calls this when the shown company changes.
            if (CloseOverviewAction != null)
            {
                CloseOverviewAction();
            }
        }
        #endregion

        #region ShowSwicthesCommand
        /// <summary>
        /// Gets the ShowSwicthesCommand.
        /// </summary>
        public RelayCommand ShowSwicthesCommand
        {
            get
            {
                if (_showSwicthesCommand == null)
                {
                    _showSwicthesCommand = new RelayCommand(async () => {
                        await RelayCommandHelper.RunMethodAsync(() => ShowSwicthesCommand, _showSwicthesCommand, () => ShowSwicthes(), 30);
                    }
                    , () => RelayCommandHelper.GetCanExecuteBool(() => ShowSwicthesCommand));
                }

                return _showSwicthesCommand;
            }
        }

        public Action ShowSwitchesAction { get; set; }

        private void ShowSwicthes()
        {
            // Does nothing until the view sets ShowSwitchesAction.
            if (ShowSwitchesAction != null) ShowSwitchesAction();
        }
        #endregion

        #region TranslateCommand
        /// <summary>
        /// Gets the TranslateCommand.
        /// </summary>
        public RelayCommand TranslateCommand
        {
            get
            {
                if (_translateCommand == null)
                {
                    _translateCommand = new RelayCommand(TranslateCommandExecute);
                }

                return _translateCommand;
            }
        }

        public void TranslateCommandExecute()
        {
            // Every receiver registered for NotificationMessage gets this one, with the text
            // "Translate".
            Messenger.Default.Send<NotificationMessage>(new NotificationMessage("Translate"));
        }
        #endregion

        #region RestoreQueueWindowsCommand

        /// <summary>
        /// Gets the RestoreQueueWindowsCommand.
        /// </summary>
        public RelayCommand RestoreQueueWindowsCommand
        {
            get
            {
                if (_restoreQueueWindowsCommand == null)
                {
                    _restoreQueueWindowsCommand = new RelayCommand(RestoreQueueWindows);
                }

                return _restoreQueueWindowsCommand;
            }
        }

        public Action RestoreQueueWindowsAction { get; set; }

        /// <summary>
        /// Also reached through MainRestoreQueueWindowsMessage.
        /// </summary>
        public void RestoreQueueWindows()
        {
            if (RestoreQueueWindowsAction != null)
            {
                RestoreQueueWindowsAction();
            }
        }
        #endregion

        #region CreateQueueWindowCommand

        /// <summary>
        /// Gets the CreateQueueWindowCommand.
        /// </summary>
        public RelayCommand<QueueElement> CreateQueueWindowCommand
        {
            get
            {
                if (_createQueueWindowCommand == null)
                {
                    _createQueueWindowCommand = new RelayCommand<QueueElement>(CreateQueueWindow);
                }

                return _createQueueWindowCommand;
            }
        }

        /// <summary>
        /// Set by the view. The window is still added to the company settings when it is null.
        /// </summary>
        public Action<QueueWindow> CreateQueueWindowAction { get; set; }

        private void CreateQueueWindow(QueueElement queue)
        {
            IDataContext dataContext = GlobalProperty.CurrentContext.DataContext;
            // A new settings group from NewGroup(null) backs the window, which is tied to the
            // current company. The queue number comes from the queue's Name, which must parse as
            // an int, or int.Parse throws and no window is created.
            QueueWindow model = new QueueWindow(Communicator.Services.DTO.SettingGroup.NewGroup(null), dataContext)
            {
                CompanyID = GlobalProperty.CurrentCompany.Id,
                Queue = int.Parse((queue.Name)),
            };
            // A window with no stored state gets a default size of 300 by 350.
            if (string.IsNullOrEmpty(model.Position.WindowState))
            {
                model.Position.Width = 300;
                model.Position.Height = 350;
            }
            // The window is added to the current company's settings before it is handed to the
            // view to show.
            GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.AddQueueWindow(model);
            if (CreateQueueWindowAction != null)
            {
                CreateQueueWindowAction(model);
            }


        }
        #endregion

        #endregion

    }
}

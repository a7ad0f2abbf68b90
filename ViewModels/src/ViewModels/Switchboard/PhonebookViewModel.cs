/*
 * The switchboard's phone books (the contact groups keyed Switchboard_globalphonebook /
 * Switchboard_phonebook): search, call, new / edit / delete contacts saved on the server, and an
 * SMS to the mobiles of the contacts shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using ViewModels.Globals;
using ViewModels.Messages;
using ContactPhone = Communicator.Services.DTO.ContactPhone;

namespace ViewModels.Switchboard
{
    /// <summary>
    /// Lists the contacts of both kinds of phonebook group, filtered by the chosen book and the
    /// search text, and backs the contact editor and the group-SMS window. Groups, Contacts and the
    /// SMS numbers are recomputed on every read, so RaiseContacts is what refreshes the view. It
    /// runs when the book or search changes, after a save or delete, when the window opens, and
    /// when the messenger reports that custom contacts finished loading.
    /// </summary>
    public class PhonebookViewModel : ViewModelBase
    {
        /// <summary>
        /// Groups with either key count as phonebooks; a book created here for the user gets
        /// PhonebookKey.
        /// </summary>
        public const string GlobalPhonebookKey = "Switchboard_globalphonebook";
        public const string PhonebookKey = "Switchboard_phonebook";

        private ContactGroupNode _selectedGroup;
        private PhonebookContact _selectedContact;
        private string _searchText;
        private Contact _editContact;
        private string _smsText;
        private string _smsFrom;
        private RelayCommand _newContactCommand, _editContactCommand, _deleteContactCommand, _saveContactCommand, _cancelEditCommand,
            _addPhoneCommand, _openGroupSMSCommand, _sendGroupSMSCommand, _closeCommand;
        private RelayCommand<ContactPhone> _removePhoneCommand;
        private RelayCommand<IPhoneItem> _makeCallCommand;

        public PhonebookViewModel(IGlobalProperty globalProperty, IGlobalPhoneControl globalPhoneControl)
        {
            GlobalProperty = globalProperty;
            GlobalPhoneControl = globalPhoneControl;
            // When custom contacts finish loading, this message re-raises the contact and SMS
            // lists.
            Messenger.Default.Register<OnCustomContactsLoadEndedMessage>(this, m => RaiseContacts());
        }

        public IGlobalProperty GlobalProperty { get; }
        public IGlobalPhoneControl GlobalPhoneControl { get; }
        private IDataContext DataContext => GlobalProperty.CurrentContext.DataContext;

        public List<ContactGroupNode> Groups => DataContext.Groups.OfType<ContactGroupNode>()
            .Where(g => g.DTO.GroupKey == GlobalPhonebookKey || g.DTO.GroupKey == PhonebookKey).OrderBy(g => g.Name).ToList();

        /// <summary>The book shown; none shows every book.</summary>
        public ContactGroupNode SelectedGroup { get => _selectedGroup; set { if (Set(ref _selectedGroup, value)) RaiseContacts(); } }
        /// <summary>
        /// Set returns true only on a real change, so the lists are re-raised only then; the same
        /// holds for SelectedGroup above.
        /// </summary>
        public string SearchText { get => _searchText; set { if (Set(ref _searchText, value)) RaiseContacts(); } }
        public PhonebookContact SelectedContact { get => _selectedContact; set => Set(ref _selectedContact, value); }

        /// <summary>The contacts of the book shown whose name, company or numbers hold the search text.</summary>
        public List<PhonebookContact> Contacts => (SelectedGroup == null ? Groups : new List<ContactGroupNode> { SelectedGroup })
            .SelectMany(g => g.AllMembers.OfType<PhonebookContact>()).Where(Matches).OrderBy(c => c.Name).ToList();

        /// <summary>The copy edited in the edit window.</summary>
        public Contact EditContact { get => _editContact; private set => Set(ref _editContact, value); }
        /// <summary>
        /// Holds copies made in OpenEditor, so cancelling the editor leaves the contact's own
        /// phones untouched.
        /// </summary>
        public ObservableCollection<ContactPhone> EditPhones { get; } = new ObservableCollection<ContactPhone>();

        /// <summary>
        /// Follows the current filter: it takes the mobile extensions of the contacts shown, drops
        /// blanks and merges duplicates, so two contacts sharing one mobile yield one number.
        /// </summary>
        public List<string> SMSNumbers => Contacts.SelectMany(c => c.PhonesAllMine.Where(p => p.IsMobile).Select(p => p.Extension)).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
        public string SMSNumbersText => string.Join("; ", SMSNumbers);
        public string SMSText { get => _smsText; set => Set(ref _smsText, value); }
        public string SMSFrom { get => _smsFrom; set => Set(ref _smsFrom, value); }

        public Action OpenEditWindowAction { get; set; }
        public Action CloseWindowAction { get; set; }
        public Action OpenGroupSMSWindowAction { get; set; }
        public Action CloseEditPhonebookAction { get; set; }
        public Action CloseGroupSMSWindowAction { get; set; }

        public RelayCommand NewContactCommand => _newContactCommand ??= new RelayCommand(() => OpenEditor(null));
        public RelayCommand EditContactCommand => _editContactCommand ??= new RelayCommand(() => OpenEditor(SelectedContact), () => SelectedContact != null);
        public RelayCommand DeleteContactCommand => _deleteContactCommand ??= new RelayCommand(() => DeleteContact(SelectedContact), () => SelectedContact != null);
        public RelayCommand SaveContactCommand => _saveContactCommand ??= new RelayCommand(() => SaveContact());
        public RelayCommand CancelEditCommand => _cancelEditCommand ??= new RelayCommand(() => CloseEditPhonebookAction?.Invoke());
        /// <summary>
        /// A new phone belongs to the current company and to the edited contact, with ContactID 0
        /// while the contact is still new.
        /// </summary>
        public RelayCommand AddPhoneCommand => _addPhoneCommand ??= new RelayCommand(() => EditPhones.Add(new ContactPhone { CompanyID = DataContext.CurrentCompany.Id, ContactID = EditContact?.ID ?? 0 }));
        public RelayCommand<ContactPhone> RemovePhoneCommand => _removePhoneCommand ??= new RelayCommand<ContactPhone>(p => EditPhones.Remove(p), p => p != null);
        public RelayCommand<IPhoneItem> MakeCallCommand => _makeCallCommand ??= new RelayCommand<IPhoneItem>(p => GlobalPhoneControl.MakeCall(p), p => p != null);
        public RelayCommand OpenGroupSMSCommand => _openGroupSMSCommand ??= new RelayCommand(() => OpenGroupSMSWindowAction?.Invoke());
        /// <summary>
        /// The window closes only when SendGroupSMS reports success; otherwise it stays open and
        /// the text is kept.
        /// </summary>
        public RelayCommand SendGroupSMSCommand => _sendGroupSMSCommand ??= new RelayCommand(async () => { if (await SendGroupSMS()) CloseGroupSMSWindowAction?.Invoke(); });
        public RelayCommand CloseCommand => _closeCommand ??= new RelayCommand(() => CloseWindowAction?.Invoke());

        /// <summary>
        /// Clears the search, re-reads the books and contacts, then broadcasts the window state
        /// with false; WindowIsClosing sends true.
        /// </summary>
        public void WindowIsOpen()
        {
            SearchText = null;
            RaisePropertyChanged(nameof(Groups));
            RaiseContacts();
            Messenger.Default.Send(new PhoneBookWindowStateMessage(false));
        }

        public void WindowIsClosing()
        {
            Messenger.Default.Send(new PhoneBookWindowStateMessage(true));
        }

        public void RaiseGroupSMSProperties()
        {
            // ??= fills SMSFrom only while it is null, so a sender the user typed, even an empty
            // one, survives refreshes; the default is the selected contact's SMS mobile, else
            // WlCompany.
            SMSFrom ??= GlobalProperty.SelectedContact?.MobileForSMS?.Mobile ?? GlobalProperty.WlCompany;
            RaisePropertyChanged(nameof(SMSNumbers));
            RaisePropertyChanged(nameof(SMSNumbersText));
            RaisePropertyChanged(nameof(SMSFrom));
        }

        /// <summary>
        /// Works on a fresh Contact rather than on the stored DTO. A null contact means a new one
        /// with ID 0, placed in the selected book, or 0 when no book is selected.
        /// </summary>
        public void OpenEditor(PhonebookContact contact)
        {
            var dto = contact?.DTO;
            EditContact = new Contact
            {
                ID = dto?.ID ?? 0,
                CompanyID = DataContext.CurrentCompany.Id,
                ContactGroupID = dto?.ContactGroupID ?? SelectedGroup?.ID ?? 0,
                ContactName = dto?.ContactName,
                CustomCompanyName = dto?.CustomCompanyName,
                Address = dto?.Address,
            };
            EditPhones.Clear();
            // Phones are copied field by field for the same reason as the contact: edits stay
            // local until they are saved.
            foreach (var phone in dto?.Phones ?? new List<ContactPhone>())
                EditPhones.Add(new ContactPhone { ID = phone.ID, CompanyID = phone.CompanyID, ContactID = phone.ContactID, Name = phone.Name, Extension = phone.Extension, Email = phone.Email, IsMobile = phone.IsMobile });
            OpenEditWindowAction?.Invoke();
        }

        /// <summary>Stores the edited contact in its book (the user's own book is made when there is none) and shows it.</summary>
        public bool SaveContact()
        {
            // A missing name returns false without closing the editor.
            if (EditContact == null || string.IsNullOrWhiteSpace(EditContact.ContactName))
                return false;
            try
            {
                var handler = GlobalProperty.CurrentContext.CommunicatorHandler;
                // The book is chosen in this order: the contact's own book if it is still a listed
                // phonebook, then the selected book, then the first book by name, then a new
                // personal book made on the server. With no phonebooks at all and nothing
                // selected, saving creates the user's Phonebook.
                var group = Groups.FirstOrDefault(g => g.ID == EditContact.ContactGroupID) ?? SelectedGroup ?? Groups.FirstOrDefault() ?? NewPhonebook();
                EditContact.ContactGroupID = group.ID;
                EditContact.LastEdit = DateTime.UtcNow;
                EditContact.LastEditUser = GlobalProperty.Employee?.Name;
                // Rows left with a blank number are dropped rather than saved.
                EditContact.Phones = EditPhones.Where(p => !string.IsNullOrWhiteSpace(p.Extension)).ToList();
                // The server's answer is used when it is a Contact; otherwise the edited copy is
                // used.
                var saved = handler.SaveDTO(EditContact) as Contact ?? EditContact;
                // Any node with the saved ID is removed from its group first, so an edited
                // contact, even one moved to another book, is not listed twice.
                var existing = DataContext.Groups.OfType<ContactGroupNode>().SelectMany(g => g.AllMembers.OfType<PhonebookContact>().Select(c => new { g, c })).FirstOrDefault(x => x.c.ID == saved.ID);
                existing?.g.RemoveContact(existing.c);
                var contact = new PhonebookContact(saved, DataContext);
                group.AddContact(contact);
                // TryAdd keeps any entry already stored under an extension; only numbers not yet
                // known are added.
                contact.PhonesAllMine.ForEach(p => DataContext.AllPhonesDictionary.TryAdd(p.Extension, p));
                SelectedContact = contact;
                RaiseContacts();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "PhonebookViewModel.SaveContact()");
                return false;
            }
            CloseEditPhonebookAction?.Invoke();
            return true;
        }

        /// <summary>
        /// The server delete comes first; if it throws, the contact stays in its books and the
        /// error is only logged. Otherwise the contact is removed from every parent group.
        /// </summary>
        public void DeleteContact(PhonebookContact contact)
        {
            try
            {
                GlobalProperty.CurrentContext.CommunicatorHandler.RemoveDTO(contact.DTO);
                contact.Parents.ForEach(g => g.RemoveContact(contact));
                SelectedContact = null;
                RaiseContacts();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "PhonebookViewModel.DeleteContact()");
            }
        }

        public async System.Threading.Tasks.Task<bool> SendGroupSMS()
        {
            var numbers = SMSNumbers;
            // Nothing is sent without at least one number and some text; the text is cleared only
            // after a successful send, so a failed message stays for another try.
            if (!numbers.Any() || string.IsNullOrWhiteSpace(SMSText))
                return false;
            bool sent = await GlobalPhoneControl.SendSMS(numbers.ToArray(), SMSFrom, SMSText);
            if (sent)
                SMSText = string.Empty;
            return sent;
        }

        private ContactGroupNode NewPhonebook()
        {
            // Creates a personal book for the current employee, named by translating Phonebook,
            // and saves it on the server; the saved group is used when the answer is a
            // ContactGroup, else the local DTO.
            var dto = new ContactGroup { CompanyID = DataContext.CurrentCompany.Id, EmployeeID = GlobalProperty.Employee?.ID, GroupName = StaticTranslations.Instance.Translate("Phonebook"), GroupKey = PhonebookKey };
            var group = new ContactGroupNode(GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(dto) as ContactGroup ?? dto, DataContext);
            DataContext.Groups.Add(group);
            // Groups is recomputed on read, so raising it makes the new book appear in the view.
            RaisePropertyChanged(nameof(Groups));
            return group;
        }

        private bool Matches(PhonebookContact contact)
        {
            // A blank search matches every contact. The text is trimmed, so ' 0612 ' searches for
            // 0612; name and company are compared case-insensitively, and numbers with an ordinal
            // Contains.
            if (string.IsNullOrWhiteSpace(SearchText))
                return true;
            string text = SearchText.Trim();
            return (contact.Name ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (contact.DTO.CustomCompanyName ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || contact.PhonesAllMine.Any(p => (p.Extension ?? "").Contains(text));
        }

        private void RaiseContacts()
        {
            RaisePropertyChanged(nameof(Contacts));
            // Also refreshes the SMS properties, since they depend on the contacts shown; this can
            // set SMSFrom while it is still null.
            RaiseGroupSMSProperties();
        }
    }
}

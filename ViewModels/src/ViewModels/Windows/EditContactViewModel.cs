/*
 * Edits the custom contact in GlobalProperty.ContactToEdit: its name and phones; save stores it on
 * the server, cancel puts it back as it was (a new contact is dropped again).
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
using Models.Tree.Contacts;
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels
{
    /// <summary>
    /// Load starts an edit on GlobalProperty.ContactToEdit and keeps the phone list it had. Save
    /// commits the edit to the server; Cancel undoes it or drops a new contact. Phones is re-read
    /// from the contact on each get.
    /// </summary>
    public class EditContactViewModel : ViewModelBase
    {
        private ContactElement _contact;
        /// <summary>
        /// Holds the list read at Load. Cancel compares it with the contact's current phones.
        /// </summary>
        private List<IPhoneItem> _phonesAtOpen = new List<IPhoneItem>();
        private string _newPhoneName, _newPhoneNumber, _newPhoneEmail;
        private bool _newPhoneIsMobile;
        private RelayCommand _addPhoneCommand, _saveCommand, _cancelCommand;
        private RelayCommand<IPhoneItem> _removePhoneCommand;

        public EditContactViewModel(IGlobalProperty globalProperty, IGlobalPhoneControl globalPhoneControl)
        {
            GlobalProperty = globalProperty;
            GlobalPhoneControl = globalPhoneControl;
            // Re-raises Phones when another part of the program adds a phone to the contact.
            Messenger.Default.Register<AddPhoneEditContactMessage>(this, m => RaisePropertyChanged(nameof(Phones)));
        }

        public IGlobalProperty GlobalProperty { get; }
        public IGlobalPhoneControl GlobalPhoneControl { get; }

        public ContactElement Contact { get => _contact; private set => Set(ref _contact, value); }
        /// <summary>
        /// Empty when no contact is loaded.
        /// </summary>
        public List<IPhoneItem> Phones => Contact?.PhonesAllMine ?? new List<IPhoneItem>();

        public string NewPhoneName { get => _newPhoneName; set => Set(ref _newPhoneName, value); }
        public string NewPhoneNumber { get => _newPhoneNumber; set => Set(ref _newPhoneNumber, value); }
        public string NewPhoneEmail { get => _newPhoneEmail; set => Set(ref _newPhoneEmail, value); }
        public bool NewPhoneIsMobile { get => _newPhoneIsMobile; set => Set(ref _newPhoneIsMobile, value); }

        public Action CloseWindowAction { get; set; }

        public RelayCommand AddPhoneCommand => _addPhoneCommand ??= new RelayCommand(() => AddPhone());
        public RelayCommand<IPhoneItem> RemovePhoneCommand => _removePhoneCommand ??= new RelayCommand<IPhoneItem>(RemovePhone, p => p != null);
        public RelayCommand SaveCommand => _saveCommand ??= new RelayCommand(() => { if (Save()) CloseWindowAction?.Invoke(); });
        public RelayCommand CancelCommand => _cancelCommand ??= new RelayCommand(() => { Cancel(); CloseWindowAction?.Invoke(); });

        /// <summary>Takes the contact to edit (the edit window calls it when it opens).</summary>
        public void Load()
        {
            Contact = GlobalProperty.ContactToEdit;
            // The edit begun here is ended by Save with EndEdit, or undone by Cancel with
            // CancelEdit for a contact that is not new.
            Contact?.BeginEdit();
            _phonesAtOpen = Phones;
            // Clears the new-phone fields so entries from an earlier edit don't carry over.
            ClearNewPhone();
            RaisePropertyChanged(nameof(Phones));
        }

        /// <summary>Adds the number typed in as a phone of the contact; false when it is no valid number.</summary>
        public bool AddPhone()
        {
            // A null number becomes empty. The same trimmed number is both validated and checked
            // for duplicates.
            string number = GlobalPhoneControl.TrimAndRemoveSpaces(NewPhoneNumber ?? "");
            // Refuses when no contact is loaded, the number is invalid, or it equals the extension
            // of one of the contact's phones.
            if (Contact == null || !GlobalPhoneControl.IsNumberValid(number) || Phones.Any(p => p.Extension == number))
                return false;
            // The phone is created through CommunicatorHandler and marked IsCustomPhone.
            GlobalProperty.CurrentContext.CommunicatorHandler.CreatePhoneItem(Contact,
                new ContactDetails { PhoneName = NewPhoneName, Extension = number, Email = NewPhoneEmail, IsMobile = NewPhoneIsMobile, IsCustomPhone = true });
            ClearNewPhone();
            RaisePropertyChanged(nameof(Phones));
            return true;
        }

        public void RemovePhone(IPhoneItem phone)
        {
            // Does nothing to a null contact, but still raises Phones.
            Contact?.RemovePhone(phone);
            RaisePropertyChanged(nameof(Phones));
        }

        public bool Save()
        {
            // A blank name refuses the save, and SaveCommand keeps the window open.
            if (Contact == null || string.IsNullOrWhiteSpace(Contact.Name))
                return false;
            try
            {
                // The DTO returned by the server replaces the local one.
                Contact.SetDTO(GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(Contact.DTO) as Contact);
                // The edit ends only after the server accepted the save. An exception before this
                // leaves the edit open, so Cancel can still undo it.
                Contact.EndEdit();
                // A saved contact is no longer new, so a later Cancel reverts edits instead of
                // deleting it.
                Contact.IsNew = false;
                // TryAdd keeps any entry already stored under the same extension.
                Contact.PhonesAllMine.ForEach(p => GlobalProperty.CurrentContext.DataContext.AllPhonesDictionary.TryAdd(p.Extension, p));
                GlobalProperty.UpdateElements();
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "EditContactViewModel.Save()");
                return false;
            }
        }

        public void Cancel()
        {
            var contact = Contact;
            if (contact == null)
                return;
            try
            {
                // A new contact is deleted on the server and taken out of every parent group.
                if (contact.IsNew)
                {
                    GlobalProperty.CurrentContext.CommunicatorHandler.RemoveCustomContact(contact);
                    contact.Parents.ForEach(g => g.RemoveContact(contact));
                }
                else
                {
                    contact.CancelEdit();
                    // Phones added since Load are removed, and the next line re-adds phones
                    // removed since Load. Example: {A, B} at open and {B, C} now remove C and add
                    // A.
                    contact.PhonesAllMine.Except(_phonesAtOpen).ToList().ForEach(contact.RemovePhone);
                    _phonesAtOpen.Except(contact.PhonesAllMine).ToList().ForEach(contact.AddPhone);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "EditContactViewModel.Cancel()");
            }
            // Runs even after an error, so the elements are refreshed in every case.
            GlobalProperty.UpdateElements();
        }

        private void ClearNewPhone()
        {
            // The chained assignment sets all three fields to null.
            NewPhoneName = NewPhoneNumber = NewPhoneEmail = null;
            NewPhoneIsMobile = false;
        }
    }
}

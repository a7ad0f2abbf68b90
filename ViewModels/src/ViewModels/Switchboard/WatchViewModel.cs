/*
 * The colleagues the user watches (told when their state changes): the list, add one, remove one;
 * stored in the current company's settings through the watch handler.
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
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels.Switchboard
{
    /// <summary>
    /// The watch list lives in WatchHandler.CurrentCompanySetting. Add and Remove change it there,
    /// save all settings, and raise both lists, so the pick list of colleagues to add shrinks or
    /// grows with it.
    /// </summary>
    public class WatchViewModel : ViewModelBase
    {
        /// <summary>
        /// Filled from a WatchSelectedContactMessage, from SetSelectedConatct, or by the picker in
        /// the edit window.
        /// </summary>
        private EmployeeElement _selectedContact;
        private WatchEmployee _selectedWatch;
        private RelayCommand _saveCommand, _deleteCommand, _openEditWindowCommand, _closeCommand;

        public WatchViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
            Messenger.Default.Register<WatchSelectedContactMessage>(this, m => SelectedContact = m.SelectedContact);
        }

        public IGlobalProperty GlobalProperty { get; }
        /// <summary>
        /// May be null. SaveCommand, DeleteCommand, Add and Remove all refuse to act without it.
        /// </summary>
        private IWatchHandler WatchHandler => GlobalProperty.CurrentContext.WatchHandler;

        /// <summary>
        /// Entries whose Employee is null are left out. The list is built fresh on each get and is
        /// empty when there is no handler or company setting.
        /// </summary>
        public List<WatchEmployee> WatchEmployees => WatchHandler?.CurrentCompanySetting?.WatchEmployees.Where(w => w.Employee != null).ToList() ?? new List<WatchEmployee>();
        public WatchEmployee SelectedWatch { get => _selectedWatch; set => Set(ref _selectedWatch, value); }

        /// <summary>The colleagues that may be added (not the user, not watched yet).</summary>
        public List<EmployeeElement> Employees => GlobalProperty.CurrentContext.DataContext.ContactElements.OfType<EmployeeElement>()
            .Where(e => e.IsEmployee && e.ID != GlobalProperty.Employee?.ID && WatchEmployees.All(w => w.EmployeeID != e.ID)).OrderBy(e => e.Name).ToList();
        public EmployeeElement SelectedContact { get => _selectedContact; set => Set(ref _selectedContact, value); }

        public Action OpenEditWindowAction { get; set; }
        public Action CloseWindowAction { get; set; }

        /// <summary>
        /// The window closes only when Add returns true. A duplicate or a null contact leaves it
        /// open.
        /// </summary>
        public RelayCommand SaveCommand => _saveCommand ??= new RelayCommand(() => { if (Add(SelectedContact)) CloseWindowAction?.Invoke(); }, () => SelectedContact != null && WatchHandler != null);
        public RelayCommand DeleteCommand => _deleteCommand ??= new RelayCommand(() => Remove(SelectedWatch), () => SelectedWatch != null && WatchHandler != null);
        /// <summary>
        /// Clears the choice and refreshes both lists before opening, so the edit window starts
        /// with nothing picked and current lists.
        /// </summary>
        public RelayCommand OpenEditWindowCommand => _openEditWindowCommand ??= new RelayCommand(() => { SelectedContact = null; RaiseLists(); OpenEditWindowAction?.Invoke(); });
        public RelayCommand CloseCommand => _closeCommand ??= new RelayCommand(() => CloseWindowAction?.Invoke());

        /// <summary>Takes the contact chosen in the switchboard.</summary>
        public void SetSelectedConatct()
        {
            // Reads the same GlobalProperty value that SwitchboardViewModel.SelectedContact
            // writes.
            SelectedContact = GlobalProperty.SwitchboardSelectedContactElement;
            RaiseLists();
        }

        public bool Add(EmployeeElement employee)
        {
            // Refuses a null contact, a missing handler, or a contact already watched, matched by
            // EmployeeID.
            if (employee == null || WatchHandler == null || WatchEmployees.Any(w => w.EmployeeID == employee.ID))
                return false;
            // Each watch gets a new setting group from SettingGroup.NewGroup(null) and the current
            // data context.
            var watch = new WatchEmployee(SettingGroup.NewGroup(null), GlobalProperty.CurrentContext.DataContext) { EmployeeID = employee.ID };
            WatchHandler.AddToWatchList(watch);
            Save();
            return true;
        }

        public void Remove(WatchEmployee watch)
        {
            if (watch == null || WatchHandler == null)
                return;
            WatchHandler.RemoveFromWatchList(watch);
            // Clearing the selection disables DeleteCommand until another entry is chosen.
            SelectedWatch = null;
            Save();
        }

        private void Save()
        {
            try
            {
                // Settings are saved with the change already made in memory. A failure is logged
                // only, and the lists are still raised below.
                GlobalProperty.CurrentContext.SettingsHandler.SaveSettings();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "WatchViewModel.Save()");
            }
            RaiseLists();
        }

        private void RaiseLists()
        {
            RaisePropertyChanged(nameof(WatchEmployees));
            RaisePropertyChanged(nameof(Employees));
        }
    }
}

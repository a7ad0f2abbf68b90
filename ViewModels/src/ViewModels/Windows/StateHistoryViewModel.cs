/*
 * State history: the states the ticked employees were in between From and To, newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Helpers;
using Models;
using ViewModels.Globals;

namespace ViewModels
{
    public class StateHistoryViewModel : ViewModelBase
    {
        private EmployeeElement _selectedContact;
        private List<StateHistoryEmployee> _employees = new List<StateHistoryEmployee>();
        private bool _selectAll;
        private bool _isLoading;
        /// <summary>
        /// The default range runs from a week before today up to midnight tomorrow, so all of today
        /// is included.
        /// </summary>
        private DateTime _from = DateTime.Today.AddDays(-7);
        private DateTime _to = DateTime.Today.AddDays(1);
        private RelayCommand _refreshCommand;

        public StateHistoryViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
        }

        public IGlobalProperty GlobalProperty { get; }

        /// <summary>The employee the window opened for: the only one ticked (all others may be ticked too).</summary>
        public EmployeeElement SelectedContact
        {
            get => _selectedContact;
            set
            {
                _selectedContact = value;
                // Setting SelectedContact rebuilds the list from scratch: only elements with
                // IsEmployee, sorted by name. Earlier ticks and entries are dropped. The given
                // employee is ticked; with null, the logged-in employee is ticked, matched by ID.
                // For example, null with Employee.ID 5 ticks the element whose ID is 5.
                Employees = GlobalProperty.CurrentContext.DataContext.ContactElements.OfType<EmployeeElement>().Where(e => e.IsEmployee)
                    .OrderBy(e => e.Name).Select(e => new StateHistoryEmployee(e, e == value || value == null && e.ID == GlobalProperty.Employee?.ID)).ToList();
                // With a single employee in the list, that one is ticked, so "all" is shown as
                // ticked.
                UpdateSelectAllValue();
                RaisePropertyChanged();
            }
        }

        public List<StateHistoryEmployee> Employees { get => _employees; private set => Set(ref _employees, value); }
        /// <summary>
        /// A new list is built on each read, but its change is raised only at the end of Refresh.
        /// Ticking a box alone does not update views bound to it.
        /// </summary>
        public IEnumerable<StateHistoryEmployee> CheckedEmployees => Employees.Where(e => e.IsChecked).ToList();
        public DateTime From { get => _from; set => Set(ref _from, value); }
        public DateTime To { get => _to; set => Set(ref _to, value); }
        public bool IsLoading { get => _isLoading; private set => Set(ref _isLoading, value); }

        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                // Ticks or unticks every employee. It does not call UpdateSelectAllValue, because
                // the result already agrees with the value.
                _selectAll = value;
                Employees.ForEach(e => e.IsChecked = value);
                RaisePropertyChanged();
            }
        }

        public RelayCommand RefreshCommand => _refreshCommand ??= new RelayCommand(async () => await Refresh());

        /// <summary>Ticks "all" exactly when every employee is ticked (after one box changed).</summary>
        public void UpdateSelectAllValue()
        {
            // The field is set directly: going through the setter would tick or untick everyone.
            // An empty list gives false.
            _selectAll = Employees.Count > 0 && Employees.All(e => e.IsChecked);
            RaisePropertyChanged(nameof(SelectAll));
        }

        /// <summary>Reads the history of the ticked employees in one call and hands each its entries.</summary>
        public async Task Refresh()
        {
            // The ticked employees are captured before the await, so ticking boxes during the call
            // does not change which IDs are requested.
            var chosen = Employees.Where(e => e.IsChecked).ToList();
            IsLoading = true;
            try
            {
                // With nothing ticked there is no server call; the empty result clears every
                // employee's entries.
                var entries = chosen.Count == 0 ? new List<EmployeeStateEntry>()
                    : await Task.Run(() => GlobalProperty.CurrentContext.CommunicatorHandler.GetStateHistory(chosen.Select(e => e.Employee.ID).ToList(), From, To));
                // Every employee, ticked or not, has its Entries replaced by the entries with its
                // ID, newest StartTime first.
                foreach (var employee in Employees)
                    employee.Entries = entries.Where(s => s.DTO.EmployeeID == employee.Employee.ID).OrderByDescending(s => s.DTO.StartTime).ToList();
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the previous entries stay. Because every
                // exception is caught, IsLoading is still reset below.
                Logger.LogError(ex, "StateHistoryViewModel.Refresh()");
            }
            IsLoading = false;
            RaisePropertyChanged(nameof(CheckedEmployees));
        }
    }

    /// <summary>An employee of the state history list: ticked or not, and the states read for them.</summary>
    public class StateHistoryEmployee : ObservableObject
    {
        private bool _isChecked;
        private List<EmployeeStateEntry> _entries = new List<EmployeeStateEntry>();

        public StateHistoryEmployee(EmployeeElement employee, bool isChecked)
        {
            Employee = employee;
            // The field is set directly, so no change is raised while the list is being built.
            _isChecked = isChecked;
        }

        public EmployeeElement Employee { get; }
        public bool IsChecked { get => _isChecked; set => Set(ref _isChecked, value); }
        public List<EmployeeStateEntry> Entries { get => _entries; set => Set(ref _entries, value); }
    }
}

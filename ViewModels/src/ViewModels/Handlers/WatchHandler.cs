/*
 * Remembers the last state ID seen for each watched employee, keyed by employee ID. It shows a
 * toast only when an employee on the current company's watch list reaches a state other than the
 * remembered one. Start seeds the map from the watch list, and AddToWatchList and
 * RemoveFromWatchList change the company setting and the map together, so a newly added employee
 * gives no toast for the state it is already in. The watch list is read from the data context's
 * current settings on every use, so with no settings or company nothing is watched.
 */
using System.Collections.Generic;
using System.Linq;
using Models;
using Models.Settings;

namespace ViewModels.Handlers
{
    /// <summary>
    /// The employees the logged-in employee watches (a list in the current company's settings):
    /// a toast tells when a watched employee's state changes.
    /// </summary>
    public class WatchHandler : IWatchHandler
    {
        private readonly IDataContext _dataContext;
        /// <summary>
        /// A null value is a real entry, meaning the employee had no state entry when last seen.
        /// </summary>
        private readonly Dictionary<int, int?> _knownStates = new Dictionary<int, int?>();

        public WatchHandler(IDataContext dataContext)
        {
            _dataContext = dataContext;
        }

        public CompanySetting CurrentCompanySetting => _dataContext.CurrentSettings?.CurrentCompany;

        /// <summary>Takes the current state of every watched employee as the one to compare with.</summary>
        public void Start()
        {
            lock (_knownStates)
            {
                _knownStates.Clear();
                // Entries with no loaded Employee are not seeded, so the first state change
                // reported for them always gives a toast.
                foreach (var watch in CurrentCompanySetting?.WatchEmployees ?? new List<WatchEmployee>())
                    if (watch.Employee != null) _knownStates[watch.EmployeeID] = watch.Employee.StateEntry?.DTO?.StateID;
            }
        }

        public void WatchEmployeeOnStateChange(EmployeeElement employee)
        {
            // Employees not on the current watch list, or an employee of null, are ignored.
            if (employee == null || CurrentCompanySetting?.WatchEmployees.Any(w => w.EmployeeID == employee.ID) != true) return;
            int? stateID = employee.StateEntry?.DTO?.StateID;
            lock (_knownStates)
            {
                // With 3 remembered, a new state of 3 gives nothing, while 5 stores 5 and shows a
                // toast. An employee with no remembered state is stored and toasted.
                if (_knownStates.TryGetValue(employee.ID, out var known) && known == stateID) return;
                _knownStates[employee.ID] = stateID;
            }
            // The state's name is translated; with no state it is an empty string.
            var state = employee.StateEntry?.State?.Name ?? "";
            var ts = StaticTranslations.Instance;
            ToastHandler.ShowToast(ts.Translate("Watch"), $"{employee.Name} {ts.Translate("has changed state to")} {ts.Translate(state)}");
        }

        public void AddToWatchList(WatchEmployee watchEmployee)
        {
            var setting = CurrentCompanySetting;
            // An employee already on the list, matched by ID, is not added again.
            if (watchEmployee == null || setting == null || setting.WatchEmployees.Any(w => w.EmployeeID == watchEmployee.EmployeeID)) return;
            setting.AddWatchEmployee(watchEmployee);
            lock (_knownStates) _knownStates[watchEmployee.EmployeeID] = watchEmployee.Employee?.StateEntry?.DTO?.StateID;
        }

        public void RemoveFromWatchList(WatchEmployee watchEmployee)
        {
            var setting = CurrentCompanySetting;
            if (watchEmployee == null || setting == null) return;
            // Every entry with this employee ID is removed, not only the object passed in. ToList
            // takes the matches out first, so the loop runs over a copy.
            foreach (var watch in setting.WatchEmployees.Where(w => w.EmployeeID == watchEmployee.EmployeeID).ToList())
                setting.RemoveWatchEmployee(watch);
            lock (_knownStates) _knownStates.Remove(watchEmployee.EmployeeID);
        }

        public void Dispose()
        {
            lock (_knownStates) _knownStates.Clear();
        }
    }
}

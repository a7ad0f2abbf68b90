/*
 * Wraps a RunProgramDTO so that each property reads and writes the DTO directly and raises a
 * change notice on set. Sharing with employees and locations is kept as DTO entries that are never
 * removed from their lists, only stamped with a Tombstone. The getters of Employees and
 * CompanyLocations turn the current entries (no Tombstone) into loaded objects from the data
 * context. Their setters compare the new selection with the current entries, tombstone what was
 * dropped and add entries for new ids. Both sides rely on the constructor having replaced null
 * lists with empty ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BackendService.Contracts.Enums.RunProgramSettings;
using Communicator.Services.DTO.RunProgramDTOs;

namespace Models
{
    /// <summary>
    /// A program, url, script or web request run on a phone event or by hand, for its owner, for chosen
    /// employees or for everyone in chosen locations. Removed employees and locations stay in the DTO
    /// with a Tombstone, so the server deletes them on save.
    /// </summary>
    public class RunProgram : ModelBase<RunProgramDTO>
    {
        public RunProgram(RunProgramDTO dto, IDataContext dataContext) : base(dto, dataContext)
        {
            // Null lists become empty ones because every getter and setter below calls Where, Any
            // and Add on them with no null check.
            if (DTO.Employees == null) DTO.Employees = new List<RunProgramEmployeeDTO>();
            if (DTO.Locations == null) DTO.Locations = new List<RunProgramLocationDTO>();
        }

        public string Name { get => DTO.Name; set { DTO.Name = value; RaisePropertyChanged(); } }
        /// <summary>
        /// Setting null stores 0, so after Order = null the getter gives 0, not null.
        /// </summary>
        public int? Order { get => DTO.Order; set { DTO.Order = value ?? 0; RaisePropertyChanged(); } }
        public bool IsAutomatic { get => DTO.IsAutomatic; set { DTO.IsAutomatic = value; RaisePropertyChanged(); } }
        public string Uri { get => DTO.Uri; set { DTO.Uri = value; RaisePropertyChanged(); } }
        public string Parameter { get => DTO.Parameter; set { DTO.Parameter = value; RaisePropertyChanged(); } }
        public ProgramType ProgramType { get => DTO.ProgramType; set { DTO.ProgramType = value; RaisePropertyChanged(); } }
        public ScopeType ScopeType { get => DTO.ScopeType; set { DTO.ScopeType = value; RaisePropertyChanged(); } }
        public UrlExecutionType UrlAction { get => DTO.UrlAction; set { DTO.UrlAction = value; RaisePropertyChanged(); } }
        public PhoneEventDirectionType PhoneEventDirectionType { get => DTO.PhoneEventDirectionType; set { DTO.PhoneEventDirectionType = value; RaisePropertyChanged(); } }
        public PhoneEventOriginType PhoneEventOriginType { get => DTO.PhoneEventOriginType; set { DTO.PhoneEventOriginType = value; RaisePropertyChanged(); } }
        public PhoneStatusType? PhoneStatusType { get => DTO.PhoneStatusType; set { DTO.PhoneStatusType = value; RaisePropertyChanged(); } }
        public WebRequestMethodType? WebRequestMethodType { get => DTO.WebRequestMethodType; set { DTO.WebRequestMethodType = value; RaisePropertyChanged(); } }
        public string WebRequestHeader { get => DTO.WebRequestHeader; set { DTO.WebRequestHeader = value; RaisePropertyChanged(); } }
        public string WebRequestBody { get => DTO.WebRequestBody; set { DTO.WebRequestBody = value; RaisePropertyChanged(); } }
        public bool UseTimedExpiration { get => DTO.UseTimedExpiration; set { DTO.UseTimedExpiration = value; RaisePropertyChanged(); } }
        public int TimedExpirationSec { get => DTO.TimedExpirationSec; set { DTO.TimedExpirationSec = value; RaisePropertyChanged(); } }

        /// <summary>The loaded employees the program is shared with; setting it adds the new ones and tombstones the others.</summary>
        public List<EmployeeElement> Employees
        {
            get
            {
                // Only entries without a Tombstone are current; tombstoned entries stay in the DTO
                // so the server can delete them, and they must not count here.
                var ids = DTO.Employees.Where(e => e.Tombstone == null).Select(e => e.EmployeeID).ToList();
                // Ids are matched against the loaded EmployeeElements, so an id not found among
                // ContactElements is left out of the result; with no DataContext or no
                // ContactElements the result is an empty list. The list is new on each read, so
                // adding to it changes nothing: assign the property instead.
                return DataContext?.ContactElements?.OfType<EmployeeElement>().Where(e => ids.Contains(e.ID)).ToList() ?? new List<EmployeeElement>();
            }
            set
            {
                // A null value counts as an empty selection, which tombstones every current entry;
                // Distinct keeps a repeated employee from being added twice.
                var ids = (value ?? new List<EmployeeElement>()).Select(e => e.ID).Distinct().ToList();
                // Current entries whose employee is no longer selected get the local time as
                // Tombstone and stay in the list. Example: current entries 1 and 2, new selection
                // 2 and 3: entry 1 is tombstoned, 2 is left alone, and 3 is added by the next
                // loop.
                foreach (var entry in DTO.Employees.Where(e => e.Tombstone == null && !ids.Contains(e.EmployeeID))) entry.Tombstone = DateTime.Now;
                // An id counts as present only through a current entry, so an employee that was
                // tombstoned earlier gets a fresh entry beside the old one; the old Tombstone is
                // not cleared.
                foreach (var id in ids.Where(id => !DTO.Employees.Any(e => e.Tombstone == null && e.EmployeeID == id)))
                    DTO.Employees.Add(new RunProgramEmployeeDTO { EmployeeID = id });
                // The notice is raised on every set, even when the selection did not change.
                RaisePropertyChanged();
            }
        }

        /// <summary>The loaded company locations the program is shared with; setting it adds the new ones and tombstones the others.</summary>
        public List<CompanyLocationNode> CompanyLocations
        {
            get
            {
                var ids = DTO.Locations.Where(l => l.Tombstone == null).Select(l => l.LocationID).ToList();
                // Works like the Employees getter but matches against DataContext.Locations; an
                // empty list comes back when the context or its Locations is null.
                return DataContext?.Locations?.Where(l => ids.Contains(l.ID)).ToList() ?? new List<CompanyLocationNode>();
            }
            set
            {
                // Same steps as the Employees setter: null is an empty selection, dropped
                // locations are tombstoned, and a location tombstoned earlier gets a new entry.
                var ids = (value ?? new List<CompanyLocationNode>()).Select(l => l.ID).Distinct().ToList();
                foreach (var entry in DTO.Locations.Where(l => l.Tombstone == null && !ids.Contains(l.LocationID))) entry.Tombstone = DateTime.Now;
                foreach (var id in ids.Where(id => !DTO.Locations.Any(l => l.Tombstone == null && l.LocationID == id)))
                    DTO.Locations.Add(new RunProgramLocationDTO { LocationID = id });
                RaisePropertyChanged();
            }
        }
    }
}

/*
 * Chooses which run programs apply to a user. FilterRunPrograms keeps the programs that
 * IsRunProgramValidForExtension accepts for the given extension. It then removes employee-scoped
 * programs that do not list the given employee id. An empty extension gives an empty list.
 */
using BackendService.Contracts.Enums.RunProgramSettings;
using GalaSoft.MvvmLight;
using Models;
using Models.Tree.Abstract;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Globals;
using ViewModels.Handlers;

namespace Helpers
{
    public class RunProgramHelper
    {
        public static List<RunProgram> FilterRunPrograms(ThreadSafeList<RunProgram> runPrograms, string extension, ThreadSafeList<CompanyLocationNode> companyLocationNodes, int employeeID)
        {
            if (string.IsNullOrEmpty(extension))
                return new List<RunProgram>();

            List<RunProgram> result = new List<RunProgram>();

            foreach (RunProgram runProgram in runPrograms)
            {
                if (IsRunProgramValidForExtension(runProgram, extension, companyLocationNodes))
                    result.Add(runProgram);
            }

            // The list is changed in place: employee-scoped programs whose Employees do not
            // contain employeeID are removed.
            FilterEmployeeTypeRunProgramsForCurrentUser(result, employeeID);

            return result;
        }

        public static void FilterEmployeeTypeRunProgramsForCurrentUser(List<RunProgram> runPrograms, int employeeID)
            => runPrograms.RemoveAll(r => r.ScopeType == ScopeType.Employees && r.Employees.Select(e => e.ID).Contains(employeeID) == false);

        public static bool IsRunProgramValidForExtension(RunProgram runProgram, string extension, ThreadSafeList<CompanyLocationNode> companyLocationNodes)
        {
            if (runProgram.ScopeType == ScopeType.Locations)
            {
                // This gathers every phone belonging to a contact member of the company location
                // nodes whose IDs appear in the program's shared locations.
                var sharedLocations = runProgram.DTO.Locations.Select(x => x.LocationID).ToList();
                var sharedLocationNodes = companyLocationNodes.Where(x => sharedLocations.Contains(x.ID)).ToList();
                List<IPhoneItem> phones = new List<IPhoneItem>();
                foreach (var locationNode in sharedLocationNodes)
                {
                    var allPhoneItems = locationNode.AllMembers.Where(g => g is IContactNode).Cast<IContactNode>().SelectMany(m => m.Phones);
                    phones.AddRange(allPhoneItems);
                }
                // The extension matches a phone's extension, or the mobile number of a phone
                // marked IsMobile, ignoring case. A single match is enough to accept the program.
                var phoneItem = phones.FirstOrDefault(p => p.Extension.Equals(extension, System.StringComparison.InvariantCultureIgnoreCase) || (p.IsMobile && p.Mobile.Equals(extension, System.StringComparison.InvariantCultureIgnoreCase)));
                return phoneItem != null;
            }
            return true; // if scopeType is department or employee, we trust the employee visibility filtering logic that has already been made
        }
    }
}

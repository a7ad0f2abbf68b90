/*
 * Wraps synchronous ICommunicatorDataService reads in Task.Run, so callers can await them without
 * blocking their own thread. Each task runs the blocking call on a thread-pool thread.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Communicator.Services.DTO;
using Communicator.Services.DTO.RunProgramDTOs;

namespace Communicator.Services.Contracts
{
    /// <summary>The service's reads as tasks, each running the synchronous operation on a worker thread.</summary>
    public static class CommunicatorDataServiceExtensions
    {
        public static Task<List<string>> AsyncGetServicePaths(this ICommunicatorDataService service, int serviceType)
        {
            // Anything the call throws faults the returned task instead of being thrown here, so
            // it surfaces when the task is awaited.
            return Task.Run(() => service.GetServicePaths(serviceType));
        }

        public static Task<List<CompanyLocation>> AsyncGetCompanyLocations(this ICommunicatorDataService service, int companyID)
        {
            return Task.Run(() => service.GetCompanyLocations(companyID));
        }

        public static Task<List<MessageTemplate>> AsyncGetMessageTemplatesWithLocationsByEmployeeID(this ICommunicatorDataService service, int companyID, int employeeID)
        {
            // The task does not start until the caller has invoked this method, and each
            // invocation starts its own separate call.
            return Task.Run(() => service.GetMessageTemplatesWithLocationsByEmployeeID(companyID, employeeID));
        }

        public static Task<List<RunProgramDTO>> AsyncGetRunProgramsWithLocationsByEmployeeID(this ICommunicatorDataService service, int companyID, int employeeID)
        {
            return Task.Run(() => service.GetRunProgramsWithLocationsByEmployeeID(companyID, employeeID));
        }
    }
}

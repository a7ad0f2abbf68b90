/*
 * Adds the scope links to a run-program rule: the employees or locations the rule applies to. Each
 * link is itself a BaseSaveDTO, so links are added with ID 0 or removed by Tombstone in the same
 * save as the program. RunProgramID ties each link back to its program's ID.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Communicator.Services.DTO.RunProgramDTOs
{
    /// <summary>A run program with the employees (scope Employees) or locations (scope Locations) it applies to.</summary>
    [DataContract]
    public class RunProgramDTO : RunProgram
    {
        /// <summary>
        /// Both lists start empty for objects built in code. ScopeType tells which list is meant to
        /// hold entries.
        /// </summary>
        [DataMember]
        public List<RunProgramEmployeeDTO> Employees { get; set; } = new List<RunProgramEmployeeDTO>();

        [DataMember]
        public List<RunProgramLocationDTO> Locations { get; set; } = new List<RunProgramLocationDTO>();
    }

    [DataContract]
    public class RunProgramEmployeeDTO : BaseSaveDTO
    {
        [DataMember]
        public int RunProgramID { get; set; }

        [DataMember]
        public int EmployeeID { get; set; }
    }

    [DataContract]
    public class RunProgramLocationDTO : BaseSaveDTO
    {
        [DataMember]
        public int RunProgramID { get; set; }

        [DataMember]
        public int LocationID { get; set; }
    }
}

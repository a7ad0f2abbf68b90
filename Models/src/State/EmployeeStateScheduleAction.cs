using System.Linq;

namespace Models
{
    /// <summary>A phone action run on one extension at the start or at the end of a scheduled state.</summary>
    public class EmployeeStateScheduleAction : ModelBase<Communicator.Services.DTO.EmployeeStateScheduleAction>
    {
        public EmployeeStateScheduleAction(Communicator.Services.DTO.EmployeeStateScheduleAction dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public PhoneAction PhoneAction => DataContext?.PhoneActions?.FirstOrDefault(p => p.DTO.ID == DTO.PhoneActionID);

        public bool BeginAction => DTO.BeginAction;

        /// <summary>True when both run the same action on the same extension at the same end of the schedule.</summary>
        public bool SameAs(Communicator.Services.DTO.EmployeeStateScheduleAction other)
        {
            return other != null && other.BeginAction == DTO.BeginAction && other.PhoneActionID == DTO.PhoneActionID && other.Extension == DTO.Extension;
        }
    }
}

namespace Models
{
    /// <summary>An action a schedule or template runs on a phone (DND on, pause off...).</summary>
    public class PhoneAction : ModelBase<Communicator.Services.DTO.PhoneAction>
    {
        public PhoneAction(Communicator.Services.DTO.PhoneAction dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public override string ToString() => DTO?.Name;
    }

    public class PhoneActionParameter : ModelBase<Communicator.Services.DTO.PhoneActionParameter>
    {
        public PhoneActionParameter(Communicator.Services.DTO.PhoneActionParameter dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }
    }
}

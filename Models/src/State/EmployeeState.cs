namespace Models
{
    /// <summary>An employee state (available, lunch, meeting...) as loaded from the server.</summary>
    public class EmployeeState : ModelBase<Communicator.Services.DTO.EmployeeState>
    {
        public EmployeeState(IDataContext dataContext, Communicator.Services.DTO.EmployeeState dto) : base(dto, dataContext)
        {
        }

        public int ID => DTO.ID;

        public string Name => DTO.Name;

        public override string ToString() => Name;
    }
}

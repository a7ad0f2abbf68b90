/*
 * Wraps a company DTO, reading its id, name and operator id from it; ToString returns the name, so
 * lists show it.
 */
namespace Models
{
    /// <summary>A company the user may work in.</summary>
    public class Company : ModelBase<Communicator.Services.DTO.Company>
    {
        public Company(Communicator.Services.DTO.Company dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public int Id => DTO.ID;

        public string Name => DTO.Name;

        public int WLOperatorID => DTO.WLOperatorID;

        public override string ToString() => Name;
    }
}

/*
 * Holiday and User each wrap one server record in ModelBase and add no members, so all their
 * behaviour comes from that base.
 */
namespace Models
{
    public class Holiday : ModelBase<Communicator.Services.DTO.Holiday>
    {
        public Holiday(Communicator.Services.DTO.Holiday dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }
    }

    /// <summary>The logged-in user's record.</summary>
    public class User : ModelBase<Communicator.Services.DTO.User>
    {
        public User(Communicator.Services.DTO.User dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }
    }
}

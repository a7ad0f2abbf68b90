namespace Models
{
    /// <summary>A text template for an SMS or a mail; its tags are filled in when sent.</summary>
    public class MessageTemplate : ModelBase<Communicator.Services.DTO.MessageTemplate>
    {
        public MessageTemplate(Communicator.Services.DTO.MessageTemplate dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public string Text => DTO.Text;

        public string Subject => DTO.Subject;
    }

    /// <summary>The phone an SMS goes to and the template its text comes from (a converter's output for a command).</summary>
    public class SMSTemplateParameter
    {
        public IPhoneItem ToPhone { get; set; }

        public MessageTemplate Template { get; set; }
    }
}

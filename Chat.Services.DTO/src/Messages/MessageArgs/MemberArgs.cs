using System.Runtime.Serialization;

namespace Chat.Services.DTO.Messages.MessageArgs
{
    /// <summary>The body of a MessageType.UserJoined or UserLeft message.</summary>
    [DataContract]
    public class MemberArgs
    {
        [DataMember]
        public int UserID { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}

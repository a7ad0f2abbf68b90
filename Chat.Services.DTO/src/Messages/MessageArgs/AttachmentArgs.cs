using System.Runtime.Serialization;

namespace Chat.Services.DTO.Messages.MessageArgs
{
    /// <summary>The body of a MessageType.Attachment message: what IChatService.DownloadAttachment fetches.</summary>
    [DataContract]
    public class AttachmentArgs
    {
        [DataMember]
        public int AttachmentID { get; set; }

        [DataMember]
        public string Filename { get; set; }

        [DataMember]
        public long Size { get; set; }
    }
}

/*
 * Plain data record for one chat message, plus the enum that names its kind; it has no behavior or
 * validation.
 */
using System;

namespace Chat.Services.DTO
{
    public class Message
    {
        public Guid MessageID { get; set; }

        public int ChatID { get; set; }

        public int SenderID { get; set; }

        public bool Read { get; set; }

        public DateTime Sent { get; set; }

        public bool Edited { get; set; }

        /// <summary>
        /// Null means no deletion time is set.
        /// </summary>
        public DateTime? Deleted { get; set; }

        public MessageType Type { get; set; }

        /// <summary>
        /// The content is held as raw bytes; no encoding is fixed here.
        /// </summary>
        public byte[] Text { get; set; }

        public int? RefID { get; set; }
    }

    /// <summary>
    /// Text (0) is the default value of an unset Type.
    /// </summary>
    public enum MessageType
    {
        Text,
        Attachment,
        UserJoined,
        UserLeft
    }
}

using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Chat.Services.DTO.Messages
{
    /// <summary>
    /// Encodes the body of a chat Message (Message.Text): UTF-8 text for MessageType.Text, the
    /// JSON of an argument class from MessageArgs for attachments and members joining or leaving.
    /// </summary>
    public static class MessageCoder
    {
        public static byte[] EncodeText(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? "");
        }

        public static string DecodeText(byte[] data)
        {
            return data == null ? "" : Encoding.UTF8.GetString(data);
        }

        public static byte[] Encode<T>(T args)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, args);
                return stream.ToArray();
            }
        }

        public static T Decode<T>(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}

/*
 * Message carrying one string, Message, given to its constructor.
 */
namespace ViewModels.Messages
{
    public class OpenGoogleLoginWindowMessage
    {
        public OpenGoogleLoginWindowMessage(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}

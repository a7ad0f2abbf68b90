/*
 * Request-and-reply message. The header, message text and default value travel with the request,
 * and Result starts null until something writes an answer into it.
 */
namespace ViewModels.Messages
{
    public class ShowInputMessage
    {
        public ShowInputMessage(string header, string message, string defaultValue)
        {
            Header = header;
            Message = message;
            DefaultValue = defaultValue;
        }

        public string Header { get; set; }

        public string Message { get; set; }

        public string DefaultValue { get; set; }

        public string Result { get; set; }
    }
}

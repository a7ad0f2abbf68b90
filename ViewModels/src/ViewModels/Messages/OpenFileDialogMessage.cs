/*
 * Request-and-reply message. The sender fixes the filter and starting folder at construction, and
 * Result stays writable so an answer can be written back.
 */
namespace ViewModels.Messages
{
    public class OpenFileDialogMessage
    {
        public OpenFileDialogMessage(string filter, string initialDirectory)
        {
            this.Filter = filter;
            this.InitialDirectory = initialDirectory;
        }

        public string Filter { get; private set; }

        public string Result { get; set; }

        public string InitialDirectory { get; private set; }
    }
}

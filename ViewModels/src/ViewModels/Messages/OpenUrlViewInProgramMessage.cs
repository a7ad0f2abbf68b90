/*
 * Message carrying one URL string, given to its constructor.
 */
namespace ViewModels.Messages
{
    public class OpenUrlViewInProgramMessage
    {
        public OpenUrlViewInProgramMessage(string url)
        {
            Url = url;
        }

        public string Url { get; set; }
    }
}

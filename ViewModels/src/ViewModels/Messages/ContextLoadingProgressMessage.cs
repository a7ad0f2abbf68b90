/*
 * Message holding one integer progress value, given to its constructor.
 */
namespace ViewModels.Messages
{
    public class ContextLoadingProgressMessage
    {
        public ContextLoadingProgressMessage(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; set; }
    }
}

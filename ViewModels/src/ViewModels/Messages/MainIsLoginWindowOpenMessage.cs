/*
 * Message carrying one boolean IsOpen flag, given to its constructor.
 */
namespace ViewModels.Messages
{
    public class MainIsLoginWindowOpenMessage
    {
        public MainIsLoginWindowOpenMessage(bool isOpen)
        {
            IsOpen = isOpen;
        }

        public bool IsOpen { get; set; }
    }
}

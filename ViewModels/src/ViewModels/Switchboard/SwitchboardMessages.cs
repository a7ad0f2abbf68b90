using ViewModels.Globals;

namespace ViewModels.Messages
{
    /// <summary>Asks for the global properties: the recipient (SwitchboardViewModel) fills them in during the send.</summary>
    public class GlobalPropertyMessage
    {
        public IGlobalProperty GlobalProperty { get; set; }
    }

    /// <summary>The switchboard's phone book window opened or is closing.</summary>
    public class PhoneBookWindowStateMessage
    {
        public PhoneBookWindowStateMessage(bool isClosing)
        {
            IsClosing = isClosing;
        }

        public bool IsClosing { get; }
    }
}

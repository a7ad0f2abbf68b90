/*
 * Empty marker message; its type alone carries the signal to receivers.
 */
namespace ViewModels.Messages
{

    public class SettingsChangedMessage
    {
        public SettingsChangedMessage()
        {
        }
    }
}

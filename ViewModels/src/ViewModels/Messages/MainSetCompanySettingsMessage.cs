/*
 * Message carrying one CommunicatorSetting instance, given to its constructor and settable
 * afterwards.
 */
using Models.Settings;

namespace ViewModels.Messages
{
    public class MainSetCompanySettingsMessage
    {
        public MainSetCompanySettingsMessage(CommunicatorSetting settings)
        {
            Settings = settings;
        }

        public CommunicatorSetting Settings { get; set; }
    }
}

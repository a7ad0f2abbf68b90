/*
 * Message carrying the Tab value given to its constructor.
 */
namespace ViewModels.Messages
{
    public class OpenSettingsMessage
    {
        public OpenSettingsMessage(Tab tab)
        {
            Tab = tab;
        }

        public Tab Tab { get; set; }
    }
}

/*
 * Empty marker message; receivers react to its type, not to any data.
 */
namespace ViewModels.Messages
{

    public class SoftphoneLoadConfigMessage
    {
        public SoftphoneLoadConfigMessage()
        {
        }
    }
}

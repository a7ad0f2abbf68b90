/*
 * Carries a ForceUpdate flag that cannot be changed once the message is constructed.
 */
namespace ViewModels.Messages
{

    public class UpdateApplicationMessage
    {
        public UpdateApplicationMessage(bool forceUpdate)
        {
            ForceUpdate = forceUpdate;
        }

        public bool ForceUpdate { get; private set; }
    }
}

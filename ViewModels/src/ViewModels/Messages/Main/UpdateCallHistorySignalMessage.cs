/*
 * Signal message with a single flag, set by the constructor and writable later, that tells
 * receivers whether an update is in progress.
 */
namespace ViewModels.Messages.Main
{
    public class UpdateCallHistorySignalMessage
    {
        private bool _IsUpdating;

        public bool IsUpdating
        {
            get { return _IsUpdating; }
            set { _IsUpdating = value; }
        }

        public UpdateCallHistorySignalMessage(bool isUpdating)
        {
            _IsUpdating = isUpdating;
        }
    }
}

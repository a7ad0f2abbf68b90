/*
 * Signal message with a single flag, set by the constructor and writable later, that tells
 * receivers whether an update is in progress.
 */
namespace ViewModels.Messages.Overview
{
    public class OverviewCustomGridRefreshMessage
    {
        private bool _IsUpdating;

        public bool IsUpdating
        {
            get { return _IsUpdating; }
            set { _IsUpdating = value; }
        }

        public OverviewCustomGridRefreshMessage(bool isUpdating)
        {
            _IsUpdating = isUpdating;
        }
    }
}

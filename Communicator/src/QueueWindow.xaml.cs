/*
 * Queue window that keeps the settings it was created with in Setting and opens without being
 * topmost.
 */
using System.Timers;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight.Threading;

namespace Communicator
{
    public partial class QueueWindow
    {
        public Models.Settings.QueueWindow Setting { get; private set; }
        //Init the window with needed settings
        public QueueWindow(Models.Settings.QueueWindow queueWindowSetting)
        {
            InitializeComponent();
            Topmost = false;
            Setting = queueWindowSetting;
        }
    }
}

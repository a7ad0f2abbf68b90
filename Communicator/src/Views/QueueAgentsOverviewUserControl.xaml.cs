/*
 * Shows the queue agent overview; its code only loads the view's markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Communicator.Views
{
    public partial class QueueAgentsOverviewUserControl : UserControl
    {
        public QueueAgentsOverviewUserControl()
        {
            InitializeComponent();
        }
    }
}

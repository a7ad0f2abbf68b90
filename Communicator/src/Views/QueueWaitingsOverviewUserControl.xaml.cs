/*
 * Shows the overview of waiting callers; its code only loads the view's markup.
 */
using Models;
using System.Windows;
using System.Windows.Controls;

namespace Communicator.Views
{
    public partial class QueueWaitingsOverviewUserControl : UserControl
    {
        public QueueWaitingsOverviewUserControl()
        {
            InitializeComponent();
        }
    }
}

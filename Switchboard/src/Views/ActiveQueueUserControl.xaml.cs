/*
 * Code-behind that only loads the control's XAML layout, a single empty grid, and adds no
 * behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Threading;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for ActiveQueueUserControl.xaml
    /// </summary>
    public partial class ActiveQueueUserControl : UserControl
    {
        public ActiveQueueUserControl()
        {
            InitializeComponent();
        }
    }
}

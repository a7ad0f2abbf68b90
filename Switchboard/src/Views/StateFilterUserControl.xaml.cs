/*
 * Code-behind for the state filter view that does nothing beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for StateFilterUserControl.xaml
    /// </summary>
    public partial class StateFilterUserControl : UserControl
    {
        public StateFilterUserControl()
        {
            InitializeComponent();
        }
    }
}

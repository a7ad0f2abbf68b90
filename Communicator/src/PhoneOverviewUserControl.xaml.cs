/*
 * Opens the clicked button's attached context menu on an ordinary left click, placed beside that
 * button.
 */
using System.Windows;
using System.Windows.Controls;

namespace Communicator
{
    /// <summary>
    /// Interaction logic for PhoneOverviewUserControl.xaml
    /// </summary>
    public partial class PhoneOverviewUserControl : UserControl
    {
        public PhoneOverviewUserControl()
        {
            InitializeComponent();
        }

        private void me_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnSwitchboardControls_Click(object sender, RoutedEventArgs e)
        {
            // A sender with no menu is ignored and its Click event left unhandled.
            if (sender is FrameworkElement element && element.ContextMenu != null && element.ContextMenu.Items != null)
            {
                // The target must be set before opening so the menu is positioned next to the
                // clicked button.
                element.ContextMenu.PlacementTarget = element;
                element.ContextMenu.IsOpen = true;
                // Marking the event handled stops the Click from bubbling to parent elements.
                e.Handled = true;
            }
        }
    }
}

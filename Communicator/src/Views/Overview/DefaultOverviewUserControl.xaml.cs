/*
 * An overview tile that finds the nearest OverviewViewModel among its logical ancestors once it
 * has loaded. It shows a controls button on hover when the switchboard controls setting is on, and
 * the button opens the parent Grid's context menu next to itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModels;

namespace Communicator.Views.Overview
{
    /// <summary>
    /// Interaction logic for DefaultOverviewUserControl.xaml
    /// </summary>
    public partial class DefaultOverviewUserControl : UserControl
    {
        private OverviewViewModel ViewModel = null;
        private OverviewCustomViewModel custom = null;
        public DefaultOverviewUserControl()
        {
            Loaded += DefaultOverviewUserControl_Loaded;
            InitializeComponent();
        }

        private void DefaultOverviewUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel = GetParentViewModel(this);
        }

        /// <summary>
        /// Walks the logical Parent chain and returns the first DataContext that is an
        /// OverviewViewModel, or null when the top is reached.
        /// </summary>
        private OverviewViewModel GetParentViewModel(FrameworkElement element)
        {
            if (element.DataContext is OverviewViewModel)
            {
                return element.DataContext as OverviewViewModel;
            }
            else if (element.Parent is FrameworkElement)
            {
                return GetParentViewModel(element.Parent as FrameworkElement);
            }
            return null;
        }

        private void btnOverviewControls_Click(object sender, RoutedEventArgs e)
        {
            var contextMenuItemData = sender as FrameworkElement;
            if (contextMenuItemData != null)
            {
                //Parent of all the user controls
                var contextMenu = ((Grid)this.Parent).ContextMenu;
                if ((contextMenu != null) && (contextMenu.Items != null))
                {
                    contextMenu.Visibility = Visibility.Visible;
                    // Anchoring the menu to the clicked element makes it open next to the button.
                    contextMenu.PlacementTarget = contextMenuItemData as UIElement;
                    contextMenu.IsOpen = true;
                    e.Handled = true;
                }
            }
        }

        private void grdMain_MouseEnter(object sender, MouseEventArgs e)
        {
            // Relies on Loaded having found a view model. A null setting counts as false, so the
            // button stays hidden.
            if (ViewModel.Settings.SwitchboardControls.GetValueOrDefault()) btnOverviewControls.Visibility = Visibility.Visible;
        }

        private void grdMain_MouseLeave(object sender, MouseEventArgs e)
        {
            btnOverviewControls.Visibility = Visibility.Hidden;
        }
    }
}

/*
 * Connects a WatchViewModel to this control. A DataContext change stores the view model and gives
 * it a delegate that opens an EditWatchWindow as a modal dialog, centred on the window that
 * contains this control. Pressing Delete in the grid runs the view model's DeleteCommand when a
 * row is selected and the command allows it.
 */
using GalaSoft.MvvmLight.Threading;
using Switchboard.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModels.Switchboard;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SettingsWatchUserControl.xaml
    /// </summary>
    public partial class SettingsWatchUserControl : UserControl
    {
        /// <summary>
        /// Set only when the DataContext is a WatchViewModel; it is not cleared if the DataContext
        /// later changes to another type.
        /// </summary>
        private WatchViewModel viewModel;

        public SettingsWatchUserControl()
        {
            this.DataContextChanged += SettingsWatchUserControl_DataContextChanged;
            InitializeComponent();
        }

        private void SettingsWatchUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null && this.DataContext is WatchViewModel)
            {
                this.viewModel = this.DataContext as WatchViewModel;
                viewModel.OpenEditWindowAction = new System.Action(OpenEditWindow);
            }
        }

        private void OpenEditWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var window = new EditWatchWindow(false);
                // Window.GetWindow finds the enclosing window directly, so no manual walk up the
                // Parent chain is needed here.
                window.Owner = Window.GetWindow(this);
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            });
        }
        private void DataGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            // Any other key, or Delete with no selected row, does nothing.
            if (e.Key == Key.Delete && dataGrid.SelectedItem != null)
            {
                // The command is checked and run with a null parameter, so the grid's selected
                // item is not passed to it.
                if (viewModel != null && viewModel.DeleteCommand.CanExecute(null))
                {
                    viewModel.DeleteCommand.Execute(null);
                }
            }
        }
    }
}

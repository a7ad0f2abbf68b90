/*
 * A modal window that lists run-program settings in a data grid. A RunProgramsViewModel found in
 * DataContext drives it through three actions that are wired whenever the DataContext changes:
 * refresh the grid, open the edit dialog, and close. The SettingsViewModel passed to the
 * constructor is kept only so it can be told to raise its properties when the window closes. Each
 * action marshals its work onto the UI thread.
 */
using System;
using System.Windows;
using Helpers;
using ViewModels;
using GalaSoft.MvvmLight.Threading;
using Switchboard;

namespace Communicator
{
    /// <summary>
    /// Interaction logic for RunPrograms.xaml
    /// </summary>
    public partial class RunPrograms : Window
    {
        /************************************/
        /* Private vars                     */
        /************************************/
        private SettingsViewModel _viewModel;

        /************************************/
        /* Class methods                    */
        /************************************/
        public RunPrograms(SettingsViewModel viewModel)
        {
            this._viewModel = viewModel;
            // This is subscribed before InitializeComponent so that a DataContext set while the
            // XAML loads also gets its actions wired.
            this.DataContextChanged += RunPrograms_DataContextChanged;
            InitializeComponent();
        }

        private void RunPrograms_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = this.DataContext as RunProgramsViewModel;
            if (vm != null)
            {
                vm.OpenEditWindowAction = new Action(OpenEditWindow);
                vm.UpdateData = new Action(UpdateDataGrid);
                vm.CloseWindowAction = new Action(CloseWindow);
            }
        }

        /// <summary>
        /// Fill the data grid when the window has loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateDataGrid();
        }


        private void UpdateDataGrid()
        {
            // CheckBeginInvokeOnUI runs the lambda at once on the UI thread, or posts it there
            // otherwise, so the view model may call UpdateData from any thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var vm = this.DataContext as RunProgramsViewModel;
                if (vm != null)
                {
                    this.dgProgramRunSettings.ItemsSource = vm.RunPrograms;
                    // Refresh re-reads the items because assigning the same collection instance
                    // again would not, by itself, make the grid redraw.
                    this.dgProgramRunSettings.Items.Refresh();
                }
            });
        }

        private void OpenEditWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var newRun = new NewRunProgram();
                newRun.Owner = this;
                // ShowDialog blocks this lambda until the edit window closes, and the edit window
                // has this window as its owner.
                newRun.ShowDialog();
            });
        }

        private void CloseWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // The settings view model is told to raise its properties before this window
                // closes. This is the only use of _viewModel.
                _viewModel.RaiseProperties();
                this.Close();
            });
        }
    }
}

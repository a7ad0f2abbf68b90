/*
 * Code-behind for the grid of programs to run on calls. When the grid loads, it takes the grid's
 * RunProgramsViewModel and gives it two callbacks: one opens a modal NewRunProgram window, the
 * other rebinds the grid to the view model's RunPrograms list. Both callbacks run their work on
 * the UI thread, so the view model can call them from any thread.
 */
using GalaSoft.MvvmLight.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using ViewModels;
using Models;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SettingsRunProgramsUserControls.xaml
    /// </summary>
    public partial class SettingsRunProgramsUserControls : UserControl
    {
        RunProgramsViewModel _viewModel;
        public SettingsRunProgramsUserControls()
        {
            InitializeComponent();
        }

        private void dgProgramRunSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // This is null when the grid's data context is not a RunProgramsViewModel; the
            // callbacks are then never wired and the grid stays empty.
            _viewModel = (sender as DataGrid).DataContext as RunProgramsViewModel;

            if (_viewModel != null)
            {
                _viewModel.OpenEditWindowAction = new System.Action(OpenEditWindow);

                _viewModel.UpdateData = new System.Action(UpdateDataGrid);
            }
            // This fills the grid once on load, because UpdateData only fires when the view model
            // later changes its list.
            UpdateDataGrid();
            
        }

        void UpdateDataGrid()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (_viewModel != null)
                {
                    dgProgramRunSettings.ItemsSource = _viewModel.RunPrograms;
                    //temp hack to fix datagrid not displaying properly
                    dgProgramRunSettings.Items.Refresh();
                }
            });
        }

        void OpenEditWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                NewRunProgram _window = new NewRunProgram();
                // If setting the owner throws, the dialog still opens, only without an owner.
                try
                {
                    _window.Owner = Window.GetWindow(this);
                }
                catch (Exception)
                {
                    
                }
                _window.ShowDialog();
            });
        }
    }
}

/*
 * Modal editor for one employee state schedule. The constructor hands the shared schedule view
 * model a close callback and then the schedule to load. Closing the window by any route tells the
 * view model to reset its properties.
 */
using ViewModels;
using System.Windows;
using Models;
using System.ComponentModel;
using System;

namespace Shared.Views
{
    public partial class EditStateScheduleWindow : Window
    {
        private PhoneAndStateScheduleViewModel viewModel;

        public EditStateScheduleWindow(EmployeeStateSchedule schedule)
        {
            // The Closing handler is attached first, so the reset also runs when the window is
            // closed through the callback.
            Closing += new CancelEventHandler(Window_Closing);
            InitializeComponent();
            if (this.DataContext != null && this.DataContext is PhoneAndStateScheduleViewModel)
            {
                viewModel = this.DataContext as PhoneAndStateScheduleViewModel;
                viewModel.CloseEditStateScheduleWindowAction = new System.Action(CustomClose);
                // Loading comes after the close callback is set, so the load step can already
                // close the window.
                viewModel.OnEditStateScheduleViewLoaded(schedule);
            }
        }

        private void CustomClose()
        {
            this.Close();
        }

        private void Window_Closing( object sender, CancelEventArgs e )
        {
            viewModel.ResetProperties();
        }
    }
}

/*
 * Code-behind for a modal repeat-schedule window. Its constructor gives the schedule view model a
 * close callback, which the view model can call from any thread. That wiring happens only if the
 * DataContext is already that view model once InitializeComponent returns.
 */
using ViewModels;
using System.Windows;
using GalaSoft.MvvmLight.Threading;

namespace Shared.Views
{
    public partial class EditRepeatScheduleWindow : Window
    {
        private PhoneAndStateScheduleViewModel viewModel;
        public EditRepeatScheduleWindow()
        {
            InitializeComponent();
            if (this.DataContext != null && this.DataContext is PhoneAndStateScheduleViewModel)
            {
                viewModel = this.DataContext as PhoneAndStateScheduleViewModel;
                viewModel.CloseRepeatWindowAction = new System.Action(CustomClose);
            }
        }

        private void CustomClose()
        {
            // Close must run on the dispatcher thread. A call from a background thread is queued
            // there instead of being run directly.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this.Close();
            });
        }
    }
}

/*
 * User control inside the schedule editing UI. It lets the schedule view model reset the state
 * combo box through a clear callback. Opening the date and time selector switches the view model
 * out of template period mode.
 */
using System;
using System.Windows.Controls;
using ViewModels;

namespace Shared.Views
{
    public partial class PhoneAndStateEditUserControl : UserControl
    {
        private PhoneAndStateScheduleViewModel viewModel;
        public PhoneAndStateEditUserControl()
        {
            InitializeComponent();
            if (this.DataContext != null && this.DataContext is PhoneAndStateScheduleViewModel)
            {
                viewModel = this.DataContext as PhoneAndStateScheduleViewModel;
                // This is wired only when the DataContext is already the schedule view model after
                // InitializeComponent.
                viewModel.ClearSelectionsAction = new Action(ClearSelections);
            }
        }

        private void ClearSelections()
        {
            // Index 1, not -1, is chosen, so clearing leaves the second entry selected rather than
            // an empty box.
            this.comboState.SelectedIndex = 1;
        }


        private void DateAndTimeSelectorUserControl_DateTimeOpened(object sender, EventArgs e)
        {
            viewModel.IsPeriodeTemplate = false;
        }
    }
}

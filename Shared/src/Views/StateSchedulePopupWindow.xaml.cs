/*
 * Popup window for one state, identified by the integer passed to the constructor. It registers
 * callbacks with the schedule view model to open the phone action editor as a modal child and to
 * close itself. It then hands the view model that state id.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ViewModels;

namespace Shared.Views
{
    public partial class StateSchedulePopupWindow : Window
    {
        private PhoneAndStateScheduleViewModel viewModel;

        public StateSchedulePopupWindow(int DTOStateID)
        {
            InitializeComponent();
            if (this.DataContext != null && this.DataContext is PhoneAndStateScheduleViewModel)
            {
                viewModel = this.DataContext as PhoneAndStateScheduleViewModel;
                viewModel.OpenPhoneActionEditWindowAction = new System.Action(() => OpenPhoneActionEditWindow());
                viewModel.ClosePopupWindowAction = new System.Action(()=> CustomClose());
                // The id is passed only after both callbacks are set, so the view model can
                // already open the editor or close this window while handling it.
                viewModel.SetStateDTOID(DTOStateID);
            }
        }

        private void CustomClose()
        {
            Close();
        }

        private void OpenPhoneActionEditWindow()
        {
            var window = new PhoneActionEditWindow
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.ShowDialog();
        }

        private void comboPostpone_Loaded(object sender, RoutedEventArgs e)
        {
            // The postpone combo box defaults to its first entry only when nothing is selected
            // yet, keeping any existing choice.
            if (sender is ComboBox comboBox && comboBox is not null && comboBox.SelectedIndex == -1)
                comboBox.SelectedIndex = 0;               
        }
    }
}

/*
 * Code-behind for the general settings. On load, the switchboard and full caller-history
 * checkboxes are shown only when the SettingsViewModel grants those functions. The phone pickers
 * for calls and texts are captured as they load and are reset to their first item whenever a
 * selection changes. Checking a box asks the view model to check the auto-run registry entry, and
 * the knock-on checkbox stores the opposite of its value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ViewModels;
using Models;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SettingsGeneralUserControl.xaml
    /// </summary>
    public partial class SettingsGeneralUserControl : UserControl
    {
        /// <summary>
        /// Each stays null until its picker's Loaded handler runs.
        /// </summary>
        CustomCombobox ccomboForCall, ccomboForSMS;

        public SettingsGeneralUserControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SettingsViewModel _dataContext = this.DataContext as SettingsViewModel;
            if (_dataContext != null)
            {
                if (_dataContext.GlobalProperty.HaveAccess(Functions.ActivateSwitchboard))
                {
                    CheckboxActivateSwitchboard.Visibility = Visibility.Visible;
                }

                if (_dataContext.GlobalProperty.HaveAccess(Functions.showfullhistory))
                {
                    chkShowCallerHistory.Visibility = Visibility.Visible;
                }
            }
        }

        private void cmbPhones_Loaded(object sender, RoutedEventArgs e)
        {
            ccomboForCall = sender as CustomCombobox;
        }

        private void cmbPhoneforSMS_Loaded(object sender, RoutedEventArgs e)
        {
            ccomboForSMS = sender as CustomCombobox;
        }

        private void CustomCombox_SelectionChanged(object sender, EventArgs e)
        {
            // Both pickers are reset, whichever one raised the event; a picker with no items keeps
            // its selection.
            if (ccomboForCall.Count > 0)
            {
                ccomboForCall.SelectedIndex = 0;
             
            }

            if (ccomboForSMS.Count > 0)
            {
                ccomboForSMS.SelectedIndex = 0;
               
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SettingsViewModel _dataContext = this.DataContext as SettingsViewModel;
            if (_dataContext != null)
            {
                _dataContext.CheckAutoRunRegistry();
            }
        }

        private void CheckBox_KnockOnIsActive_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            SettingsViewModel _dataContext = this.DataContext as SettingsViewModel;
            if (_dataContext != null)
            {
                var checkBox = (CheckBox)sender;
                // The inverse of the new value is stored: checked gives false, unchecked gives
                // true, and indeterminate gives false.
                _dataContext.KnockOnIsActiveMemorizedValue = checkBox.IsChecked.HasValue ? !checkBox.IsChecked.Value : false;
            }
        }
    }
}

/*
 * Code-behind for the advanced settings. Unchecking the URL-call checkbox runs netsh through a
 * hidden cmd.exe to delete the HTTP URL reservation that covers every host on port 8733.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SettingsAdvancedUserControl.xaml
    /// </summary>
    public partial class SettingsAdvancedUserControl : UserControl
    {
        public SettingsAdvancedUserControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SettingsViewModel _dataContext = this.DataContext as SettingsViewModel;
        }

        //Removes the restriction to allow a connection on a different ip than localhost if the IP field is unlocked (+:)
        private void CheckBoxUrlCall_Unchecked(object sender, RoutedEventArgs e)
        {
            RemoveURLACL();
        }

        private void RemoveURLACL()
        {
            Process _process = new Process();
            ProcessStartInfo _psi = new ProcessStartInfo();
            _psi.WindowStyle = ProcessWindowStyle.Hidden;
            // The runas verb asks for elevation, so a UAC prompt may appear, because deleting a
            // URL reservation needs administrator rights.
            _psi.Verb = "runas";
            _psi.FileName = "cmd.exe";
            _psi.Arguments = "/C netsh http delete urlacl http://+:8733/";
            _process.StartInfo = _psi;
            // Start returns without waiting for netsh, and the result is not checked.
            try
            {
                _process.Start();
            }
            catch (Win32Exception)
            {
                // The elevation prompt was declined; the reservation stays in place.
            }
            _process.Dispose();
        }
    }
}

/*
 * Gives the SettingsViewModel a callback that refreshes the hotkeys data grid, so the grid can be
 * redrawn after hotkey properties change. The refresh is marshaled to the UI thread, so the view
 * model may call it from any thread.
 */
using GalaSoft.MvvmLight.Threading;
using System.Windows;
using System.Windows.Controls;
using ViewModels;

namespace Shared.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsHotkeysUserControl.xaml
    /// </summary>
    public partial class SettingsHotkeysUserControl : UserControl
    {
        public SettingsHotkeysUserControl()
        {
            // Hooked before InitializeComponent, so a DataContext assigned in XAML also sets up
            // the callback.
            DataContextChanged += SettingsHotkeysWindow_DataContextChanged;
            InitializeComponent();
        }

        private void SettingsHotkeysWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = DataContext as SettingsViewModel;
            if (viewModel != null)
            {
                viewModel.UpdateHotkeyProperties = UpdateDatagridHotkeysLeyout;
            }
        }

        private void UpdateDatagridHotkeysLeyout()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
              dataGridHotkeys.UpdateLayout();
              dataGridHotkeys.UpdateDefaultStyle();
              // Items.Refresh re-reads the bound rows, so in-place changes to existing hotkey
              // objects appear.
              dataGridHotkeys.Items.Refresh();
            });
        }
    }
}

/*
 * Lets the chat settings view model ask for a folder picker. Whenever the DataContext becomes a
 * SettingsViewModel, it receives a callback that shows a WinForms folder dialog seeded with the
 * current download path and then writes the chosen path back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ViewModels.Handlers;
using Models;

namespace Communicator.Views
{
    public partial class SettingsChatUserControl : UserControl
    {
        private ViewModels.SettingsViewModel viewModel;

        public SettingsChatUserControl()
        {
            // Hooked before InitializeComponent, so a DataContext assigned while the XAML loads
            // also triggers the wiring.
            this.DataContextChanged += SettingsChatUserControl_DataContextChanged;
            InitializeComponent();
        }

        private void SettingsChatUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            viewModel = this.DataContext as ViewModels.SettingsViewModel;
            if (viewModel != null)
            {
                viewModel.OpenFilePathAction = new Action(OpenFileDialog);
            }
        }

        private void OpenFileDialog()
        {
            // Invoke runs the dialog on the UI thread, so the callback can be raised from another
            // thread and returns only after the dialog closes.
            this.Dispatcher.Invoke(new Action(delegate ()
            {
                using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog =
                    new System.Windows.Forms.FolderBrowserDialog())
                {
                    folderBrowserDialog.SelectedPath = viewModel.DownloadPath;
                    folderBrowserDialog.ShowNewFolderButton = true;
                    folderBrowserDialog.Description = StaticTranslations.Instance.Translate("Select download path");
                    folderBrowserDialog.ShowDialog();
                    // The dialog result is not checked; after a cancel, SelectedPath still holds
                    // the path seeded above.
                    viewModel.DownloadPath = folderBrowserDialog.SelectedPath;
                }
            }));
        }
    }
}

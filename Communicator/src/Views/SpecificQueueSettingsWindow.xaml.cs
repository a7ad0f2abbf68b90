/*
 * When the queue settings window closes, it asks the OverviewViewModel it is bound to to rebuild
 * its overview grid through that view model's GenerateGridAction callback.
 */
using System.Windows;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SpecificQueueSettingsWindow.xaml
    /// </summary>
    public partial class SpecificQueueSettingsWindow : Window
    {
        public SpecificQueueSettingsWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.DataContext != null && this.DataContext is OverviewViewModel)
            {
                OverviewViewModel _viewmodel = this.DataContext as OverviewViewModel;

                // The callback is optional; if it is not set, closing does nothing extra, and the
                // close is never cancelled here.
                if (_viewmodel.GenerateGridAction != null)
                    _viewmodel.GenerateGridAction();
            }
        }
    }
}

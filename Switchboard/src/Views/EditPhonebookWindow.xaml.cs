/*
 * Gives the phonebook view model a way to close this edit window. After the XAML loads, the window
 * reads a PhonebookViewModel from its data context and hands it a close callback that runs on the
 * UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using ViewModels.Switchboard;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for EditPhonebookWindow.xaml
    /// </summary>
    public partial class EditPhonebookWindow : Window
    {
        public EditPhonebookWindow()
        {
            InitializeComponent();

            // Read right after InitializeComponent, so only a data context set by the XAML is seen
            // here.
            PhonebookViewModel viewModel = this.DataContext as PhonebookViewModel;
            if (viewModel != null)
            {
                viewModel.CloseEditPhonebookAction = CloseWindow;
            }
        }
        private void CloseWindow()
        {
            // Runs Close at once when already on the UI thread, otherwise queues it there.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Close();
            });
        }
    }
}

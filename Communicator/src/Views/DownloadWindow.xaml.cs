/*
 * Window code-behind that either cancels the download through the DownloadViewModel held in
 * DataContext and then closes, or closes itself once the progress bar reaches 100.
 */
using System.Windows;
using System.Windows.Controls;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for DownloadWindow.xaml
    /// </summary>
    public partial class DownloadWindow : Window
    {
        public DownloadWindow()
        {
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // DataContext must hold a DownloadViewModel here, since any other object makes this
            // cast yield null.
            var dataContext = this.DataContext as DownloadViewModel;

            dataContext.CancelDownload();
            Close();
        }

        private void ProgressBarDownload_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The value must equal exactly 100 to close the window, so a value just below it
            // leaves the window open.
            if (e.NewValue == 100)
            {
                Close();
            }
        }

    }
}

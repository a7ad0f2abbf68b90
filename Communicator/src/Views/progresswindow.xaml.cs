/*
 * Shows an OpenProgressMessage as a window, with its header as the title and its text in the body.
 * It also hands the message a Close callback, so code holding the message can close the window
 * from any thread until the window closes.
 */
using System.Windows;
using ViewModels.Messages;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        private OpenProgressMessage _message;
        public ProgressWindow(OpenProgressMessage message)
        {
            InitializeComponent();
            _message = message;
            Title = message.Header;
            messageTextBlock.Text = message.Text;
            // Whoever holds the message can now shut this window through Close; OnClosing removes
            // the callback again.
            message.Close = CloseWindow;
        }
        public void CloseWindow()
        {
            // The callback may run on a worker thread, so the close is run on the UI dispatcher,
            // or at once if already on it.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(
                delegate
                {
                    Close();
                }
            );
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Clearing the callback means later calls through the message no longer reach this
            // window.
            _message.Close = null;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

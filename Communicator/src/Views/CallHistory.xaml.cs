using System.Windows;
using ViewModels;

namespace Communicator
{
    /// <summary>
    /// The call log of the phone (CallHistoryViewModel): read anew when the window opens, a page more on More.
    /// </summary>
    public partial class CallHistory : Window
    {
        public CallHistory()
        {
            InitializeComponent();
        }

        private CallHistoryViewModel ViewModel => DataContext as CallHistoryViewModel;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.GetCallLogNew("LogNew - Open");
        }

        private void More_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.GetMoreCallLog();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

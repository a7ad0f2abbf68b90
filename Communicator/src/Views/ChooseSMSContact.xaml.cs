using System.Windows;

namespace Communicator
{
    /// <summary>
    /// The user ticks the groups (MainWindowViewModel.ClickedSMSGroup) whose mobiles get a group SMS.
    /// </summary>
    public partial class ChooseSMSContact : Window
    {
        public ChooseSMSContact()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

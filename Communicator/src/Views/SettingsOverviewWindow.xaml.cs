using System.Windows;

namespace Communicator.Views
{
    /// <summary>
    /// The overview wall's settings pages (OverviewViewModel), opened on the page asked for.
    /// </summary>
    public partial class SettingsOverviewWindow : Window
    {
        public SettingsOverviewWindow(int activeTab)
        {
            InitializeComponent();
            if (activeTab >= 0 && activeTab < tabSettings.Items.Count)
                tabSettings.SelectedIndex = activeTab;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

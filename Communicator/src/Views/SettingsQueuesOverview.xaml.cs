/*
 * Shows the queue settings overview and makes each combo box start on its first item when nothing
 * is selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace Communicator.Views
{
    public partial class SettingsQueuesOverview : UserControl
    {
        public SettingsQueuesOverview()
        {
            InitializeComponent();
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            var comboBox = sender as ComboBox;

            if (comboBox != null)
            {
                // The first item is chosen only when the box has items and no selection, so an
                // existing selection is kept.
                if (comboBox.Items != null && comboBox.Items.Count > 0 && comboBox.SelectedIndex == -1)
                    comboBox.SelectedIndex = 0;
            }
        }
    }
}

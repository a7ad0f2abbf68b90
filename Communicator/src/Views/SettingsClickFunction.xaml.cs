/*
 * Clicking the label text toggles the checkboxMaxi checkbox, so the text acts as part of the
 * checkbox.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SettingsClickFunction.xaml
    /// </summary>
    public partial class SettingsClickFunction : UserControl
    {
        public SettingsClickFunction()
        {
            InitializeComponent();
        }

        private void TextBlock_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Negating a nullable bool leaves an indeterminate (null) value as null.
            checkboxMaxi.IsChecked = !checkboxMaxi.IsChecked; 
        }
    }
}

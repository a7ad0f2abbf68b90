/*
 * The code only loads this visual panel's XAML layout; nothing else is done in code.
 */
using System.Windows.Controls;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SettingsVisualUserControl.xaml
    /// </summary>
    public partial class SettingsVisualUserControl : UserControl
    {
        public SettingsVisualUserControl()
        {
            InitializeComponent();
        }
    }
}

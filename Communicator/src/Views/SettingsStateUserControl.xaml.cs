/*
 * The code only loads this state panel's XAML layout; nothing else is done in code.
 */
using System.Windows.Controls;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SettingsStateUserControl.xaml
    /// </summary>
    public partial class SettingsStateUserControl : UserControl
    {
        public SettingsStateUserControl()
        {
            InitializeComponent();
        }
    }
}

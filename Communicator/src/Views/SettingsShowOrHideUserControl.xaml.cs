/*
 * The code only loads this show-or-hide panel's XAML layout; nothing else is done in code.
 */
using System.Windows.Controls;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SettingsShowOrHideUserControl.xaml
    /// </summary>
    public partial class SettingsShowOrHideUserControl : UserControl
    {
        public SettingsShowOrHideUserControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * The code only loads this softphone panel's XAML layout; nothing else is done in code.
 */
using System.Windows.Controls;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SettingsSoftphoneUserControl.xaml
    /// </summary>
    public partial class SettingsSoftphoneUserControl : UserControl
    {
        public SettingsSoftphoneUserControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the general settings page that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for SettingsGeneralUserControl.xaml
    /// </summary>
    public partial class SettingsGeneralUserControl : UserControl
    {
        public SettingsGeneralUserControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind that only loads the control's XAML-defined content when constructed.
 */
using System.Windows.Controls;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SettingsVisualOverview.xaml
    /// </summary>
    public partial class SettingsVisualOverview : UserControl
    {
        public SettingsVisualOverview()
        {
            // Builds the markup's elements and assigns its named fields.
            InitializeComponent();
        }
    }
}

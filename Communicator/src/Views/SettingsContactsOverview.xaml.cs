/*
 * Shows the contact settings overview; its code only loads the view's markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Communicator.Views
{
    public partial class SettingsContactsOverview : UserControl
    {
        public SettingsContactsOverview()
        {
            InitializeComponent();
        }
    }
}

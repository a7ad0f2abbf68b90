/*
 * Code-behind for the message log view that does nothing beyond loading the layout defined in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for MessageLogUserControl.xaml
    /// </summary>
    public partial class MessageLogUserControl : UserControl
    {
        public MessageLogUserControl()
        {
            InitializeComponent();
        }
    }
}

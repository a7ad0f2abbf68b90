/*
 * Code-behind for a horizontal panel holding MakeCallButton and TransferCallButton; the
 * constructor only loads the markup.
 */
using System.Windows;

namespace Communicator.Views
{
    /// <summary>
    /// Lógica de interacción para SimplePhoneUserControl.xaml
    /// </summary>
    public partial class SimplePhoneUserControl : System.Windows.Controls.UserControl
    {
        public SimplePhoneUserControl()
        {
            InitializeComponent();
        }
    }
}

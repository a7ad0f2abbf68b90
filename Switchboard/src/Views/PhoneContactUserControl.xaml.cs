/*
 * Code-behind for the phone contact view that does nothing beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for PhoneContactUserControl.xaml
    /// </summary>
    public partial class PhoneContactUserControl : UserControl
    {
        public PhoneContactUserControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Location filter user control; its code only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for LocationFilterUserControl.xaml
    /// </summary>
    public partial class LocationFilterUserControl : UserControl
    {
        public LocationFilterUserControl()
        {
            InitializeComponent();
        }
    }
}

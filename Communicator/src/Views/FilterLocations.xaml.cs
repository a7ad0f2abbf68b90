/*
 * User control whose code-behind adds no behaviour beyond building the elements declared in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for FilterLocations.xaml
    /// </summary>
    public partial class FilterLocations : System.Windows.Controls.UserControl
    {
        public FilterLocations()
        {
            // InitializeComponent creates the elements declared in the XAML for this control.
            InitializeComponent();
        }
    }
}

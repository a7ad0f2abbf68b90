/*
 * User control whose code-behind adds no behaviour; its constructor only calls InitializeComponent
 * to build the XAML-declared elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for FilterLocationUserControl.xaml
    /// </summary>
    public partial class FilterLocationUserControl : System.Windows.Controls.UserControl
    {
        public FilterLocationUserControl()
        {
            InitializeComponent();
        }
    }
}

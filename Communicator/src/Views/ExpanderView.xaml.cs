/*
 * User control with no logic of its own; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for ExpanderView.xaml
    /// </summary>
    public partial class ExpanderView : UserControl
    {
        public ExpanderView()
        {
            InitializeComponent();
        }
    }
}

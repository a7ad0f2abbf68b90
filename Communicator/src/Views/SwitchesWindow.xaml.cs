/*
 * Window code-behind whose constructor only loads the switches window markup.
 */
namespace Communicator.Views
{

    /// <summary>
    /// Interaction logic for SwitchesWindow.xaml
    /// </summary>
    public partial class SwitchesWindow : System.Windows.Window
    {
        public SwitchesWindow()
        {
            InitializeComponent();
        }
    }
}

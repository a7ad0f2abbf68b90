/*
 * Window code-behind whose constructor only loads the switches window markup.
 */
namespace Communicator.Views
{
	using ViewModels.Switches;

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

/*
 * Window code-behind whose base type and content are declared only in its XAML markup.
 */
namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for ScriptHelperWindow.xaml
    /// </summary>
    public partial class ScriptHelperWindow
    {
        public ScriptHelperWindow()
        {
            InitializeComponent();
        }
    }
}

/*
 * WPF code-behind that only loads the control's XAML-defined layout.
 */
using System.Windows.Controls;

namespace Communicator.Views
{
  public partial class SettingsBusyLightUserControl : UserControl
  {
    public SettingsBusyLightUserControl()
    {
      // Builds the markup's elements; named fields stay null until then.
      InitializeComponent();
    }
  }
}

/*
 * Partial class gets its UserControl base from the XAML; the constructor only loads that markup.
 */

namespace Communicator.Views
{
	public partial class SettingsCalendarUserControl
	{
		public SettingsCalendarUserControl()
		{
			InitializeComponent();
		}
	}
}

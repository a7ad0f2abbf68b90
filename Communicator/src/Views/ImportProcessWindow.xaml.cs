/*
 * Window code-behind whose constructor only loads the XAML-defined count text and progress bar.
 */
using System.Windows;

namespace Communicator.Views
{
	public partial class ImportProcessWindow : Window
	{
		public ImportProcessWindow()
		{
			InitializeComponent();
		}
	}
}

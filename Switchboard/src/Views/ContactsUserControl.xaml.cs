/*
 * Contacts list user control; its code only loads the layout defined in XAML.
 */
using ViewModels.Handlers;
using System.Windows.Controls;

namespace Switchboard.Views
{
	/// <summary>
	/// Interaction logic for ContactsUserControl.xaml
	/// </summary>
	public partial class ContactsUserControl : UserControl
	{
		public ContactsUserControl()
		{
			InitializeComponent();
		}
	}
}

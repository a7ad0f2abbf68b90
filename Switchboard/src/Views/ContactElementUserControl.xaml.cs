/*
 * Stack panel for one contact whose context menu is rebuilt each time it opens. The selected
 * contact comes from sending a GlobalPropertyMessage through the messenger and reading the
 * property that a recipient filled in. Each eligible phone gets call, do-not-disturb, pause and
 * forwarding entries, built from styles in this control's resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ViewModels.Handlers;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using ViewModels.Messages;
using ViewModels;
using Models;

namespace Switchboard.Views
{
	/// <summary>
	/// Interaction logic for ContactElementUserControl.xaml
	/// </summary>
	public partial class ContactElementUserControl : StackPanel
	{
		public ContactElementUserControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Items are always cleared first so nothing stale remains. A non-null Tag on the menu then
		/// hides it without building new items.
		/// </summary>
		private void SetupContextmenu(StackPanel stackpanel)
		{

			ContextMenu cm = stackpanel.ContextMenu;

			if (cm == null)
				return;

			if (cm.Items.Count > 0)
				cm.Items.Clear();

			if (cm.Tag != null)
			{
				cm.Visibility = System.Windows.Visibility.Hidden;
			}
			else
			{
				// Send is synchronous, so GlobalProperty is read straight afterwards; this relies
				// on a registered recipient having set it during the send.
				GlobalPropertyMessage glbMsg = new GlobalPropertyMessage();
				Messenger.Default.Send(glbMsg);
				IContactNode contactElement = glbMsg.GlobalProperty.SwitchboardSelectedContactElement;

				foreach (IPhoneItem phone in contactElement.Phones)
				{
					if (!phone.IsSpeedDial && !phone.IsDDINumber && !phone.IsExternalMobile)
					{
						MenuItem _Phone = new MenuItem();
						_Phone.DataContext = phone;
						_Phone.Style = this.Resources["menuItemStyle"] as Style;

						cm.Items.Add(_Phone);
						// Unlike the switchboard menu, this menu starts each phone with a call
						// entry whose data is only the extension string.
						MenuItem _minButton = new MenuItem();
						_minButton.DataContext = phone.Extension;
						_minButton.Style = this.Resources["callMenu"] as Style;
						_Phone.Items.Add(_minButton);

						MenuItem _DoNotDisturbMenu = new MenuItem();
						_DoNotDisturbMenu.DataContext = phone;
						_DoNotDisturbMenu.Style = this.Resources["dndMenu"] as Style;
						_Phone.Items.Add(_DoNotDisturbMenu);

						MenuItem _PauseMenu = new MenuItem();
						_PauseMenu.DataContext = phone;
						_PauseMenu.Style = this.Resources["pauseMenu"] as Style;
						_Phone.Items.Add(_PauseMenu);

						MenuItem _ForwardToMenu = new MenuItem();
						_ForwardToMenu.DataContext = phone;
						_ForwardToMenu.Style = this.Resources["forwardMenu"] as Style;

						string removeTranslated = StaticTranslations.Instance.Translate("remove").ToLower();
						// As in the switchboard menu, a header containing remove leaves the
						// forward item without children; otherwise the forward targets are added
						// below it.
						if (!_ForwardToMenu.Header.ToString().ToLower().Contains(removeTranslated) && !_ForwardToMenu.Header.ToString().ToLower().Contains("remove"))
						{
							MenuItem _CompanyForwardMenu = new MenuItem();
							_CompanyForwardMenu.DataContext = phone;
							_CompanyForwardMenu.Style = this.Resources["companyMenu"] as Style;
							_ForwardToMenu.Items.Add(_CompanyForwardMenu);
							_ForwardToMenu.Items.Add(new Separator());

							// Lists each other extension once and skips any phone that shares the
							// current phone's extension.
							List<string> phonesToAvoid = new List<string>();
							int phonescount = contactElement.Phones.Count();
							for (int i = 0; i < phonescount; i++)
							{
								if (contactElement.Phones.ElementAt(i).Extension != phone.Extension && !phonesToAvoid.Contains(contactElement.Phones.ElementAt(i).Extension))
								{
									object[] objArr = { contactElement.Phones.ElementAt(i), phone };

									MenuItem _PhoneForwardMenu = new MenuItem();
									_PhoneForwardMenu.DataContext = objArr;
									_PhoneForwardMenu.Style = this.Resources["phoneMenu"] as Style;
									_ForwardToMenu.Items.Add(_PhoneForwardMenu);
									phonesToAvoid.Add(contactElement.Phones.ElementAt(i).Extension);
								}
							}
							_ForwardToMenu.Items.Add(new Separator());

							MenuItem _removeForwardMenu = new MenuItem();
							_removeForwardMenu.DataContext = phone;
							_removeForwardMenu.Style = this.Resources["forwardMenu"] as Style;

							_ForwardToMenu.Items.Add(_removeForwardMenu);
						}
						_Phone.Items.Add(_ForwardToMenu);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the menu on every opening; senders that are not stack panels are ignored.
		/// </summary>
		private void Stackpanel_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			if (!(sender is StackPanel stackpanel))
				return;

			SetupContextmenu(stackpanel);
		}
	}
}

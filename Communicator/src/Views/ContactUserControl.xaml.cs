/*
 * A contact card that shows an employee's calendar phone list, refreshes that list when calendar
 * update messages arrive, and turns Enter or Shift+Enter on a row into the row's call or transfer
 * button command. Each instance subscribes to the shared messenger and filters messages against
 * its own DataContext. Keyboard focus entering the list is moved onto an item container so that
 * arrow keys and Enter act on a row. Setting ShowBorder to false drops the border style once the
 * control has loaded.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Models;
using ViewModels;
using ViewModels.Messages;
using ViewModels.Messages.Calendar;
using CommonServiceLocator;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for ContactUserControl.xaml
    /// </summary>
    public partial class ContactUserControl : UserControl
    {
        /// <summary>
        /// Registered under the name ContactTypeProp, the same as the CLR wrapper below, so XAML
        /// setters and bindings resolve to this field; the default is Commoner.
        /// </summary>
        public static readonly DependencyProperty ContactType =
            DependencyProperty.Register("ContactTypeProp", typeof(EnumContactType), typeof(ContactUserControl), new FrameworkPropertyMetadata(EnumContactType.Commoner));

        /// <summary>
        /// Read only in the Loaded handler, so a value set after Loaded has no effect on the
        /// border.
        /// </summary>
        public static readonly DependencyProperty ShowBorderProperty =
            DependencyProperty.Register("ShowBorder", typeof(bool), typeof(ContactUserControl), new FrameworkPropertyMetadata(true));

        public ContactUserControl()
        {
            // Removing the handler before adding it keeps at most one subscription.
            this.Loaded -= ContactUserControl_Loaded;

            this.Loaded += ContactUserControl_Loaded;

            // Unregister before Register keeps this recipient from receiving each message twice.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<CalendarUpdateMessage>(this, CalenderUpdateMessageRecived);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<CalendarUpdateMessage>(this, CalenderUpdateMessageRecived);

            InitializeComponent();
        }


        /// <summary>
        /// Every instance receives every calendar message, so the handler filters by reference to
        /// its own DataContext.
        /// </summary>
        private void CalenderUpdateMessageRecived(CalendarUpdateMessage mes)
        {
            var contact = mes.ContactElement;
            if (contact is EmployeeElement)
            {
                // The list is only touched on the UI thread, so the work is queued on the
                // dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The DataContext is checked inside the queued action because it can change
                    // between posting and running.
                    if (contact != DataContext) return;
                    var employee = contact as EmployeeElement;
                    var source = calendarList.ItemsSource;
                    if (source == null)
                        source = employee.CalendarPhones;
                    else
                    {
                        // The list is rebound only when needed. For example, if any item in the
                        // current source has a Calendars value that differs by != from one of the
                        // employee's phones, the list switches to employee.CalendarPhones;
                        // otherwise the existing source is assigned back.
                        var changed = false;
                        foreach (var item in employee.CalendarPhones)
                        {
                            if (source.OfType<IPhoneItem>().Any(n => n.Calendars != item.Calendars))
                            {
                                changed = true;
                            }
                        }
                        if (changed)
                            source = employee.CalendarPhones;
                    }
                    calendarList.ItemsSource = source;
                }));
            }
        }

        private void ContactUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // With ShowBorder false the style is cleared, so mainBorder falls back to default
            // Border values.
            if (!ShowBorder)
            {
                mainBorder.Style = null;
            }
        }

        public EnumContactType ContactTypeProp
        {
            get { return (EnumContactType)GetValue(ContactType); }
            set { SetValue(ContactType, value); }
        }
        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }
        protected override void OnInitialized(EventArgs e)
        {
            // Set before base.OnInitialized, so the options are in place before the rest of
            // initialization runs.
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
            RenderOptions.SetClearTypeHint(this, ClearTypeHint.Enabled);
            RenderOptions.SetCachingHint(this, CachingHint.Cache);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
            base.OnInitialized(e);
        }


        private void ListView_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When this card is the contact already selected in its owner's view model, focus is
            // cleared instead of moving into the list.
            if (this.DataContext is EmployeeElement)
            {
                var element = this.DataContext as EmployeeElement;
                if (element.DataContext.SelectedContact == element)
                {
                    Keyboard.ClearFocus();
                    e.Handled = true;
                    return;
                }
            }

            if (!e.Handled)
            {
                // Focus that comes from a tree item, or lands on the ListView itself, is passed to
                // the selected row, or to row 0 when nothing is selected.
                if (e.OldFocus is TreeViewItem || e.NewFocus is ListView)
                {
                    var list = sender as ListView;
                    var ig = list.ItemContainerGenerator;
                    var index = list.SelectedIndex != -1 ? list.SelectedIndex : 0;

                    // ContainerFromIndex returns null for a row whose container has not been
                    // generated, and in that case focus is not moved.
                    if ((ig.ContainerFromIndex(index) as ListViewItem) is ListViewItem selectedItem)
                    {
                        selectedItem.Focusable = true;
                        selectedItem.Focus();
                        Keyboard.Focus(selectedItem);
                    }
                }
                // Marked handled in both branches, so the focus event stops here.
                e.Handled = true;
            }
        }

        private void ListView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            var list = sender as ListView;
            var index = list.SelectedIndex;

            // Shift+Enter runs the transfer button of the selected row and plain Enter runs its
            // call button. Both buttons are found by name inside the row's visual tree.
            if (Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Shift))
            {
                if (e.Key == Key.Return)
                {
                    if (index != -1)
                    {
                        var ig = list.ItemContainerGenerator;
                        var selectedItem = ig.ContainerFromIndex(index) as ListViewItem;
                        if ((selectedItem != null) && (GetControlFromName(selectedItem, "TransferCallButton") is Button transferButton))
                            transferButton.Command.Execute(transferButton.CommandParameter);
                    }
                }
            }
            else
            {
                if (e.Key == Key.Return)
                {
                    if (index != -1)
                    {
                        var ig = list.ItemContainerGenerator;
                        var selectedItem = ig.ContainerFromIndex(index) as ListViewItem;
                        if ((selectedItem != null) && (GetControlFromName(selectedItem, "MakeCallButton") is Button callButton))
                            callButton.Command.Execute(callButton.CommandParameter);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first element whose public Name
        /// property, as text, equals name; it returns null when nothing matches.
        /// </summary>
        private DependencyObject GetControlFromName(DependencyObject root, string name)
        {
            if (root != null)
            {
                var rootType = root.GetType();

                if (rootType != null)
                {
                    // The Name property is found by reflection, so any element type that exposes
                    // Name can match, not only FrameworkElement.
                    var properties = rootType.GetProperties();

                    foreach (var property in properties)
                    {
                        if (property.Name == "Name")
                        {
                            var value = property.GetValue(root);
                            if (value.ToString() == name)
                            {
                                return root;
                            }
                        }
                    }

                    var childs = VisualTreeHelper.GetChildrenCount(root);

                    for (int i = 0; i < childs; i++)
                    {
                        // An exception while visiting one child is swallowed and the search moves
                        // on to the next sibling.
                        try
                        {
                            var nRoot = VisualTreeHelper.GetChild(root, i);

                            if (nRoot != null)
                            {
                                var generatedControl = GetControlFromName(nRoot, name);
                                if (generatedControl != null)
                                    return generatedControl;
                            }
                        }
                        catch { }
                    }
                }
            }

            return null;
        }

    }
}

/*
 * Turns keyboard input on a contact ListView into call actions. On key-up, Enter on the selected
 * row runs the command of the descendant button named MakeCallButton in that row, and Shift+Enter
 * runs the one named TransferCallButton. When the list gets keyboard focus, focus is passed to the
 * selected row's container instead. GetControlFromName finds the button by walking the row's
 * visual tree.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Communicator.Views
{
    /// <summary>
    /// Lógica de interacción para SimpleContactUserControl.xaml
    /// </summary>
    public partial class SimpleContactUserControl : UserControl
    {
		public SimpleContactUserControl()
		{
			InitializeComponent();
		}

        private void ListView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            var lst = sender as ListView;
            var index = lst.SelectedIndex;

            // Keyboard.Modifiers is read when the key is released, so Shift must still be held
            // when Return comes up for a transfer to happen.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                if (e.Key == Key.Return && index != -1)
                {
                    var generator = lst.ItemContainerGenerator;
                    // ContainerFromIndex gives null for a row whose container has not been
                    // generated, for example one virtualized off screen, and then the key press
                    // does nothing.
                    var item = generator.ContainerFromIndex(index) as ListViewItem;
                    if (item != null)
                    {
                        var btn = GetControlFromName(item, "TransferCallButton") as Button;
                        if (btn != null && btn.IsEnabled && btn.Command != null && btn.Command.CanExecute(btn.CommandParameter))
                            btn.Command.Execute(btn.CommandParameter);
                    }
                }
            }
            else
            {
                if (e.Key == Key.Return && index != -1)
                {

                    var generator = lst.ItemContainerGenerator;
                    var item = generator.ContainerFromIndex(index) as ListViewItem;
                    if (item != null)
                    {
                        var btn = GetControlFromName(item, "MakeCallButton") as Button;
                        if (btn != null && btn.IsEnabled && btn.Command != null && btn.Command.CanExecute(btn.CommandParameter))
                            btn.Command.Execute(btn.CommandParameter);
                    }
                }
            }
        }

        private void ListView_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // This only runs when focus came from a TreeViewItem or lands on the ListView itself,
            // so moving focus between rows does not restart it.
            if (e.OldFocus is TreeViewItem || e.NewFocus is ListView)
            {
                var lst = sender as ListView;
                var generator = lst.ItemContainerGenerator;
                // With no selection the first row gets focus; on an empty list the container is
                // null and focus stays on the ListView.
                var index = lst.SelectedIndex != -1 ? lst.SelectedIndex : 0;
                var item = generator.ContainerFromIndex(index) as ListViewItem;
                if (item != null)
                {
                    // The row is made focusable first so that the Focus calls can succeed on it.
                    item.Focusable = true;
                    item.Focus();
                    Keyboard.Focus(item);
                }
            }
            // The event is marked handled in every case, including when focus was not moved.
            e.Handled = true;
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first element whose Name value, as a
        /// string, equals name, checking root before its children, or null when nothing matches.
        /// </summary>
        private DependencyObject GetControlFromName(DependencyObject root, string name)
        {
            if (root != null)
            {
                var ut = root.GetType();
                if (ut != null)
                {
                    // Name is read by reflection, so any element type with a public property
                    // called Name can match.
                    PropertyInfo[] properties = ut.GetProperties();

                    foreach (PropertyInfo pi in properties)
                    {
                        if (pi.Name == "Name")
                        {
                            var value = pi.GetValue(root);
                            if (value.ToString() == name)
                            {
                                return root;
                            }
                        }
                    }

                    var count = VisualTreeHelper.GetChildrenCount(root);

                    for (int x = 0; x < count; x++)
                    {
                        // An exception inside one child's subtree is swallowed, and the search
                        // goes on with the next sibling.
                        try
                        {
                            DependencyObject childRoot = VisualTreeHelper.GetChild(root, x);
                            if (childRoot != null)
                            {
                                DependencyObject control = GetControlFromName(childRoot, name);
                                if (control != null) return control;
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

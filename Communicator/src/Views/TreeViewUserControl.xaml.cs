/*
 * Adds mouse and keyboard behaviour to a tree of contacts, groups and queue entries: selection,
 * drag and drop, a Ctrl+click calendar link on names, and context-menu handling. A left press
 * records a start point, a small mouse move starts a drag carrying the selected node, and Drop
 * passes it to the view model's MoveGroup or MoveContact. The Ctrl+click link works across several
 * text block handlers that share the CanOpenCalender flag. A right press on the grid reads the
 * screen pixel under the cursor to decide whether the tree-wide context menu is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Helpers;
using Models;
using Models.Tree.Abstract;

namespace Communicator.Views
{
    //Source found @: 
    //https://devkimchi.com/2017/10/04/treeviews-item-should-support-multiple-item-drag-and-drop-between-treeviews-in-wpf-applications/
    //https://stackoverflow.com/questions/29943392/parent-not-updated-after-drag-and-drop-in-tree
    //https://docs.microsoft.com/en-us/dotnet/desktop/wpf/advanced/how-to-enable-drag-and-drop-in-a-treeview
    public partial class TreeViewUserControl : UserControl
    {
        /// <summary>
        /// Set by Treeview1_PreviewMouseDown from GetPosition(null), which is relative to the root
        /// element. Treeview1_MouseMove compares the current position with it to measure how far
        /// the pointer has moved.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Set only in the constructor, and only if DataContext already holds a MainWindowViewModel
        /// at that moment. Otherwise it stays null, while Treeview1_Drop reads DataContext again
        /// each time.
        /// </summary>
        ViewModels.MainWindowViewModel viewModel;
        /// <summary>
        /// Native cursor and screen-pixel calls used by Grid_MouseRightButtonDown.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hwnd);
        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);
        [DllImport("gdi32.dll")]
        private static extern uint GetPixel(IntPtr hdc, int nXPos, int nYPos);
        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        /// <summary>
        /// True only between a Ctrl key press while the pointer is over a name text block and the
        /// next key release or mouse leave.
        /// </summary>
        private bool CanOpenCalender { get; set; }
        /// <summary>
        /// Written by Treeview1_DragOver with the group header under the pointer, or null when that
        /// header is not a group.
        /// </summary>
        IGroupNode last_group_drag = null;
        /// <summary>
        /// True only while the last mouse press inside the tree was the left button, so a button
        /// held down before the pointer entered the tree does not start a drag.
        /// </summary>
        private bool leftbutton = false;
        public TreeViewUserControl()
        {
            InitializeComponent();
            if (DataContext != null && DataContext is ViewModels.MainWindowViewModel)
                viewModel = DataContext as ViewModels.MainWindowViewModel;
        }

        /// <summary>
        /// Returns current itself if it is already a T, otherwise the nearest visual ancestor of
        /// type T, or null once the visual root is passed.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Does the same upward walk as FindAnchestor but catches exceptions, such as GetParent
        /// rejecting a source that is not a Visual, logs them and returns null.
        /// </summary>
        private static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            try
            {
                while (source != null && !(source is TreeViewItem))
                    source = VisualTreeHelper.GetParent(source);

                return source as TreeViewItem;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "TreeViewItem VisualUpwardSearch(DependencyObject source)");
            }
            return null;
        }


        /// <summary>
        /// To get the mouse position
        /// </summary>
        /// <returns></returns>
        private static POINT GetCursorPosition()
        {
            POINT lpPoint;
            // The point is in screen pixels. The return value of GetCursorPos is not checked.
            var r = GetCursorPos(out lpPoint);
            return lpPoint;
        }

        /// <summary>
        /// to get the pixel color based on the mouse position
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private static System.Drawing.Color GetPixelColor(int x, int y)
        {
            // GetDC with a zero handle gives a device context for the whole screen, so screen
            // coordinates can be used directly. It is released as soon as the one pixel is read.
            IntPtr hdc = GetDC(IntPtr.Zero);
            uint pixel = GetPixel(hdc, x, y);
            ReleaseDC(IntPtr.Zero, hdc);
            // GetPixel returns a COLORREF laid out as 0x00BBGGRR, so red is the low byte. For
            // example, 0x00FF8000 gives R=0x00, G=0x80, B=0xFF.
            System.Drawing.Color color = System.Drawing.Color.FromArgb((int)(pixel & 0x000000FF),
                         (int)(pixel & 0x0000FF00) >> 8,
                         (int)(pixel & 0x00FF0000) >> 16);
            return color;
        }


        /// <summary>
        /// Depth-first, pre-order search for the first visual descendant (or root itself) of type T
        /// that comes after skip earlier matches. skip is passed by reference so the count carries
        /// across recursion. Example: with skip=1 and two T children A then B, A decrements skip to
        /// 0 and B is returned.
        /// </summary>
        DependencyObject GetChildOfType<T>(DependencyObject root, ref int skip)
        {
            if (root != null)
            {
                if (root is T)
                {
                    if (skip == 0)
                    {
                        return root;
                    }
                    else if (skip > 0)
                    {
                        // Only a positive skip is counted down. A negative skip never reaches
                        // zero, so nothing is returned.
                        skip--;
                    }
                }
                int count = VisualTreeHelper.GetChildrenCount(root);
                for (int i = 0; i < count; i++)
                {
                    // A child that throws while being read is passed over and the search goes on
                    // with its siblings.
                    try
                    {
                        var child = VisualTreeHelper.GetChild(root, i);
                        if (child != null)
                        {
                            var current = GetChildOfType<T>(child, ref skip);
                            if (current != null)
                                return current;
                        }
                    }
                    catch { }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Gathers every T descendant by calling GetChildOfType with skip 0, 1, 2 and so on until
        /// it returns null. Each call restarts the walk from root, so the list comes out in
        /// pre-order.
        /// </summary>
        List<DependencyObject> GetChildrenOfType<T>(DependencyObject root)
        {
            var list = new List<DependencyObject>();
            int i = 0;
            bool any = true;
            while (any)
            {
                any = false;
                int j = i; // GetChildOfType takes a reference argument
                DependencyObject next = GetChildOfType<T>(root, ref j);
                if (next != null)
                {
                    list.Add(next);
                    any = true;
                    i++;
                }
            }
            return list;
        }

        



        //needed for context menu in middle of tree.
        //https://stackoverflow.com/questions/44723396/treeview-with-custom-context-menu
        private void ContextMenu_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // viewModel may be null when DataContext was not set at construction, so the context
            // menu is then left unlinked.
            if (viewModel != null)
            {
                var contextmenu = sender as ContextMenu;
                viewModel.RightClickedEmployee = contextmenu.DataContext as EmployeeElement;
            }
        }



        /// <summary>
        /// A left click on an employee row selects it in the view model. A click on any other tree
        /// row clears the selection. A click outside a row changes nothing.
        /// </summary>
        private void Treeview1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var source = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (source != null)
            {
                if (source.DataContext is EmployeeElement)
                {
                    viewModel.SelectedEmployeeElement = ((source.DataContext) as EmployeeElement);
                }
                else
                {
                    viewModel.SelectedEmployeeElement = null;
                }
            }
        }

        //used for drag n drop.
        private void Treeview1_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Both conditions must hold: the button is still down, and the press began inside
                // the tree.
                if (e.LeftButton == MouseButtonState.Pressed && leftbutton)
                {
                    Point position = e.GetPosition(null);
                    var diff = startPoint - position;
                    // The drag starts only while the move on one axis is beyond the system minimum
                    // but no more than three times it. For example, with a minimum of 4 pixels, a
                    // 5-pixel move starts a drag and a 13-pixel move does not.
                    if (
                       (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance * 3)
                       || (Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance && Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance * 3)
                    )
                    {
                        TreeView? tree = sender as TreeView;

                        var treeViewItem = FindAnchestor<TreeViewItem>((DependencyObject)e.OriginalSource);

                        if (tree == null || treeViewItem == null)
                            return;
                        object data = null;
                        Type type = null;
                        // The kind of row under the pointer is decided from the row header's
                        // interfaces. The data dragged is the tree's SelectedItem, and the
                        // interface type becomes the data format that Drop and DragEnter look for.
                        if (treeViewItem.Header.GetType().GetInterfaces().Any(i => i == typeof(IContactNode)))
                        {
                            data = tree.SelectedItem as IContactNode;
                            type = typeof(IContactNode);
                        }
                        else if (treeViewItem.Header.GetType().GetInterfaces().Any(i => i == typeof(IGroupNode)) )
                        {
                            var node = tree.SelectedItem as IGroupNode;
                            if (node != null)
                            {
                                data = node;
                                type = typeof(IGroupNode);
                            }
                        }else if (treeViewItem.Header.GetType() == typeof(QueueElement) )
                        {
                            data = tree.SelectedItem as QueueElement;
                            type = typeof(QueueElement);
                        }

                        // Nothing is dragged when the selected item is not of the kind found under
                        // the pointer.
                        if (data == null)
                            return;
                        var dragData = new DataObject(type, data);
                        // DoDragDrop blocks until the drop finishes or is cancelled.
                        DragDrop.DoDragDrop(treeViewItem, dragData, DragDropEffects.Move);

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "treeview1_MouseMove(object sender, MouseEventArgs e)");
            }
        }

        /// <summary>
        /// Runs before the tree's own handling, so the start point and leftbutton are recorded for
        /// every press, including one on an item's children.
        /// </summary>
        private void Treeview1_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                leftbutton = true;
                startPoint = e.GetPosition(null);
            }
            else
            {
                leftbutton = false;
            }

        }
        #region MoveTreeItems

        /// <summary>
        /// Moves groups or contacts onto the row under the drop point. Queue entries can be
        /// dragged, but a queue drop does nothing here.
        /// </summary>
        private void Treeview1_Drop(object sender, DragEventArgs e)
        {
            try
            {
                ViewModels.MainWindowViewModel tempvm = this.DataContext as ViewModels.MainWindowViewModel;

                if (e.Data.GetDataPresent(typeof(IGroupNode)))
                {
                    IGroupNode? element = e.Data.GetData(typeof(IGroupNode)) as IGroupNode;

                    TreeViewItem? treeViewItem = FindAnchestor<TreeViewItem>((DependencyObject)e.OriginalSource);
                    if (treeViewItem == null)
                    {
                        return;
                    }
                    var to = treeViewItem.Header as IGroupNode;

                    if (to != null)
                    {
                        // A target with no parent is a top-level group, so the whole ItemsSource,
                        // copied into a list, is passed as the collection the group is moved
                        // within.
                        if (to.Parent == null)
                        {
                            var treeViewSource = treeview1.ItemsSource as IEnumerable<IGroupNode>;

                            if (tempvm != null)
                            {
                                tempvm.MoveGroup(treeViewSource.ToList(), element, to);
                            }
                        }
                        else
                        {
                            // For a nested target, the dragged group's own parent group is passed
                            // instead. A dragged group with no group parent is not moved.
                            if (element.Parent != null && element.Parent is IGroupNode)
                            {
                                tempvm.MoveGroup((element.Parent as IGroupNode), element, to);
                            }
                        }
                    }
                }

                else if (e.Data.GetDataPresent(typeof(IContactNode)))
                {
                    IContactNode? employeeElement = e.Data.GetData(typeof(IContactNode)) as IContactNode;

                    TreeViewItem? treeViewItem = FindAnchestor<TreeViewItem>((DependencyObject)e.OriginalSource);
                    if (treeViewItem == null)
                    {
                        return;
                    }

                    if (employeeElement != null)
                    {
                        // The drop row's header is passed as it is, whatever its type, so
                        // MoveContact decides how to handle a group, contact or other target.
                        tempvm.MoveContact(employeeElement, treeViewItem.Header);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "treeview1_Drop(object: " + sender.ToString() + ", DragEventsArgs:" + e.ToString() + ")");
            }
        }


        /// <summary>
        /// Sets no drop effect when the data carries none of the three node formats, or when the
        /// event's Source is not this tree.
        /// </summary>
        private void Treeview1_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                if (!(e.Data.GetDataPresent(typeof(IContactNode)) || e.Data.GetDataPresent(typeof(IGroupNode)) || e.Data.GetDataPresent(typeof(QueueElement))) || sender != e.Source)
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }
        }

        /// <summary>
        /// While something other than a group is dragged over a row, that row's group header is
        /// recorded and the row is scrolled into view.
        /// </summary>
        private void Treeview1_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                TreeViewItem? treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
                var element = e.Data.GetData(typeof(IGroupNode)) as IGroupNode;
                if (treeViewItem != null && element == null)
                {
                    var node = treeViewItem.Header as IGroupNode;
                    last_group_drag = node;
                    // Inflating the bounds by 10 pixels on each side makes BringIntoView also show
                    // a margin around the row, so nearby rows scroll into reach while dragging.
                    Rect newrect = new Rect(treeViewItem.RenderSize);
                    newrect.Inflate(10,10);
                    treeViewItem.BringIntoView(newrect);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }
        }


        #endregion
        #region Elements

        // focuses the treeviewitem on right click
        // https://stackoverflow.com/questions/44723396/treeview-with-custom-context-menu
        private void Treeview1_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Focuses the row under a right press and marks the event handled, so the context menu
            // opens for that row.
            TreeViewItem? treeViewitem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (treeViewitem != null)
            {
                treeViewitem.Focus();
                e.Handled = true;
            }


        }

        #endregion

        /// <summary>
        /// Focusing the text block on hover lets it receive the KeyDown and KeyUp events that drive
        /// the Ctrl link style.
        /// </summary>
        private void TxtblockTreeItemName_MouseEnter(object sender, MouseEventArgs e)
        {
            TextBlock? textBlock = sender as TextBlock;
            textBlock.Focus();
        }

        private void TxtblockTreeItemName_KeyDown(object sender, KeyEventArgs e)
        {
            TextBlock? textBlock = sender as TextBlock;
            // Keyboard state is read directly, so either Ctrl key counts whichever key raised the
            // event.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (textBlock.IsMouseOver)
                {
                    textBlock.Foreground = Brushes.Blue;
                    textBlock.TextDecorations = TextDecorations.Underline;
                    Cursor = Cursors.Hand;

                    CanOpenCalender = true;
                }
            }
        }

        private void TxtblockTreeItemName_MouseLeave(object sender, MouseEventArgs e)
        {
            TextBlock? textBlock = sender as TextBlock;
            textBlock.Foreground = Brushes.Black;
            textBlock.TextDecorations = null;
            Cursor = Cursors.Arrow;
            CanOpenCalender = false;
        }

        /// <summary>
        /// Releasing any key, not just Ctrl, removes the link style and disarms the calendar click.
        /// </summary>
        private void TxtblockTreeItemName_KeyUp(object sender, KeyEventArgs e)
        {
            TextBlock? textBlock = sender as TextBlock;
            textBlock.Foreground = Brushes.Black;
            textBlock.TextDecorations = null;
            Cursor = Cursors.Arrow;
            CanOpenCalender = false;
        }

        /// <summary>
        /// Opens a contact's calendar only when the link was armed by Ctrl and hover.
        /// </summary>
        private void TxtblockTreeItemName_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (CanOpenCalender)
            {
                TreeViewItem? treeViewitem = FindAnchestor<TreeViewItem>((DependencyObject)e.OriginalSource);
                if (treeViewitem != null)
                {
                    var contact = treeViewitem.Header as ContactElement;
                    if (contact != null)
                    {
                        // Only the first phone's calendars are sent. A contact with no phones does
                        // nothing.
                        var user = contact.Phones.FirstOrDefault();
                        if (user == null)
                        {
                            return;
                        }


                        // The calendars are copied into a new ObservableCollection and sent over
                        // the default messenger together with the contact name.
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new ViewModels.Messages.CalendarExtendedSetCalendarMessage(new System.Collections.ObjectModel.ObservableCollection<ICalendarItem>(user.Calendars), contact.Name));

                    }
                }
            }
        }

        #region ContexMenu Calendar

        /// <summary>
        /// Asks the view model to refresh its employee states before the name context menu is
        /// shown.
        /// </summary>
        private void TxtblockTreeItemName_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            viewModel.RaiseEmployeeStatesCollection();
        }

        private void Grid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // detect the color of the mouse position. 
            // if the color of the mouse is WHITE / emty then you are allowed to long click right at that position to show the the context menu.
            Point pos = GetCursorPosition();
            // The pixel under the cursor is read from the screen rather than the tree, so anything
            // drawn there counts.
            var color = GetPixelColor((int)pos.X, (int)pos.Y);
            if (color.R == 0xff && color.G == 0xff && color.B == 0xff)
            {
                // Only pure white (255,255,255) is taken as empty space and gets the tree-wide
                // menu. Any other colour removes it, so only a row's own menu can appear.
                treeViewGrid.ContextMenu = FindResource("TreeContextMenu") as ContextMenu;
            }
            else
            {
                treeViewGrid.ContextMenu = null;
            }
        }

        #endregion

        /// <summary>
        /// When a tree row passes keyboard focus to an ItemsControl, focus is redirected to the
        /// first ListView inside that row.
        /// </summary>
        private void GotKeyboardFocus_TreeViewItem(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Marking the event handled stops it from reaching enclosing rows, so only the
            // innermost row acts.
            e.Handled = true;
            if (sender is TreeViewItem && e.NewFocus is ItemsControl)
            {
                int skip = 0;
                TreeViewItem item = sender as TreeViewItem;
                // skip 0 means the first ListView found in pre-order under the row.
                var listview = GetChildOfType<ListView>(item, ref skip) as ListView;

                if (listview != null)
                {
                    // Focusable is set first because Focus has no effect on an element that is not
                    // focusable.
                    listview.Focusable = true;
                    listview.Focus();
                    Keyboard.Focus(listview);
                }
            }
        }
    }

    /// <summary>
    /// Sequential layout with two 32-bit ints matches the native POINT that GetCursorPos fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        /// <summary>
        /// The implicit conversion lets the native point be used where a WPF Point is expected.
        /// </summary>
        public static implicit operator Point(POINT point)
        {
            return new Point(point.X, point.Y);
        }
    }
}

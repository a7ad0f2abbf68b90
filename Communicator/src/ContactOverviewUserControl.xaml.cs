/*
 * Code-behind for one contact card in an overview. When the DataContext is an
 * OverviewContactViewModel, the control keeps it and gives it a callback that rebuilds the card's
 * grid. On Loaded it climbs the logical tree to find the parent OverviewViewModel. Grid building
 * and context-menu changes do nothing until that parent is found. For users with access to
 * Overview_OverviewPage, items from the "ContactMenu" resource are cloned into the host's context
 * menu, and a hover button opens that menu.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModels;
using System.Reflection;
using Models;
using BackendService.Contracts.Enums.QueueWindow;
using Communicator.Converters;
using Communicator.Views.Overview;

namespace Communicator
{
    public partial class ContactOverviewUserControl
    {
        /// <summary>
        /// Parent overview view model; stays null until the Loaded handler finds one, and most
        /// handlers below do nothing while it is null.
        /// </summary>
        private OverviewViewModel ViewModel;
        /// <summary>
        /// Contact shown by this card, taken from DataContext; it keeps its previous value if
        /// DataContext changes to another type.
        /// </summary>
        private OverviewContactViewModel Contact;
        public ContactOverviewUserControl()
        {
            // Both handlers are attached before InitializeComponent, so a DataContext assigned
            // while the XAML loads is still seen.
            Loaded += ContactOverviewUserControl_Loaded;
            DataContextChanged += ContactOverviewUserControl_DataContextChanged;
            InitializeComponent();
            
        }

        private void ContactOverviewUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is OverviewContactViewModel) {
                Contact = DataContext as OverviewContactViewModel;
                // Lets the view model ask for a grid rebuild through UpdateGridLayout without
                // holding a reference to the control.
                Contact.GenerateGridAction = UpdateGridLayout;
            }
        }

        void UpdateGridLayout() {
            // The work is queued on the dispatcher of the element named me, so the callback may be
            // invoked from any thread; the checks run when the queued delegate executes, not when
            // the call is made.
            this.me.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ViewModel != null && DataContext is OverviewContactViewModel)
                {
                    if (Contact == null)
                        Contact = DataContext as OverviewContactViewModel;

                    // Only a user layout is generated from Contact.Script; otherwise the grid is
                    // left as it is.
                    if (Contact.UseUserLayout)
                        GenerateGridFromScript.SetupGrid(GridData, Contact.Script, Contact, false, converter: new SecondsToMinutesStringConverter());
                }
            }));
        }
        private void ContactOverviewUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel = GetParentViewModel(this);
        }
        /// <summary>
        /// Walks up the logical Parent chain, not the visual tree, and returns the first
        /// DataContext that is an OverviewViewModel; returns null when the top is reached without
        /// one.
        /// </summary>
        private OverviewViewModel GetParentViewModel(FrameworkElement element)
        {
            // Access the DataContext property
            if (element.DataContext is OverviewViewModel)
            {
                return element.DataContext as OverviewViewModel;
            }
            else if (element.Parent is FrameworkElement)
            {
                return GetParentViewModel(element.Parent as FrameworkElement);
            }
            return null;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is Grid && ViewModel != null && ViewModel.GlobalProperty.HaveAccess(Functions.Overview_OverviewPage))
            {
                var grid = sender as Grid;
                // Reads a property named "Parent" on the grid's parent by reflection, so whatever
                // element sits two levels up is used regardless of its type.
                var parent = grid.Parent != null ? grid.Parent.GetType().GetProperty("Parent").GetValue(grid.Parent) : null;
                if (parent != null)
                {
                    // Its ContextMenu is also read by reflection; if the value is not a
                    // ContextMenu, the as-cast gives null and UpdateContextMenu does nothing.
                    var prop = parent.GetType().GetProperty("ContextMenu").GetValue(parent);
                    UpdateContextMenu(prop as ContextMenu);
                }
            }
        }
        private void UpdateContextMenu(ContextMenu menu)
        {
            if (menu != null && ViewModel != null && ViewModel.GlobalProperty.HaveAccess(Functions.Overview_OverviewPage))
            {
                // The resource menu is only a template; its items are copied, never moved.
                ContextMenu toBeAdded = FindResource("ContactMenu") as ContextMenu;
                //We dont use toBeAdded items directly. However
                //We have to iterate over the menu and clone the handled items to the menu.
                // If we add objects directly the wpf framework links up new binding targets and it will cause a runtime error
                for (int i = 0; i < toBeAdded.Items.Count; i++)
                {
                    var newItem = new MenuItem();
                    CopyProperties(toBeAdded.Items[i] as MenuItem, newItem);
                    newItem.DataContext = DataContext;
                    // The command receives the contact view model as its parameter.
                    newItem.CommandParameter = DataContext;
                    // HEADER of control should be unique if you add another item to contact card DO NOT FORGET THIS PART or it will add again and again
                    if (!menu.Items.Cast<MenuItem>().Any(o => o.Header == newItem.Header))
                        menu.Items.Add(newItem);
                }
            }
        }
        /// <summary>
        /// Copies every public readable and writable property by reflection, looking each one up by
        /// name on the destination's runtime type; reference-type values are shared, not cloned.
        /// </summary>
        private void CopyProperties<T>(T source, T destination)
        {
            var sourceProperties = source.GetType().GetProperties();

            foreach (var prop in sourceProperties)
            {
                if (!prop.CanRead || !prop.CanWrite)
                    continue;
                destination.GetType().GetProperty(prop.Name).SetValue(destination, prop.GetValue(source));
            }
        }
        /// <summary>
        /// Synchronous counterpart of UpdateGridLayout, run when the grid first loads, under the
        /// same conditions.
        /// </summary>
        private void GridData_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null && DataContext is OverviewContactViewModel)
            {
                if (Contact == null)
                    Contact = DataContext as OverviewContactViewModel;

                if (Contact.UseUserLayout)
                    GenerateGridFromScript.SetupGrid(GridData, Contact.Script, Contact, false, converter: new SecondsToMinutesStringConverter());
            }
        }
        private void btnOverviewControls_Click(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                // The menu belongs to this control's parent Grid; it is refreshed before opening
                // so the cloned items exist on the first open.
                var contextMenu = (Parent as Grid).ContextMenu;
                if (contextMenu != null && contextMenu.Items != null)
                {
                    UpdateContextMenu(contextMenu);
                    contextMenu.Visibility = Visibility.Visible;
                    contextMenu.PlacementTarget = element;
                    contextMenu.IsOpen = true;
                    // Marking the click handled stops it from bubbling further.
                    e.Handled = true;
                }
            }
        }

        private void grdMain_MouseEnter(object sender, MouseEventArgs e)
        {
            // The button appears only when the SwitchboardControls setting is true; a null setting
            // counts as false.
            if (ViewModel != null && ViewModel.Settings.SwitchboardControls.GetValueOrDefault())
                btnOverviewControls.Visibility = Visibility.Visible;
        }

        private void grdMain_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hidden rather than Collapsed keeps the button's layout space, so the card does not
            // reflow on hover.
            btnOverviewControls.Visibility = Visibility.Hidden;
        }
    }
}

/*
 * Shows the contact panel, whose buttons launch programs and can be reordered by dragging. A
 * right-button press starts a drag that carries the pressed Button. Dropping it on another button
 * moves that button's RunProgram in a copy of the item list and renumbers every Order. It then
 * saves each item through the communicator handler and broadcasts a settings-changed message. A
 * left click opens the button's context menu after refreshing the menu's items.
 */
using ViewModels;
using ViewModels.Messages;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Models;
using Communicator.Services.DTO.RunProgramDTOs;
using System.Windows.Input;
using System.Windows.Data;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for MainContactUserControl.xaml
    /// </summary>
    public partial class MainContactUserControl : UserControl
    {
        public MainContactUserControl()
        {
            InitializeComponent();
        }

        #region Run programs control

        private void Button_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Refreshing the default view of the menu's ItemsSource makes the menu re-read its
            // items before it is shown.
            var contextMenu = (sender as FrameworkElement).ContextMenu;
            if (contextMenu.Items != null)
                CollectionViewSource.GetDefaultView(contextMenu.ItemsSource).Refresh();
        }
        private void SendSettingsChangedMessage()
        {
            Messenger.Default.Send(new SettingsChangedMessage());
        }

        #region Program order management

        /// <summary>
        /// Writes each item's index, name and Order to debug output. A null list writes nothing.
        /// </summary>
        private void DumpItemInfo(List<RunProgram> items, bool dumpForBeforeInfo = true)
        {
            var len = items?.Count ?? 0;
            string desc = dumpForBeforeInfo ? "before" : "after";
            for (var k = 0; k < len; k++)
            {
                var item = items[k];
                Debug.WriteLine($"Items {desc} drag completed");
                Debug.WriteLine($"Item => Index: {k}, Name: {item.Name}, Order: {item.Order}");
            }
        }
        
        private void HandleManualRunnableProgramOrder(DragEventArgs e, Button sourceButton)
        {
            // The drag payload is the pressed Button, and its Tag holds the RunProgram being
            // moved.
            var dragSource = (Button)e.Data.GetData(DataFormats.Serializable);
            var dragged = dragSource.Tag as RunProgram;
            
            // Items:
            var itemsDataSource = _itmsctrl_RunPrograms.ItemsSource.OfType<RunProgram>().ToList();

            var source = sourceButton;
            var droppedAt = source.Tag as RunProgram;

            // Both indexes are taken before the removal. Example: for [A,B,C,D], dropping A on C
            // removes A and inserts it at 2, giving [B,C,A,D]. Dropping D on B gives [A,D,B,C].
            int i = itemsDataSource.IndexOf(droppedAt);
            int manualIndex = itemsDataSource.IndexOf(dragged);
            
            itemsDataSource.RemoveAt(manualIndex);
            itemsDataSource.Insert(i, dragged);
            
            // The list is a copy, so the new order reaches the view only by assigning it as the
            // source.
            _itmsctrl_RunPrograms.ItemsSource = itemsDataSource; // update items' view.
            
            // assign new order for each item
            itemsDataSource.ForEach(item =>
            {
                // Numbers the items 0 to n-1 in list order, so [B,C,A,D] gets Orders 0, 1, 2 and
                // 3.
                item.Order = itemsDataSource.IndexOf(item);
            });
            
            var mainWindowViewModel = ServiceLocator.Current.GetInstance<MainWindowViewModel>();
            // Every item is saved, because a single move can shift the Order of all the others.
            itemsDataSource.ForEach(item => mainWindowViewModel.GlobalProperty.CurrentContext.CommunicatorHandler.SaveDTO(item.DTO));
            
            // Sent after saving, so receivers see the stored order.
            SendSettingsChangedMessage();
        }
        /// <summary>
        /// Dragging actually start here
        /// </summary>
        private void Itemsctrl_ItemPanel_Button_MouseRightButtonDown(object sedner,
            MouseButtonEventArgs e)
        {
            // DoDragDrop blocks until the drop ends, so the drop handler runs inside this call.
            var dataObj = new DataObject(DataFormats.Serializable, (Button)e.Source);
            DragDrop.DoDragDrop((DependencyObject) e.Source, dataObj, DragDropEffects.Move);
        }
        private void Itemsctrl_ItemPanel_Button_DragDrop(object sender,
            DragEventArgs e)
        {
            // Here e.Source is the button under the drop point, which is the drop target.
            HandleManualRunnableProgramOrder(e, e.Source as Button);
        }
        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var senderControl = sender as FrameworkElement;

            if (senderControl != null)
            {
                var contextMenu = senderControl.ContextMenu;

                if (contextMenu != null)
                {
                    // Reuses the opening handler, which ignores its arguments, so a plain click
                    // shows the same refreshed menu.
                    Button_ContextMenuOpening(senderControl, null);
                    contextMenu.IsOpen = true;
                }
            }
        }
        #endregion
    }
}

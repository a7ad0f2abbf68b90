/*
 * A window that shows the SMS log held by an SMSViewModel in its DataContext. When the DataContext
 * is set, the log is loaded and any single selection is cleared. Each grid selection change copies
 * the selected rows into the view model as a list. Pressing Ctrl+C asks the view model to copy
 * that selection to the clipboard.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModels;

namespace Communicator
{
    public partial class SMSLogWindow : Window
    {
        public SMSLogWindow()
        {
            // This is subscribed before InitializeComponent, so a DataContext assigned in XAML
            // still triggers loading the log.
            this.DataContextChanged += SMSLogWindow_DataContextChanged;
            InitializeComponent();
        }

        private void SMSLogWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = this.DataContext as SMSViewModel;
            if (vm != null)
            {
                vm.LoadSmsLog();
                // The selection is cleared after loading, so no row chosen in an earlier load
                // stays selected.
                vm.SelectedSmsLog = null;
            }
        }

        /// <summary>
        /// The button only closes the window.
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var vm = this.DataContext as SMSViewModel;
                if (vm != null)
                {
                    var dg = sender as DataGrid;
                    if (dg == null) return;
                    // A new list is built on every change. Selected items that are not SmsLog,
                    // such as a placeholder row, are skipped. An empty selection gives an empty
                    // list, never null.
                    IList<SmsLog> items = new List<SmsLog>();
                    foreach (var item in dg.SelectedItems)
                    {
                        SmsLog log = item as SmsLog;
                        if (log != null)
                        {
                            items.Add(log);
                        }
                    }
                    vm.SelectedSmsLogs = items;
                }
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, "DataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)");
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the left Ctrl key is checked, and it must still be held when C is released.
            // Right Ctrl followed by C does nothing.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key == Key.C)
            {
                var vm = this.DataContext as SMSViewModel;
                if (vm != null)
                {
                    vm.CopySelectedToClipboard();
                }
            }
        }
    }
}

/*
 * The settings dialog for a SettingsViewModel. When the DataContext is set, the view model loads
 * its data and is given actions that open child dialogs modally over this window, or close the
 * window. On load, tabs are made visible according to the user's access to each function. The
 * selected tab's header text is stored in the view model and used to restore the tab next time the
 * window loads. Every close cancels edits on the company and employee settings.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Models.Settings;
using Shared.Views;
using Shared.Views.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ViewModels;
using Models;
using Serilog;
using Switchboard.Views;
using Switchboard;

namespace Communicator
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /************************************/
        /* Public methods                   */
        /************************************/
        public SettingsWindow()
        {
            // The handlers are attached before InitializeComponent, so a DataContext set in XAML
            // is handled too.
            this.DataContextChanged += SettingsWindow_DataContextChanged;
            this.Closing += SettingsWindow_Closing;
            InitializeComponent();
        }

        /************************************/
        /* Event handlers                   */
        /************************************/
        private void SettingsWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            var vm = this.DataContext as SettingsViewModel;
            if (vm != null)
            {
                // The data loads each time the DataContext becomes a SettingsViewModel. This
                // happens before the actions are attached.
                vm.LoadData();
                vm.CloseWindowAction = new Action(CloseWindow);
                vm.OpenStateTemplateAction = new Action(OpenStateTemplateWindow);
                vm.OpenRunProgramsWindowAction = new Action<SettingsViewModel>(OpenRunProgramsWindow);
                vm.OpenHotkeyWindowAction = new Action<Hotkey>(OpenHotkeyWindow);
                vm.OpenEditWatchWindowAction = new Action(OpenWatchEditWindow);
            }
        }

        private void OpenHotkeyWindow(Hotkey key)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // The hotkey dialog receives the key from the view model and opens modally,
                // centered on this window.
                var hide = new HotkeyWindow(key);
                hide.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                hide.Owner = this;
                hide.ShowDialog();
            });
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as SettingsViewModel;
            if (vm != null)
            {
                // Tabs are only ever switched to Visible here. A tab the user has no access to
                // keeps whatever visibility the XAML gives it.
                if (vm.GlobalProperty.HaveAccess(Functions.ClickFunctions))
                {
                    this.TabItemClickFunction.Visibility = Visibility.Visible;
                }

                if (vm.GlobalProperty.HaveAccess(Functions.SaveMessage))
                {
                    this.TabItemMessage.Visibility = Visibility.Visible;
                }

                if (vm.GlobalProperty.HaveAccess(Functions.Chat))
                {
                    this.TabItemChat.Visibility = Visibility.Visible;
                }

                if (vm.GlobalProperty.HaveAccess(Functions.BusyLight))
                {
                    this.TabItemBusyLight.Visibility = Visibility.Visible;
                }
                if (vm.GlobalProperty.HaveAccess(Functions.HotKeys))
                {
                    this.TabItemHotKeys.Visibility = Visibility.Visible;
                }
                if (vm.GlobalProperty.HaveAccess(Functions.RunPrograms))
                {
                    this.TabItemRunPrograms.Visibility = Visibility.Visible;
                }
                if (vm.GlobalProperty.HaveAccess(Functions.Watch))
                {
                    this.TabItemWatch.Visibility = Visibility.Visible;
                }
            }
        }

        private void OpenRunProgramsWindow(SettingsViewModel viewModel)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // The view model is passed on, so RunPrograms can tell it to raise its properties
                // when it closes.
                var runPrograms = new RunPrograms(viewModel);
                runPrograms.Owner = this;
                runPrograms.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                runPrograms.ShowDialog();
            });
        }

        private void OpenStateTemplateWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var state = new StateTemplateWindow();
                state.Owner = this;
                state.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                state.ShowDialog();
            });
        }

        private void OpenWatchEditWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var watch = new EditWatchWindow(false);
                watch.Owner = this;
                watch.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                watch.ShowDialog();
            });
        }
        

        private void SettingsWindow_Closing(object sender, CancelEventArgs e)
        {
            var vm = this.DataContext as SettingsViewModel;
            if (vm != null)
            {
                // This runs on every close, whether the view model's close action or the window's
                // own close button started it.
                vm?.Settings.CurrentCompany.CancelEdit();
                vm?.Settings.EmployeeSetting.CancelEdit();
            }
        }

        private void CloseWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this.Close();
            });
        }

        /// <summary>
        /// This walks the visual tree depth first and yields each match before its descendants.
        /// depObj itself is never yielded, and null yields nothing. For example, a panel holding a
        /// Button that contains a TextBlock, searched for any DependencyObject, yields the Button
        /// and then the TextBlock.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        private void tabControl_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as SettingsViewModel;
            
            // The TabItems are scanned in logical order, and the loop stops at the first one whose
            // header text equals the stored SelectedTabName. For example, if the stored name is
            // "Chat", the tab whose header is "Chat" is selected and focused. When no header
            // matches, the XAML's default selection stays.
            var enumerator = LogicalTreeHelper.GetChildren(this.tabControl).GetEnumerator();
            TabItem found = null;

            while (enumerator.MoveNext() && found == null)
            {
                if (enumerator.Current is TabItem)
                {
                    TabItem tab = enumerator.Current as TabItem;
                    if (tab.Header.ToString() == vm.SelectedTabName)
                        found = tab;
                }
            }

            if (found != null)
            {
                tabControl.SelectedItem = found;
                found.Focus();
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as SettingsViewModel;
            // The IsLoaded check keeps selection changes made while the control is still loading
            // from overwriting the stored name before tabControl_Loaded restores it. Headers are
            // compared by their ToString text.
            if (tabControl != null && tabControl.SelectedIndex != -1 && tabControl.IsLoaded)
                vm.SelectedTabName = (tabControl.SelectedItem as System.Windows.Controls.TabItem).Header.ToString();
        }

        private void TabItemGeneral_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            TabItem item = sender as TabItem;

            if (item != null)
            {
                // The Right arrow moves focus into the tab's content, which must be a UserControl.
                // The Left arrow moves focus back to the tab header, made the focused element
                // within tabControl.
                if (e.Key == Key.Right)
                {
                    UserControl userctrl = item.Content as UserControl;
                    userctrl.Focusable = true;
                    userctrl.Focus();
                    FocusManager.SetFocusedElement(item, userctrl);
                }
                else if (e.Key == Key.Left)
                {
                    UserControl userctrl = item.Content as UserControl;
                    item.Focusable = true;
                    item.Focus();
                    FocusManager.SetFocusedElement(tabControl, item);
                }
            }
        }
    }
}

/*
 * Code-behind for the main switchboard window. The constructor attaches lifecycle handlers before
 * InitializeComponent. The DataContextChanged handler gives the SwitchboardViewModel callbacks
 * that open dialogs, the phonebook and the input box, and that trigger a refresh. Loaded applies
 * the saved panel sizes, and Closing writes the current sizes back. The per-phone context menus
 * are rebuilt from the selected contact each time they open. A messenger subscription notices when
 * the single phonebook window closes, so the next request can create a new one.
 */
using Microsoft.Win32;
using Models;
using Models.Settings;
using ViewModels;
using ViewModels.Handlers;
using ViewModels.Messages;
using Switchboard.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System.Deployment.Application;
using Shared.Views;
using System.Linq;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for Switchboard.xaml
    /// </summary>
    public partial class Switchboard : Window
    {
        /// <summary>
        /// Cached view model, set on both DataContextChanged and Loaded. It is null when
        /// DataContext is not a SwitchboardViewModel, and then loading and closing skip all view
        /// model work.
        /// </summary>
        private SwitchboardViewModel viewModel;

        public Switchboard()
        {
            // The handlers are attached before InitializeComponent so that a DataContext assigned
            // in the XAML already raises DataContextChanged and wires the view model callbacks.
            Loaded += Switchboard_Loaded;
            Closing += Switchboard_Closing;
            DataContextChanged += Switchboard_DataContextChanged;
            // Initializes the components
            InitializeComponent();
            // The application only shuts down when requested explicitly
            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Registered with this window as recipient so that phonebook closing notifications
            // reset the cached instance used by OpenPhonebookWindow.
            Messenger.Default.Register<PhoneBookWindowStateMessage>(this, OnPhoneBookWindowStateMessageReceived);
        }

        /// <summary>
        /// Applies the stored panel sizes as pixel lengths and uses 50 for each unset value; for
        /// example, a null Left1Height gives a 50-pixel row. It returns false and changes nothing
        /// if any of the seven definitions is missing or not yet loaded, so a partial layout is
        /// never applied. The caller ignores the result.
        /// </summary>
        private bool SetGridDefinitions(SwitchboardSetting settings)
        {
            if (CenterButtomHeight == null || Right1Height == null || Left2Height == null || Left1Height == null
                || LeftLeftWidth == null || RightWidth == null || LeftWidth == null
                || !CenterButtomHeight.IsLoaded || !Right1Height.IsLoaded || !Left2Height.IsLoaded || !Left1Height.IsLoaded
                || !LeftLeftWidth.IsLoaded || !RightWidth.IsLoaded || !LeftWidth.IsLoaded)
                return false;

            CenterButtomHeight.Height = new GridLength(settings.CenterButtomHeight ?? 50);
            Right1Height.Height = new GridLength(settings.Right1Height ?? 50);
            Left2Height.Height = new GridLength(settings.Left2Height ?? 50);
            Left1Height.Height = new GridLength(settings.Left1Height ?? 50);
            LeftLeftWidth.Width = new GridLength(settings.LeftLeftWidth ?? 50);
            RightWidth.Width = new GridLength(settings.RightWidth ?? 50);
            LeftWidth.Width = new GridLength(settings.LeftWidth ?? 50);
            return true;
        }

        private void Switchboard_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel = DataContext as SwitchboardViewModel;

            if (viewModel != null)
            {
                // Refreshes the contact element
                viewModel.RefreshContactElement();

                SetGridDefinitions(viewModel.Settings);
                // GetCurrentProcess returns a pseudo handle that needs no closing. Passing -1 for
                // both sizes asks Windows to trim the process working set once the window has
                // loaded.
                IntPtr hProcess = GetCurrentProcess();
                SetProcessWorkingSetSize(hProcess, new IntPtr(-1), new IntPtr(-1));
            }
        }

        private void Switchboard_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            viewModel = DataContext as SwitchboardViewModel;

            if (viewModel != null)
            {
                // Each callback lets the view model open a view without referencing view types. A
                // later DataContext change assigns them again and replaces the previous wiring.
                viewModel.OpenChangeStateWindowAction = OpenChangeStateWindow;
                viewModel.OpenSettingsWindowAction = OpenSettingsWindow;
                viewModel.OpenPhonebookAction = OpenPhonebookWindow;
                viewModel.OpenWatchWindowAction = OpenWatchWindow;
                viewModel.OpenWatchWindowFastAction = OpenWatchWindowFast;
                viewModel.OpenStateHistoryAction = OpenStateHistoryWindow;
                // The lambda adapts OpenInputWindow to the Func the view model expects, which
                // returns the entered number.
                viewModel.GetCallForwardNumberFunc = () => OpenInputWindow();
                viewModel.OpenStateTemplateAction = OpenStateTemplateWindow;
                viewModel.RefreshAction = Refresh;
                // Templates and message logs are loaded again on every DataContext change, not
                // only once.
                viewModel.LoadMessageTemplates();
                viewModel.GetMessageLogs();
            }
        }

        private void OpenStateHistoryWindow(IContactNode contact)
        {
            // BeginInvoke always queues the work, so the caller returns at once while the modal
            // dialog blocks only inside the queued callback.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Creates the new window.
                StateHistoryWindow editContactWindow = new StateHistoryWindow(contact);
                editContactWindow.Owner = this;
                editContactWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                editContactWindow.ShowDialog();
            }));
        }
        /// <summary>
        /// Opens the state template editor modally, owned by and centred on this window, and queued
        /// on the dispatcher like the history window.
        /// </summary>
        private void OpenStateTemplateWindow()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Creates the new window.
                StateTemplateWindow editContactWindow = new StateTemplateWindow();
                editContactWindow.Owner = this;
                editContactWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                editContactWindow.ShowDialog();
            }));
        }

        /// <summary>
        /// Passes the refresh to the owning window by running its MainWindowViewModel
        /// RefreshCommand with no parameter. It does nothing if that view model or command is
        /// absent.
        /// </summary>
        private void Refresh()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                MainWindowViewModel viewModel = Owner.DataContext as MainWindowViewModel;
                viewModel?.RefreshCommand?.Execute(null);
            }));
        }

        /// <summary>
        /// Opens the settings window
        /// </summary>
        private void OpenSettingsWindow()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Creates the new window.
                SettingsWindow editContactWindow = new SettingsWindow();
                editContactWindow.Owner = this;
                editContactWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                editContactWindow.ShowDialog();
            }));
        }

        /// <summary>
        /// CheckBeginInvokeOnUI runs the lambda at once when already on the UI thread and queues it
        /// otherwise, so the schedule dialog can open before this method returns.
        /// </summary>
        private void OpenChangeStateWindow(IContactNode contact)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Window changeStateWindow = new PhoneAndStateScheduleWindow(contact);
                changeStateWindow.Owner = this;
                changeStateWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                changeStateWindow.ShowDialog();
            });
        }

        /// <summary>
        /// Keeps at most one phonebook window. The first call creates it and shows it modelessly;
        /// later calls restore it from minimized and bring it to the front. If the cached window
        /// exists but is not loaded, the call does nothing.
        /// </summary>
        private void OpenPhonebookWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (Phonebookwindow == null)
                {
                    Phonebookwindow = new PhonebookWindow();
                    Phonebookwindow.Owner = this;
                    Phonebookwindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    Phonebookwindow.Show();
                    //When show() for second window finishes. Put Owner props to Null;
                    //So that every thing works fine
                    Phonebookwindow.Owner = null;
                }
                else
                {
                    if (Phonebookwindow.IsLoaded)
                    {
                        if (Phonebookwindow.WindowState == WindowState.Minimized)
                            Phonebookwindow.WindowState = WindowState.Normal;
                        Phonebookwindow.Activate();
                    }
                }
            });
        }
        /// <summary>
        /// Cached modeless phonebook window. Only a closing message clears it, after which the next
        /// open creates a new instance.
        /// </summary>
        private PhonebookWindow Phonebookwindow = null;
        private void OnPhoneBookWindowStateMessageReceived(PhoneBookWindowStateMessage obj)
        {
            if (obj.IsClosing)
                Phonebookwindow = null;
        }

        /// <summary>
        /// Opens the watch window as a modal dialog centred on this window.
        /// </summary>
        private void OpenWatchWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                WatchWindow changeStateWindow = new WatchWindow();
                changeStateWindow.Owner = this;
                changeStateWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                changeStateWindow.ShowDialog();
            });
        }
        /// <summary>
        /// Opens the watch editor modally, passing true to its constructor.
        /// </summary>
        private void OpenWatchWindowFast()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                EditWatchWindow changeStateWindow = new EditWatchWindow(true);
                changeStateWindow.Owner = this;
                changeStateWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                changeStateWindow.ShowDialog();
            });
        }

        /// <summary>
        /// Blocks the calling thread until the input box, run on the UI thread through
        /// DispatcherHelper, returns. The closure captures the entered number, which starts as an
        /// empty string, and the method returns it.
        /// </summary>
        private string OpenInputWindow()
        {
            string callForwardNumber = string.Empty;
            DispatcherHelper.RunAsync(() =>
            {
                callForwardNumber = InputBoxWindow.ShowInputBox(this, "Call forward", "Number", "");
            }).Wait();

            return callForwardNumber;
        }

        /// <summary>
        /// This method is called while the window is closing
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void Switchboard_Closing(object sender, CancelEventArgs e)
        {
            // The actual sizes go to the view model before CloseAndSave so that the saved settings
            // hold the layout as shown, which SetGridDefinitions restores on the next load. The
            // close is never cancelled here.
            if (viewModel != null)
            {
                viewModel.SetGridDefinitions(CenterButtomHeight.ActualHeight, Right1Height.ActualHeight, Left2Height.ActualHeight, Left1Height.ActualHeight, LeftLeftWidth.ActualWidth, RightWidth.ActualWidth, LeftWidth.ActualWidth);
                viewModel.CloseAndSave();
            }
        }

        /// <summary>
        /// Rebuilds the grid's context menu from scratch for the currently selected contact, so
        /// entries never carry over from an earlier selection.
        /// </summary>
        private void SetupContextmenu(Grid grid)
        {
            ContextMenu cm = grid.ContextMenu;

            if (cm == null)
                return;

            if (cm.Items.Count > 0)
                cm.Items.Clear();

            SwitchboardViewModel svm = grid.DataContext as SwitchboardViewModel;
            IContactNode contactElement = svm.GlobalProperty.SwitchboardSelectedContactElement;

            // When state changes are not allowed on the selected contact, the menu is hidden and
            // no items are built.
            if (!svm.CanChangeStateOnSelectedContact)
            {
                cm.Visibility = Visibility.Hidden;
            }
            else
            {
                cm.Visibility = Visibility.Visible;
                foreach (Models.IPhoneItem phone in contactElement.Phones)
                {
                    // Speed dials, DDI numbers and external mobiles get no entry. Every other
                    // phone gets an entry with do-not-disturb, pause and forwarding submenus, all
                    // bound to that phone.
                    if (!phone.IsSpeedDial && !phone.IsDDINumber && !phone.IsExternalMobile)
                    {
                        MenuItem _Phone = new MenuItem();
                        _Phone.DataContext = phone;
                        _Phone.Style = this.Resources["menuItemStyle"] as Style;

                        cm.Items.Add(_Phone);

                        MenuItem _DoNotDisturbMenu = new MenuItem();
                        _DoNotDisturbMenu.DataContext = phone;
                        _DoNotDisturbMenu.Style = this.Resources["dndMenu"] as Style;
                        _Phone.Items.Add(_DoNotDisturbMenu);

                        MenuItem _PauseMenu = new MenuItem();
                        _PauseMenu.DataContext = phone;
                        _PauseMenu.Style = this.Resources["pauseMenu"] as Style;
                        _Phone.Items.Add(_PauseMenu);

                        // DataContext is set before the style so that the header the style
                        // produces reflects this phone; the check below reads that header.
                        MenuItem _ForwardToMenu = new MenuItem();
                        _ForwardToMenu.DataContext = phone;
                        _ForwardToMenu.Style = this.Resources["forwardMenu"] as Style;

                        string removeTranslated = StaticTranslations.Instance.Translate("remove").ToLower();
                        // If the header contains the word for remove, in translated or English
                        // form, the forward item gets no children and acts as a single action.
                        // Otherwise it becomes a submenu holding company forwarding, the other
                        // phones and a final forwardMenu-styled item.
                        if (!_ForwardToMenu.Header.ToString().ToLower().Contains(removeTranslated) && !_ForwardToMenu.Header.ToString().ToLower().Contains("remove"))
                        {
                            MenuItem _CompanyForwardMenu = new MenuItem();
                            _CompanyForwardMenu.DataContext = phone;
                            _CompanyForwardMenu.Style = this.Resources["companyMenu"] as Style;
                            _ForwardToMenu.Items.Add(_CompanyForwardMenu);
                            _ForwardToMenu.Items.Add(new Separator());

                            // Targets are every other extension of the contact, each listed once.
                            // For example, phones 101, 102, 102 and 103 give phone 101 the targets
                            // 102 and 103. This loop does not apply the speed dial filter, so such
                            // phones can still be targets.
                            List<string> phonesToAvoid = new List<string>();
                            int phonescount = contactElement.Phones.Count();
                            for (int i = 0; i < phonescount; i++)
                            {
                                if (contactElement.Phones.ElementAt(i).Extension != phone.Extension && !phonesToAvoid.Contains(contactElement.Phones.ElementAt(i).Extension))
                                {
                                    // The item's data is the target phone followed by the source
                                    // phone, which the phoneMenu style binds to.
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
        /// Rebuilds the menu on every opening, using the grid's own DataContext; senders that are
        /// not grids are ignored.
        /// </summary>
        private void Grid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (!(sender is Grid grid))
                return;

            SetupContextmenu(grid);
        }

        /// <summary>
        /// Setting IsOpen directly does not raise ContextMenuOpening, so the menu is rebuilt
        /// explicitly before the settings button opens it.
        /// </summary>
        private void txtPhoneSettings_Click(object sender, RoutedEventArgs e)
        {
            if (selectedContactGrid.ContextMenu != null)
            {
                SetupContextmenu(selectedContactGrid);
                selectedContactGrid.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Shows or hides the sender's menu according to the current permission, then asks the view
        /// model to raise its contacts stat collection.
        /// </summary>
        private void ContextMenuHasOpened(object sender, ContextMenuEventArgs e)
        {
            SwitchboardViewModel svm = DataContext as SwitchboardViewModel;
            if (sender is FrameworkElement element && element.ContextMenu != null)
            {
                if (!svm.CanChangeStateOnSelectedContact)
                {
                    element.ContextMenu.Visibility = Visibility.Hidden;
                }
                else
                {
                    element.ContextMenu.Visibility = Visibility.Visible;
                }
            }

            if (svm != null)
            {
                svm.RaiseMainContactsStatCollection();
            }
        }
        /// <summary>
        /// Variant for menus that need no visibility check; it only raises the stat collection.
        /// </summary>
        private void ContextMenuHasOpened1(object sender, ContextMenuEventArgs e)
        {
            SwitchboardViewModel svm = DataContext as SwitchboardViewModel;

            if (svm != null)
            {
                svm.RaiseMainContactsStatCollection();
            }
        }

        /// <summary>
        /// Marks Enter as handled in the tunnelling phase so that no element inside the window
        /// receives it; all other keys pass through.
        /// </summary>
        private void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                e.Handled = true;
        }

        private void HeaderUserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// SetLastError lets a failed call be read through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("KERNEL32.DLL", SetLastError = true)]
        internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);

        [DllImport("KERNEL32.DLL", SetLastError = true)]
        internal static extern IntPtr GetCurrentProcess();
    }
}

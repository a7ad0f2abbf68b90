/*
 * Acts as the hub of the application's main WPF window, turning MVVM Light messenger messages and
 * view-model callbacks into windows that are opened, placed and closed. The constructor registers
 * a handler for each message type it handles. When the DataContext becomes a MainWindowViewModel,
 * the view model's action delegates are pointed at this class's window-opening methods. Window
 * geometry moves both ways between WindowPosition settings and windows through
 * SetWindowFromSettings and SetSettingsFromWindow, and MasterWindow picks the owner for dialogs.
 * Closing either hides to the tray or saves on a background task and then sets CloseReady, whose
 * setter exits the process. A named mutex and a named pipe let a second start wake the instance
 * that is already running.
 */
using Models;
using Company = Models.Company;
using Shared.Handlers;
using Shared.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Helpers;
using ViewModels.Handlers;
using Communicator.Services.DTO;
using Models.Tree.Abstract;
using Shared;
using Models.Settings;
using System.Windows.Input;
using Keyboard = System.Windows.Input.Keyboard;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System.Windows.Threading;
using System.Windows.Shell;
using System.Windows.Forms;
using System.Security.Principal;
using System.IO;
using System.IO.Pipes;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using ViewModels.Messages;
using System.Diagnostics.Eventing.Reader;
using Microsoft.Web.WebView2.Core;

namespace Communicator
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by MainWindow_DataContextChanged through an "as" cast, so it is null until the
        /// DataContext is a MainWindowViewModel. Message handlers such as
        /// OnMainRefreshMessageReceived use it directly and so rely on that having happened first.
        /// </summary>
        private ViewModels.MainWindowViewModel viewModel;
        /// <summary>
        /// Backing field for CloseReady. The pipe-listening loop reads it from a background thread
        /// to decide whether to wait for another connection.
        /// </summary>
        private bool _closeReady;
        /// <summary>
        /// Holds the URL from the last OpenGoogleLoginWindowMessage until the WebView2 core has
        /// initialized. Browser_CoreWebView2InitializationCompleted then navigates to it.
        /// </summary>
        private string urlToGo;
        /// <summary>
        /// Raised by language_DropDownClosed after a newly chosen language dictionary has been
        /// applied, with this window as the argument.
        /// </summary>
        public event Action<MainWindow> OnTranslation;

        /// <summary>
        /// Set by MenuItemExit_Click so that Window_Closing takes the real shutdown path even when
        /// CloseToTray is on.
        /// </summary>
        public bool IsMenuItemExitClicked { get; set; }

        /// <summary>
        /// Setting true is a one-way shutdown trigger: it queues disposal of the pipe server and
        /// Environment.Exit(0) at Send priority on this window's dispatcher. Setting false only
        /// stores the value.
        /// </summary>
        private bool CloseReady
        {
            get
            {
                return _closeReady;
            }
            set
            {
                _closeReady = value;
                // Only true acts, so the constructor's assignment of false is harmless. A true set
                // from a background thread, as in SaveAndClose or the second-instance task, still
                // exits on the UI thread.
                if (value)
                {
                    // Closes window on UI, preventing crashes
                    Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                        { 
                            if (server != null) server.Dispose();
                            // Environment.Exit ends the process without the normal window close
                            // sequence. Anything that must be saved has to be saved before true is
                            // assigned, as SaveAndClose does with Save.
                            Environment.Exit(0); 
                        }));
                }
            }
        }

        /// <summary>
        /// Returns the owner used for most dialogs: SwitchboardWindow when the current company's
        /// switchboard has IsActive true, otherwise this window. Each link of the settings chain is
        /// checked for null before IsActive is read.
        /// </summary>
        private Window MasterWindow
        {
            get
            {
                if (GlobalProperty != null && GlobalProperty.CurrentContext != null && GlobalProperty.CurrentContext.CurrentSettings != null && GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany != null && GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Switchboard != null
                    && GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Switchboard.IsActive == true) return SwitchboardWindow;
                else return this;
            }
        }

        /// <summary>
        /// Server end of the "CommunicatorPipe" pipe. It is recreated for every wake-up by the loop
        /// in OnSettingsHaveBeenLoadedMessageReceived and disposed by the CloseReady setter.
        /// </summary>
        NamedPipeServerStream server = null;
        /// <summary>
        /// The login dialog opened by OnOpenGoogleLoginWindowMessageReceived, kept in a field so
        /// the WebView2 initialization handler can reach its Browser.
        /// </summary>
        Views.GoogleLogin loginPage = null;
        /// <summary>
        /// Only the contacts-import progress window is stored here. OnOpenPrgressMessage creates
        /// its own progress windows without storing them, and the close branch of the import
        /// handler relies on an earlier "Open" message having filled this field.
        /// </summary>
        internal Views.ProgressWindow progressWindow = null;
        /// <summary>
        /// Guards ShowUpdateMessage so repeated update-available callbacks show at most one
        /// question at a time. It is set before the message box opens and cleared after it returns.
        /// </summary>
        bool _updateDialogIsActive = false;
        /// <summary>
        /// Tray icon that exists only while the window is hidden to the tray. It is disposed and
        /// set to null whenever the window is shown again or exit is chosen from the tray menu.
        /// </summary>
        NotifyIcon ni = null;
        /// <summary>
        /// Queue windows opened by ShowQueueWindow. They are tracked here because a queue window
        /// may have no owner and would then not appear in OwnedWindows.
        /// </summary>
        List<QueueWindow> _queueWindows = new List<QueueWindow>();
        /// <summary>
        /// Starts true. SaveAndClose sets it to false so that SetMainWindowSettings copies the main
        /// window's position even when the window is no longer active.
        /// </summary>
        private bool _settingsSets;
        /// <summary>
        /// Created lazily by whichever toast path runs first (the toast handler, the no-button
        /// dialog or Button_Click) and shared by all of them afterwards.
        /// </summary>
        private ToastMachine toastMachine;

        #region public methods
        /// <summary>
        /// Sets the window minimized before InitializeComponent, fills the title and white-label
        /// names from assembly attributes, and registers every messenger handler. Any failure in
        /// that block is logged and the window is still constructed, so a failure part-way leaves
        /// the remaining handlers unregistered.
        /// </summary>
        public MainWindow()
        {
            CloseReady = false;
            _settingsSets = true;
            // Subscribed before InitializeComponent so that a DataContext assigned while the XAML
            // loads also wires up the view model.
            DataContextChanged += MainWindow_DataContextChanged;
            try
            {
                WindowState = WindowState.Minimized;
                InitializeComponent();
                SetTitle();
                SetWlCompany();
                // Instead of registering for a message, this sends the OpenSMSWindow delegate out,
                // so whichever recipient holds SMSOpenSMSWindowMessage can open the SMS window
                // later.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new SMSOpenSMSWindowMessage(OpenSMSWindow));
                Messenger.Default.Register<NotificationMessage>(this,
                    NotificationMessageReceived);

                Messenger.Default.Register<ViewModels.DownloadMessage>(this,
                    OnDownloadMessageReceived);

                Messenger.Default.Register<ViewModel.Messenger.ShowDialogMessage>(this,
                    DialogMessageReceived);

                Messenger.Default.Register<ShowInputMessage>(this,
                    InputMessageReceived);

                Messenger.Default.Register<ToastMessage>(this,
                    OnToastMessageReceived);

                Messenger.Default.Register<OpenFileDialogMessage>(this,
                    OnOpenFileDialogMessage);

                Messenger.Default.Register<OpenProgressMessage>(this,
                    OnOpenPrgressMessage);

                Messenger.Default.Register<UpdateApplicationMessage>(this,
                    OnUpdateApplicationMessage);

                Messenger.Default.Register<OpenEmployeeStateChangedWindow>(this,
                    OnOpenEmployeeStateChangedWindowMessage);

                Messenger.Default.Register<MainSaveMessage>(this,
                    OnMainSaveMessageReceived);

                Messenger.Default.Register<MainRefreshMessage>(this,
                    OnMainRefreshMessageReceived);

                Messenger.Default.Register<ChatSetMainWindowExtendedMessage>(this,
                    OnChatSetMainWindowExtendedMessageReceived);

                Messenger.Default.Register<MainUpdateTaskbarIconMessage>(this,
                   OnMainUpdateTaskbarIconMessageReceived);

                Messenger.Default.Register<RestoreMainWindowMessage>(this,
                    OnRestoreMainWindowMessageReceived);

                Messenger.Default.Register<SettingsHaveBeenLoadedMessage>(this,
                    OnSettingsHaveBeenLoadedMessageReceived);

                Messenger.Default.Register<F5UpdateMessage>(this,
                    OnF5UpdateMessageReceived);

                Messenger.Default.Register<OpenWatchWindowMessage>(this,
                    OnOpenWatchWindowMessageReceived);

                Messenger.Default.Register<CloseCommunicatorMessage>(this,
                    OnCloseCommunicatorMessageReceived);

                Messenger.Default.Register<ForceMainWindowInFrontMessage>(this,
                    OnForceMainWindowInFrontMessageReceived);

                Messenger.Default.Register<ForceOverviewWindowInFrontMessage>(this,
                    OnForceOverviewWindowInFrontMessageReceived);

                Messenger.Default.Register<OpenGoogleLoginWindowMessage>(this,
                    OnOpenGoogleLoginWindowMessageReceived);

                Messenger.Default.Register<ImportProcessWindowMessage>(this,
                    OnImportProcessWindowMessageReceived);

            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MainWindow()");
            }

            // With explicit shutdown, closing windows never ends the application. The process ends
            // only through Environment.Exit, reached through CloseReady or RestartProgram.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // SessionEnding is a static event, so it keeps this window referenced until
            // SaveAndClose unsubscribes it.
            Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;
        }

        /// <summary>
        /// Any message text containing "Open" creates and shows a progress window titled "Contacts
        /// Importing"; a TotalContact of 120, for example, gives the text "120 contacts
        /// importing...". Every other message closes the stored window and clears the field.
        /// </summary>
        private void OnImportProcessWindowMessageReceived(ImportProcessWindowMessage obj)
        {
            if (obj.Message.Contains("Open"))
            {
                // Both branches are queued on the UI dispatcher at the same priority, so an open
                // followed quickly by a close runs in that order.
                DispatcherHelper.RunAsync(() =>
                {
                    progressWindow = new Views.ProgressWindow(new OpenProgressMessage("Contacts Importing", $"{obj.TotalContact} contacts importing..."));
                    progressWindow.Owner = MasterWindow;
                    progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    progressWindow.Show();
                });
            }
            else
            {
                DispatcherHelper.RunAsync(() =>
                {
                    progressWindow.Close();
                    progressWindow = null;
                });
            }
        }

        /// <summary>
        /// On the UI thread, creates the login dialog owned by MasterWindow, stores the URL and
        /// creates a WebView2 environment. Its user data folder is a subfolder of
        /// LocalApplicationData named by the CommunicatorName setting.
        /// </summary>
        private void OnOpenGoogleLoginWindowMessageReceived(OpenGoogleLoginWindowMessage obj)
        {
            DispatcherHelper.RunAsync(async() =>
            {
                loginPage = new Views.GoogleLogin();
                loginPage.Owner = MasterWindow;
                loginPage.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                urlToGo = obj.Message;
                var env = await CoreWebView2Environment.
                    CreateAsync(null, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + Communicator.Properties.Settings.Default.CommunicatorName);
                // Core initialization is started and not awaited. Navigation waits for the
                // InitializationCompleted event, because CoreWebView2 is null until initialization
                // completes.
                loginPage.Browser.EnsureCoreWebView2Async(env);
                loginPage.Browser.CoreWebView2InitializationCompleted += Browser_CoreWebView2InitializationCompleted;
                // ShowDialog blocks this dispatcher callback until the user closes the login
                // window.
                loginPage.ShowDialog();
                Messenger.Default.Send(new GoogleAuthenticationResponseMessage()); // the window is closed: the import waits no longer
            });
        }

        /// <summary>
        /// Navigates the freshly initialized core to the stored URL. Doing it here rather than
        /// right after EnsureCoreWebView2Async avoids touching CoreWebView2 before it exists.
        /// </summary>
        private void Browser_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            loginPage.Browser.CoreWebView2.Navigate(urlToGo);
        }

        /// <summary>
        /// When the operating system ends the session and the selected contact has a default
        /// extension, applies the employee's OnShutdown choice: DND or Pause on that extension. Any
        /// other value leaves the phone unchanged.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            if (GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.DefaultExtension != null)
            {
                switch (viewModel.Settings.EmployeeSetting.OnShutdown)
                {
                    case EnumPhoneActions.DND:
                        viewModel.GlobalPhoneControl.SetDndOnDefaultExtension(true);
                        break;
                    case EnumPhoneActions.Pause:
                        viewModel.GlobalPhoneControl.SetPauseOnDefaultExtension(true);
                        break;
                }
            }
        }

        /// <summary>
        /// Hides the window and exits straight through CloseReady, without the save and
        /// queue-window handling that CustomClose performs.
        /// </summary>
        private void OnCloseCommunicatorMessageReceived(CloseCommunicatorMessage obj)
        {
            Hide();
            CloseReady = true;
        }

        /// <summary>
        /// Runs the same RefreshCommand as pressing F5 without Ctrl.
        /// </summary>
        private void OnF5UpdateMessageReceived(F5UpdateMessage obj)
        {
            MainWindowViewModel.RefreshCommand.Execute(null);
        }

        /// <summary>
        /// After settings load, and only when no debugger is attached, decides the single-instance
        /// role on the UI dispatcher. A second instance whose settings have CloseToTray on wakes
        /// the first one and exits. A first instance becomes the pipe server that waits for such
        /// wake-ups.
        /// </summary>
        private void OnSettingsHaveBeenLoadedMessageReceived(SettingsHaveBeenLoadedMessage obj)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {

                if (!Debugger.IsAttached)
                {
                    if (IsAlreadyRunning())
                    {
                        if (GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.CloseToTray == true)
                        {
                            // Connect has no timeout, so this task blocks until the running
                            // instance's WaitForConnection accepts. No data is sent; the
                            // connection itself is the signal, after which this process exits
                            // through CloseReady.
                            Task.Run(() =>
                            {
                                var client = new NamedPipeClientStream("CommunicatorPipe");
                                client.Connect();
                                client.Dispose();
                                CloseReady = true;
                            });
                        }
                    }
                    else
                    {
                        // The loop runs on a thread-pool thread because WaitForConnection blocks
                        // until a client connects.
                        Task.Run(() =>
                        {
                            // One NamedPipeServerStream serves one client, so after every wake-up
                            // the old stream is disconnected and disposed and a new one is created
                            // before waiting again. On the first pass server is null and the ?.
                            // calls do nothing.
                            void InitializePipe()
                            {
                                server?.Disconnect();
                                server?.Dispose();
                                server = new NamedPipeServerStream("CommunicatorPipe");
                                server.WaitForConnection();
                            }
                            // CloseReady is checked only between connections. Once
                            // WaitForConnection is blocking, the loop continues only when the next
                            // client connects.
                            while (CloseReady == false)
                            {
                                InitializePipe();
                                // Each connection from a new instance shows and activates this
                                // window, which also brings it back from the tray.
                                ShowAndActivateMainWindow();
                            }
                        });
                    }
                }
            }));
        }
                

        /// <summary>
        /// Activates the main window, or the switchboard window when that is active.
        /// </summary>
        /// <param name="obj"></param>
        private void OnRestoreMainWindowMessageReceived(RestoreMainWindowMessage obj)
        {
            // Task.Run only posts back to this window's dispatcher, so Activate still runs on the
            // UI thread, after the sender's current dispatcher work has finished.
            Task.Run(() => 
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    MasterWindow.Activate();
                })); 
            });
        }

        private void OnForceMainWindowInFrontMessageReceived(ForceMainWindowInFrontMessage obj)
        {
            // CheckBeginInvokeOnUI runs the action at once when called on the UI thread and posts
            // it otherwise.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                WindowHandler.ForceWindowInFront(this);
            });
        }

        private void OnForceOverviewWindowInFrontMessageReceived(ForceOverviewWindowInFrontMessage obj)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // A closed overview is ignored rather than reopened; only an overview that exists
                // and is still loaded is forced to the front.
                if (_overviewWindow != null && _overviewWindow.IsLoaded)
                {
                    WindowHandler.ForceWindowInFront(_overviewWindow);
                }
            });
        }

        /// <summary>
        /// Header and text are passed through StaticTranslations before display. A message with a
        /// DataContext gets a clickable toast carrying that context and the click callback; any
        /// other message gets a plain toast.
        /// </summary>
        private void OnToastMessageReceived(ToastMessage obj)
        {
            if (toastMachine == null)
            {
                toastMachine = new ToastMachine();
            }
            var ts = StaticTranslations.Instance;
            var header = ts.Translate(obj.Header);
            var text = ts.Translate(obj.Text);
            if (obj.HasDataContext) toastMachine.ShowNewClickableToast(header, text, obj.DataContext, obj.ToastWindowClicked);
            else toastMachine.ShowNewToast(header, text);

        }

        // Use the same GUID for every copy of the program.
        private static Mutex mutex = new Mutex(true, "{b7a657b9-ad6c-472e-9e4e-43422f1057da}");
        /// <summary>
        /// A zero timeout makes WaitOne a non-blocking probe. If this process can hold the mutex,
        /// it releases one hold and reports false. If another process holds it, the result is true.
        /// </summary>
        private static bool IsAlreadyRunning()
        {
            try
            {
                if (mutex.WaitOne(TimeSpan.Zero, true))
                {
                    mutex.ReleaseMutex();
                    return false;
                }
                return true;
            }
            catch (AbandonedMutexException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "IsAlreadyRunning");
                return false;
            }
        }

        /// <summary>
        /// The render options are set before the base call so they apply from the first render.
        /// LowQuality bitmap scaling and the Cache hint favour speed over image quality, while
        /// ClearType stays on for text.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
            RenderOptions.SetClearTypeHint(this, ClearTypeHint.Enabled);
            RenderOptions.SetCachingHint(this, CachingHint.Cache);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
            base.OnInitialized(e);
        }

        /// <summary>
        /// Null while MainWindowViewModel is null. Most callers in this class dereference it
        /// directly, so they assume the view model is already the DataContext.
        /// </summary>
        public ViewModels.Globals.IGlobalProperty GlobalProperty
        {
            get { return MainWindowViewModel != null ? MainWindowViewModel.GlobalProperty : null; }
        }

        ViewModels.MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Caches the DataContext as MainWindowViewModel on the first read that finds one. Later
        /// DataContext changes do not update it, whereas the viewModel field is reassigned on every
        /// change.
        /// </summary>
        public ViewModels.MainWindowViewModel MainWindowViewModel
        {
            get
            {
                if (_mainWindowViewModel == null)
                {
                    _mainWindowViewModel = DataContext != null ? DataContext as ViewModels.MainWindowViewModel : null;
                }

                return _mainWindowViewModel;
            }
        }

        #endregion

        #region PRIVATE methods and props
        private void OpenSMSWindow()
        {
            // Posted to the dispatcher, so the caller returns before the modal SendSmsWindow has
            // even opened.
            DispatcherHelper.RunAsync(() =>
            {
                var smsWindow = new SendSmsWindow();
                smsWindow.Owner = MasterWindow;
                smsWindow.ShowDialog();
            });
        }

        /// <summary>
        /// For an EmployeeElement node, broadcasts a WatchSelectedContactMessage with that employee
        /// before opening the modal watch editor; for any other node only the editor opens. There
        /// is no dispatcher hop, so it must be called on the UI thread.
        /// </summary>
        private void OpenWatchWindow(IContactNode node)
        {
            if (node is EmployeeElement)
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new WatchSelectedContactMessage((EmployeeElement)node));
            }

            var win = new Switchboard.Views.EditWatchWindow(false);
            win.Owner = MasterWindow;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.ShowDialog();
        }

        private void ShowSwitchesWindow()
        {
            // Posted with BeginInvoke, so the caller does not wait for the modal SwitchesWindow.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var win = new Views.SwitchesWindow();
                win.Owner = MasterWindow;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ShowDialog();
            }));
        }

        private void OpenAddToQueueWindow(IPhoneItem phoneItem)
        {
            // Creation errors and errors raised while the modal dialog runs are logged here rather
            // than passed back to the view model that asked for the window.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    var win = new AddToQueueWindow(phoneItem);
                    win.Owner = MasterWindow;
                    win.ShowDialog();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "OpenAddToQueueWindow()");
                }
            });
        }

        private void OpenCallHistory()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                CallHistory win = new CallHistory();
                win.Owner = MasterWindow;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Show is modeless, so each call opens another call-history window beside any
                // already open.
                win.Show();
            });
        }


        /// <summary>
        /// Connects the view model to this view by pointing each of its action and func properties
        /// at a method here, so the view model opens and closes windows by invoking delegates. It
        /// runs on every DataContext change. A context that is not a MainWindowViewModel leaves
        /// viewModel null and changes no delegates.
        /// </summary>
        private void MainWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            viewModel = DataContext as ViewModels.MainWindowViewModel;
            if (viewModel != null)
            {
                viewModel.OpenSettingsWindowAction = ShowSettings;
                viewModel.OpenAddMemberToQueueAction = OpenAddToQueueWindow;
                viewModel.NotifyOpenCallHistory = OpenCallHistory;
                viewModel.OpenSwitchboardAction = () => OpenSwitchboardWindow();
                viewModel.CloseSwitchboardAction = () => CloseSwitchboardWindow();
                viewModel.CloseMainWindowAction = () => Close();
                viewModel.SetMainWindowPostionAction = () => SetMainWindowSettings();
                viewModel.OpenAddNumberToQueueAction = OpenAddNumberToQueueWindow;
                viewModel.OpenLoginWindowAction = (logout) => OpenLoginWindow(logout);
                viewModel.ChangeMainViewAction = ChangeView;
                viewModel.OpenChooseSMSFunc = OpenChooseSMSWindow;
                viewModel.OpenChangeStateWindowAction = OpenChangeStatusWindow;
                viewModel.EditContactAction = OpenEditContactAction;
                viewModel.RestoreQueueWindowsAction = RestoreQueueWindows;
                viewModel.CloseAllQueueWindowsAction = CloseQueueWindows;
                viewModel.CreateQueueWindowAction = p => ShowQueueWindow(p);
                viewModel.ShowOverviewAction = OpenOverviewWindow;
                viewModel.CloseOverviewAction = CloseOverviewWindow;
                viewModel.OpenWatchViewAction = OpenWatchWindow;
                viewModel.SetSettingsFromOverviewAction = SetSettingsFromOverviewWindow;
                viewModel.ShowSwitchesAction = ShowSwitchesWindow;
                viewModel.OpenStateHistoryAction = OpenStateHistory;
                // The chat tab is collapsed when HaveAccess reports the SS function. No path in
                // this class makes it visible again.
                if(viewModel.GlobalProperty.HaveAccess(global::Models.Functions.SS))
                {
                    TabItemChat.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void OpenChangeStatusWindow(IContactNode node)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Opens the modal phone and state schedule window for the given contact node,
                // centred on MasterWindow.
                var win = new PhoneAndStateScheduleWindow(node);
                win.Owner = MasterWindow;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ShowDialog();
            });
        }

        /// <summary>
        /// Always shows the login screen with autoLogin false. If the dialog is not confirmed, the
        /// menus switch to logged-out and a Disconnected status with empty text is broadcast. On
        /// success, DisplayLoginScreen has already switched the menus to logged-in.
        /// </summary>
        private void OpenLoginWindow(bool logout = false)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                bool autoLogin = false;
                if (!DisplayLoginScreen(autoLogin))
                {
                    ChangeView(false);
                    MessageHandler.ConnectionStatusChange(ConnectionStatus.Disconnected, "");
                }
            });
        }

        private void OpenStateHistory(IContactNode contact)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var win = new StateHistoryWindow(contact);
                // Owned by this window rather than MasterWindow, so it centres on the main window
                // even while the switchboard is active.
                win.Owner = this;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ShowDialog();
            }));
        }



        /// <summary>
        /// Opens the same watch editor as OpenWatchWindow, but with no preselected contact message
        /// sent first.
        /// </summary>
        private void OnOpenWatchWindowMessageReceived(OpenWatchWindowMessage obj)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var win = new Switchboard.Views.EditWatchWindow(false);
                win.Owner = MasterWindow;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ShowDialog();
            });
        }

        /// <summary>
        /// Moves keyboard focus to the element unless the current focus should be kept. When no
        /// Control has focus, it always moves. A TreeViewItem target takes focus only from a
        /// TreeViewUserControl. Any other target takes focus unless the focused control's
        /// DataContext is a Company or its name is "SearchArea".
        /// </summary>
        private void GiveElementFocus(IInputElement element)
        {
            System.Windows.Controls.Control control = Keyboard.FocusedElement as System.Windows.Controls.Control;
            if (control == null)
            {
                // Focusable is forced to true first because Focus returns without effect on a
                // non-focusable element.
                element.Focusable = true;
                element.Focus();                                   // Focus the desired element
                Keyboard.Focus(element);
            }
            else
            {
                if (element is TreeViewItem)
                {
                    if (control is Views.TreeViewUserControl)
                    {
                        element.Focusable = true;
                        element.Focus();                                   // Focus the desired element
                        Keyboard.Focus(element);
                    }
                }
                else
                {
                    // This branch does nothing, so focus stays on the company control or the
                    // search area.
                    if (control.DataContext is Company || control.Name == "SearchArea")
                    {

                    }
                    else
                    {
                        element.Focusable = true;
                        element.Focus();                                   // Focus the desired element
                        Keyboard.Focus(element);
                    }

                }
            }            
        }

        /// <summary>
        /// In order: tells the view model the window has loaded, restores the stored position, and
        /// connects the language combo to the saved language. An error in that block is logged and
        /// does not stop the calendar window or the update check that follow.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindowViewModel.WindowLoaded();

                PlaceMainWindow();
                
                languageCombo.DropDownClosed += language_DropDownClosed;
                languageCombo.ItemsSource = LanguageInfo.mylanguages;
                languageCombo.SelectedValue = GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.Language;
                // Turns off the HTTP 100-Continue handshake for every ServicePointManager-based
                // request in the process, not just this window's.
                System.Net.ServicePointManager.Expect100Continue = false;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Window_Loaded(object sender, RoutedEventArgs e) 1. ex");
            }

            CreateCalendarWindow();

            // The update check is skipped under a debugger, and any exception while setting it up
            // is ignored.
            if (!Debugger.IsAttached)
            {
                try
                {
                    var updater = ClickOnceUpdater.Instance;
                    // The updater calls back into ShowUpdateMessage when an update is found and
                    // into RestartProgram when it needs a restart.
                    updater.UpdateAvailableAction = () => ShowUpdateMessage();
                    updater.RestartProgramAction = () => RestartProgram();
                    updater.StartUpdateAsync();
                }
                catch
                {
                    // ignored
                }
            }

        }

        /// <summary>
        /// Reuses the "AttachedWindow" resource window while it is loaded. Otherwise it stores a
        /// new one, because a WPF window that has been closed cannot be shown again.
        /// </summary>
        private void CreateCalendarWindow()
        {
            try
            {
                var win = (Windows.CalendarExtendedWindow)Resources["AttachedWindow"];
                var isLoaded = win.IsLoaded;
                if (!isLoaded)
                {
                    win = new Windows.CalendarExtendedWindow();
                    Resources["AttachedWindow"] = win;
                }
                // The window is shown fully transparent, attached to this window and activated,
                // then collapsed. It is created and loaded this way without ever being seen.
                // ShowAndActivateMainWindow repeats this when the window returns from the tray.
                win.Opacity = 0;
                win.WindowToAttach = this;
                win.Show();
                win.Activate();
                win.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Window_Loaded(object sender, RoutedEventArgs e) 2. ex");
            }
        }

        void ShowUpdateMessage()
        {
            // With ForceUpdate true, downloads the latest version and restarts without asking.
            // RestartProgram calls Environment.Exit, so the question below is never reached on
            // that path.
            DispatcherHelper.CheckBeginInvokeOnUI(async () =>
            {
                if (viewModel.Settings.EmployeeSetting.ForceUpdate == true)
                {
                    await ClickOnceUpdater.Instance.GetLatestVersion();
                    RestartProgram();
                }

                // Only one update question at a time; later callbacks return while a dialog is
                // open.
                if (_updateDialogIsActive) return;

                var title = GlobalProperty.Title;
                var sb = new System.Text.StringBuilder();
                var translator = StaticTranslations.Instance;
                sb.AppendLine(translator.Translate("An update is available."));
                // The title is placed into the string before translation, so the lookup key
                // contains the actual title text.
                sb.AppendLine(translator.Translate($"Would you like to update {title} now?"));
                _updateDialogIsActive = true;
                // Yes is the default button, so pressing Enter accepts the update.
                var result = MessageBox.Show(this, sb.ToString(), title, MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes);
                if (result == MessageBoxResult.Yes)
                {
                    await ClickOnceUpdater.Instance.GetLatestVersion();
                    RestartProgram();
                }
                _updateDialogIsActive = false;
            });
        }

        /// <summary>
        /// Saves with errors ignored, starts the program that RegistryHandler names as the startup
        /// program, and exits whether or not that start succeeded.
        /// </summary>
        private void RestartProgram()
        {
            try
            {
                Save();
            }
            catch (Exception ex)
            {

            }
            var appname = MainWindowViewModel.RegistryHandler.GetStartupProgramName();
            try
            {
                Process.Start(appname);
            }
            catch (Exception ex)
            {

            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Acts only when the application is network-deployed: it checks for an update
        /// synchronously, asks with OK/Cancel, and on OK updates and restarts. When called through
        /// OnUpdateApplicationMessage it runs on the UI thread, so the check and the download block
        /// the window. Errors at both levels are logged.
        /// </summary>
        public void InstallUpdate()
        {
            try
            {
                System.Deployment.Application.UpdateCheckInfo info = null;
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    System.Deployment.Application.ApplicationDeployment ad =
                        System.Deployment.Application.ApplicationDeployment.CurrentDeployment;

                    info = ad.CheckForDetailedUpdate();

                    if (info.UpdateAvailable)
                    {
                        var title = GlobalProperty.Title;
                        MessageBoxResult dr = MessageBox.Show(this,
                            "An update is available. Would you like to update " + title + " now?",
                            title + " Update Available", MessageBoxButton.OKCancel);

                        if (dr == MessageBoxResult.OK)
                        {
                            try
                            {
                                ad.Update();
                                string appname = MainWindowViewModel.RegistryHandler.GetStartupProgramName();
                                RestartProgram();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex, "InstallUpdate() 1. ex");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "InstallUpdate() 2. ex");
            }
        }

        /// <summary>
        /// Updates without asking when an update is available. It then sets CloseReady in every
        /// case, with or without an update or error, so the process ends without restarting and
        /// without running Save.
        /// </summary>
        public void IntallUpdateForce()
        {
            try
            {
                System.Deployment.Application.UpdateCheckInfo info = null;
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    System.Deployment.Application.ApplicationDeployment ad =
                        System.Deployment.Application.ApplicationDeployment.CurrentDeployment;

                    info = ad.CheckForDetailedUpdate();

                    if (info.UpdateAvailable)
                    {
                        try
                        {
                            ad.Update();
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, "IntallUpdateForce() 1. ex");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "IntallUpdateForce() 2. ex");
            }
            CloseReady = true;
        }

        /// <summary>
        /// First stops any flashing and removes the overlay. When Number is above zero, it flashes
        /// the window and draws a count badge as the taskbar overlay. Zero or a negative number
        /// leaves the taskbar with no badge.
        /// </summary>
        private void OnMainUpdateTaskbarIconMessageReceived(MainUpdateTaskbarIconMessage obj)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    FlashWindowMachine.StopFlashingWindow(this);
                }
                catch
                {
                    // ignored
                }
                try { TaskbarItemInfo = null; }
                catch
                {
                    // ignored
                }
                if (obj.Number > 0)
                {
                    FlashWindowMachine.FlashWindow(this);
                    // The badge holds at most two characters: a count of 7 shows "7", while 12
                    // shows "9+".
                    string num = obj.Number < 10 ? obj.Number.ToString() : "9+";
                    var drawingGroup = new DrawingGroup();
                    var drawingContext = drawingGroup.Open();
                    // A light-green circle with a black outline, centred at 15,15 with radius 15,
                    // fills a 30 by 30 drawing. The size-20 Calibri text starts at 10,2 inside it.
                    drawingContext.DrawEllipse(Brushes.LightGreen, new Pen(Brushes.Black, 2.0), new System.Windows.Point(15.0, 15.0), 15.0, 15.0);
                    drawingContext.DrawText(new FormattedText(
                        num,
                        System.Threading.Thread.CurrentThread.CurrentUICulture,
                        System.Windows.FlowDirection.LeftToRight,
                        new Typeface(new System.Windows.Media.FontFamily("Calibri"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                        20.0,
                        Brushes.Black), new System.Windows.Point(10.0, 2.0));
                    drawingContext.Close();
                    var source = new DrawingImage(drawingGroup);
                    // Freezing makes the image immutable, which is allowed here because nothing
                    // changes it after the drawing is closed.
                    source.Freeze();
                    var ti = new System.Windows.Shell.TaskbarItemInfo();

                    ti.Overlay = source;
                    TaskbarItemInfo = ti;
                }
            });
        }

        /// <summary>
        /// Receiving this message has no effect in this window.
        /// </summary>
        private void OnChatSetMainWindowExtendedMessageReceived(ChatSetMainWindowExtendedMessage obj)
        {
        }

        private void OnOpenEmployeeStateChangedWindowMessage(OpenEmployeeStateChangedWindow obj)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // The popup receives only the ID taken from the entry's DTO.
                var win = new StateSchedulePopupWindow(obj.EmployeeStateEntry.DTO.ID);
                win.Owner = MasterWindow;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ShowDialog();
            });
        }

        private void OnMainSaveMessageReceived(MainSaveMessage obj)
        {
            // CloseAfterSave goes through CloseMainWindowAction, that is Close and then
            // Window_Closing, so saving happens as part of closing. Otherwise only SaveCommand
            // runs and the window stays open.
            if (obj.CloseAfterSave)
            {
                if (viewModel.CloseMainWindowAction != null) viewModel.CloseMainWindowAction();
            }
            else
            {
                viewModel.SaveCommand.Execute(null);
            }
        }

        private void OnMainRefreshMessageReceived(MainRefreshMessage obj)
        {
            viewModel.RefreshCommand.Execute(null);
        }

        private void OnUpdateApplicationMessage(UpdateApplicationMessage obj)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // ForceUpdate selects the path that updates without asking and then always ends
                // the process.
                if (obj.ForceUpdate)
                {
                    IntallUpdateForce();
                }
                else
                {
                    InstallUpdate();
                }
            });
        }

        /// <summary>
        /// Places the main window from the stored position and hides it when the switchboard is active.
        /// </summary>
        private void PlaceMainWindow()
        {

            try
            {
                // Null-propagation stops at the first missing link. Without a stored position
                // nothing is restored, but the switchboard check still runs.
                var settings = GlobalProperty.CurrentContext?.CurrentSettings?.EmployeeSetting?.MainWindowWindowPosition;
                if (settings != null)
                {
                    // default window size
                    if (string.IsNullOrEmpty(settings.WindowState))
                    {
                        // An empty WindowState is taken as a position never saved, so only the
                        // size gets a 500-by-800 default. Left and Top stay as stored, and null
                        // values become 0 in SetWindowFromSettings.
                        settings.Height = 800;
                        settings.Width = 500;
                    }
                    SetWindowFromSettings(this, settings);

                }
                HideMainWindowIfSwitchboardIsActive();
                // Written back after placement, so the clamped position and the size actually
                // rendered become the stored values.
                if (settings != null) SetSettingsFromWindow(settings, this);

            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }
        }

        private void HideMainWindowIfSwitchboardIsActive()
        {
            try
            {
                // The null chain treats a missing company or switchboard as inactive. Setting
                // Visible also shows a window that Hide had hidden.
                if (viewModel?.Settings?.CurrentCompany?.Switchboard?.IsActive == true)
                    this.Visibility = Visibility.Collapsed;
                else
                    this.Visibility = Visibility.Visible;

            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }
        }

        [DllImport("user32.dll")] // the process object cant return the actual window, using this instead.
        static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, out uint ProcessId);
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Returns the ID of the process that owns the current foreground window.
        /// SetWindowFromSettings uses it to hand the foreground back afterwards.
        /// </summary>
        private static int GetActiveProcessID()
        {
            var activeWindow = GetForegroundWindow();
            GetWindowThreadProcessId(activeWindow, out uint ActiveProcessID);
            return Convert.ToInt32(ActiveProcessID);
        }
        /// <summary>
        /// GetProcessById throws ArgumentException when no process has that ID. Inside
        /// SetWindowFromSettings, that exception lands in its catch block and is logged.
        /// </summary>
        private static void ActivateApp(int processID)
        {
            var proc = Process.GetProcessById(processID);
            if (proc != null)
                SetForegroundWindow(proc.MainWindowHandle);


        }

        /// <summary>
        /// Sets <paramref name="window"/> to the values provided in <paramref name="setting"/>.
        /// <para>Values that are missing default to zero and are kept inside the virtual screen.</para>
        /// </summary>
        /// <param name="window"></param>
        /// <param name="setting"></param>
        public static void SetWindowFromSettings(Window window, WindowPosition setting)
        {
            try
            {
                // The bounds are those of the virtual screen, which spans all monitors; X and Y
                // are its top-left corner.
                int screenwidth = SystemInformation.VirtualScreen.Width;
                int screenheight = SystemInformation.VirtualScreen.Height;
                int screeenLeft = SystemInformation.VirtualScreen.X;
                int screeenTop = SystemInformation.VirtualScreen.Y;
                int left = setting.Left ?? 0;
                int width = setting.Width ?? 0;
                int height = setting.Height ?? 0;
                int top = setting.Top ?? 0;

                // Example with a 1920 by 1080 virtual screen at 0,0 and a stored Left 1800, Width
                // 400, Top 900, Height 300: 1800+400 exceeds 1920, so Left becomes 1520, and
                // 900+300 exceeds 1080, so Top becomes 780. A stored height of 1085 is kept, since
                // up to 1088 is allowed, and then Top goes to 1080-1085 = -5 and is raised to 0.
                if (height > screenheight + 8)
                    height = screenheight; //this should account for boundary of 8 pixel
                if (width > screenwidth + 8)
                    width = screenwidth; //this should account for boundary of 8 pixel
                if (left + width > screenwidth)
                    left = screenwidth - width;
                if (left < screeenLeft)
                    left = screeenLeft;
                if (top + height > screenheight)
                    top = screenheight - height;
                if (top < screeenTop)
                    top = screeenTop;

                window.Top = top;
                window.Height = height;
                window.Left = left;
                window.Width = width;
                window.Topmost = setting.Topmost ?? false;
                WindowState windowState = WindowState.Normal;
                // When the stored string does not parse, TryParse outputs the enum's zero value.
                // For WindowState that is Normal and for Visibility it is Visible, the same as the
                // initial values.
                Enum.TryParse(setting.WindowState, out windowState);
                // Remembers the foreground process so it can be activated again after the window is shown.
                var ActiveProcessID = GetActiveProcessID();
                window.WindowState = windowState;
                Visibility visibility = Visibility.Visible;
                Enum.TryParse(setting.Visibility, out visibility);
                window.Visibility = visibility;
                // Thread.Sleep blocks the calling thread, the UI thread when called from there,
                // for half a second after activation. The foreground is then handed back to the
                // process that had it before.
                window.Activate();
                Thread.Sleep(500);
                ActivateApp(ActiveProcessID);

            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "SetWindowFromSettings(Window window, Settings::WindowPosition setting)");
            }
        }

        /// <summary>
        /// Sets <paramref name="setting"/> to the values provided from <paramref name="window"/>.
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="window"></param>
        public static void SetSettingsFromWindow(WindowPosition setting, System.Windows.Window window)
        {

            try
            {
                // Top and Left come from the set values, but the size comes from ActualHeight and
                // ActualWidth. The int casts truncate, so 123.7 is stored as 123. State and
                // visibility are stored as enum names, which SetWindowFromSettings parses back.
                setting.Top = (int)window.Top;
                setting.Height = (int)window.ActualHeight;
                setting.Left = (int)window.Left;
                setting.Topmost = window.Topmost;
                setting.Width = (int)window.ActualWidth;
                setting.WindowState = window.WindowState.ToString();
                setting.Visibility = window.Visibility.ToString();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "SetSettingsFromWindow(Settings::WindowPosition setting, Window window)");
            }
        }

        /// <summary>
        /// Executes on ui thread and safe when reading from the window.
        /// </summary>
        /// <param name="saveQueue"></param>
        private void SetMainWindowSettings(bool saveQueue = true)
        {
            // Wait blocks the caller until the dispatcher has run the copy, so settings are
            // complete before a save that follows.
            DispatcherHelper.RunAsync(() =>
            {
                // The main window's position is copied only while it is active or once shutdown
                // has started, when _settingsSets is false. During a save the window is hidden
                // right after its bounds are read.
                if (this.IsActive || !_settingsSets)
                {
                    SetSettingsFromWindow(GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.MainWindowWindowPosition, this);
                    if(viewModel.IsSaving) Hide();
                }

                // The switchboard's position is copied whenever the switchboard is marked active,
                // from the window held in SwitchboardWindow.
                if (GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Switchboard.IsActive == true)
                {
                    SetSettingsFromWindow(GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Switchboard.Position, SwitchboardWindow);

                }
                if (saveQueue)
                {
                    SaveQueueWindows();
                }
            }).Wait();
        }

        /// <summary>
        /// The autoLogin flag reaches the login screen only through LoginAutoLoginMessage, sent
        /// after the LoginWindow is constructed and before it is shown. The method returns true
        /// only when the dialog's result is true, after switching the menus to logged-in. Cancel or
        /// close gives false.
        /// </summary>
        private bool DisplayLoginScreen(bool autoLogin)
        {
            LoginWindow loginWindow = new LoginWindow();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new LoginAutoLoginMessage(autoLogin));
            loginWindow.Owner = MasterWindow;
            loginWindow.ShowDialog();
            if (loginWindow.DialogResult.HasValue && loginWindow.DialogResult.Value)
            {
                ChangeView(true);
                return true;
            }
            return false;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The HwndSource exists only once the native window has been created, which is why
            // software-only rendering is forced here and not in the constructor.
            var presentationSource = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            if (presentationSource != null) presentationSource.CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            base.OnSourceInitialized(e);
        }
        /// <summary>
        /// The WPF close is always cancelled. With CloseToTray on and not reached from the Exit
        /// menu item, the window hides behind a new tray icon. In every other case CustomClose
        /// saves on a background task and ends the process itself.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.CloseToTray == true && !this.IsMenuItemExitClicked)
            {
                e.Cancel = true;
                // Any earlier tray icon is disposed so that repeated closes never leave two icons.
                if (ni != null)
                {
                    ni.Dispose();
                }
                string menuExit = StaticTranslations.Instance.Translate("exit");
                // The translations are capitalized on their first letter only, so "exit" becomes
                // "Exit".
                menuExit = char.ToUpper(menuExit[0]) + menuExit.Substring(1);
                string menuShow = StaticTranslations.Instance.Translate("show");
                menuShow = char.ToUpper(menuShow[0]) + menuShow.Substring(1);
                ni = new NotifyIcon();
                var iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/Communicator;component/Resources/WhiteLabelICON.ico")).Stream;
                ni.Icon = new System.Drawing.Icon(iconStream);
                ni.Visible = true;
                ni.DoubleClick += DoubleClickTrayIcon;
                ni.ContextMenu = new System.Windows.Forms.ContextMenu(new System.Windows.Forms.MenuItem[] { new System.Windows.Forms.MenuItem(menuShow, ContextMenuItemShowClicked),
                    new System.Windows.Forms.MenuItem(menuExit, ContextMenuItemExitClicked)});
                Hide();
            }
            else
            {
                // The close is cancelled here as well: the window stays open while saving runs in
                // the background, and the process ends through CloseReady instead of Close.
                e.Cancel = true;
                CustomClose();
            }
        }

        /// <summary>
        /// IsSaving set to true makes SetMainWindowSettings hide the window once its bounds are
        /// read. Queue windows are closed and their positions recorded, waiting for the UI thread,
        /// before the save task starts. With no view model nothing happens and the window stays
        /// open.
        /// </summary>
        private void CustomClose()
        {
            if (viewModel != null)
            {
                viewModel.IsSaving = true;
                CloseQueueWindows();
                Task.Factory.StartNew(SaveAndClose);
            }
        }

        private void ContextMenuItemExitClicked(object sender, EventArgs e)
        {
            // The tray icon is removed before saving so it does not remain while the process shuts
            // down.
            if (ni != null)
            {
                ni.Dispose();
                ni = null;
            }
            CustomClose();
        }

        /// <summary>
        /// Called from the tray handlers on the UI thread and from the pipe loop on a background
        /// thread. The tray icon is disposed on the calling thread, while showing, activating and
        /// recreating the calendar window are posted to the UI dispatcher.
        /// </summary>
        private void ShowAndActivateMainWindow()
        {
            if (ni != null)
            {
                ni.Dispose();
                ni = null;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Show();
                Activate();
                CreateCalendarWindow();
            }));
        }

        private void ContextMenuItemShowClicked(object sender, EventArgs e)
        {
            ShowAndActivateMainWindow();
        }

        private void DoubleClickTrayIcon(object sender, EventArgs e)
        {
            ShowAndActivateMainWindow();
        }

        /// <summary>
        /// Runs on a thread-pool thread from CustomClose. Clearing _settingsSets before Save makes
        /// SetMainWindowSettings record the main window's position even though the window is no
        /// longer active. Removing the static SessionEnding handler comes before the exit.
        /// </summary>
        private void SaveAndClose()
        {
            // update all settings
            _settingsSets = false;
            Save();
            try { Microsoft.Win32.SystemEvents.SessionEnding -= SystemEvents_SessionEnding; } catch (Exception ex) { }
            CloseReady = true;
        }

        /// <summary>
        /// Closes the overview and click-function windows, which records their positions, before
        /// viewModel.CloseSave runs. CloseClickFunctionWindow waits for the UI thread.
        /// CloseOverviewWindow only posts when called off the UI thread, as from SaveAndClose, and
        /// is not waited for. Any error is swallowed.
        /// </summary>
        private void Save()
        {
            try
            {
                CloseOverviewWindow();
                CloseClickFunctionWindow();
                viewModel.CloseSave();
            }
            catch (Exception ex)
            {
            }
        }

        private void CloseQueueWindows()
        {
            DispatcherHelper.RunAsync(() =>
            {
                // Iterates over a copy so windows can be removed from the list inside the loop.
                // Each window's position is recorded first. Loaded windows are closed and removed.
                // For a window no longer loaded, its setting is dropped from the company, so
                // RestoreQueueWindows will not recreate it.
                foreach (QueueWindow queueWin in _queueWindows.ToList())
                {
                    SetSettingsFromWindow(queueWin.Setting.Position, queueWin);
                    if (queueWin.IsLoaded)
                    {
                        queueWin.Close();
                        _queueWindows.Remove(queueWin);
                    }
                    else
                    {
                        var setting = queueWin.Setting;
                        MainWindowViewModel.Settings.CurrentCompany.RemoveQueueWindow(setting);
                    }
                }
            }).Wait();
        }

        /// <summary>
        /// Only looks at OwnedWindows, so queue windows shown with no owner, as with
        /// DisableMinimizeQueueWindows, are neither updated nor removed here; CloseQueueWindows
        /// covers those through _queueWindows. The exact type check skips subclasses of
        /// QueueWindow.
        /// </summary>
        private void SaveQueueWindows()
        {
            if (GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany != null)
            {
                var queueWindowSettings = GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.QueueWindows;
                foreach (Window w in this.OwnedWindows)
                {
                    if (w.GetType() == typeof(QueueWindow))
                    {
                        QueueWindow queueWin = (QueueWindow)w;
                        var setting = queueWin.Setting;
                        if (queueWin.IsLoaded)
                        {
                            SetSettingsFromWindow(setting.Position, queueWin);
                        }
                        else
                        {
                            GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.RemoveQueueWindow(setting);
                        }
                    }
                }
            }
        }

        private void RestoreQueueWindows()
        {
            // Creates one queue window for each saved queue-window setting of the current company.
            foreach (var s in GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.QueueWindows)
            {
                ShowQueueWindow(s);
            }
        }

        private void ShowQueueWindow(global::Models.Settings.QueueWindow queueWindowSetting)
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var tempWin = new QueueWindow(queueWindowSetting);
                tempWin.Owner = null;
                // The window is tracked before its DataContext is known. When no queue element
                // matches, it is never shown but stays in the list, and CloseQueueWindows later
                // removes its setting because it never loaded.
                _queueWindows.Add(tempWin);

                // Matches the queue element whose Name equals the setting's Queue converted to a
                // string.
                tempWin.DataContext = GlobalProperty.CurrentContext.DataContext.QueueElements.FirstOrDefault(q => q.Name.Equals(queueWindowSetting.Queue.ToString()));

                if (tempWin.DataContext != null)
                {
                    tempWin.Show();
                    // The owner is set after Show. With this window as owner the queue window
                    // minimizes with the main window; with no owner it stays independent, which
                    // DisableMinimizeQueueWindows selects.
                    if (viewModel.Settings.CurrentCompany.DisableMinimizeQueueWindows == true)
                    {
                        tempWin.Owner = null;
                    }
                    else
                    {
                        tempWin.Owner = this;
                    }

                    SetWindowFromSettings(tempWin, queueWindowSetting.Position);
                }
            });
        }

        private void ShowSettings()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    // Settings can only be opened with a company selected; otherwise a translated
                    // prompt is shown and nothing else happens.
                    if (GlobalProperty.CurrentCompany == null)
                    {
                        MessageBox.Show(StaticTranslations.Instance.Translate("Select a company first!"));
                        return;
                    }
                    var sWin = new SettingsWindow();
                    sWin.Owner = MasterWindow;
                    sWin.ShowDialog();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "ShowSettings()");
                }
            });
        }
        #endregion
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The modifiers must be exactly Control, so Ctrl+Shift+S does not save and falls
            // through to the branch for keys without Ctrl.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == System.Windows.Input.Key.S)
                {
                    MainWindowViewModel.SaveCommand.Execute(null);
                }
                else if (e.Key == System.Windows.Input.Key.L)
                {
                    MenuItemSMS_Click(null, null);
                }
                else if (e.Key == System.Windows.Input.Key.F5 && Debugger.IsAttached)
                {
                    // Ctrl+F5 refreshes elements only under a debugger; without one it does
                    // nothing.
                    GlobalProperty.UpdateElements();
                }
            }
            else
            {
                if (e.Key == System.Windows.Input.Key.F5)
                {
                    MainWindowViewModel.RefreshCommand.Execute(null);
                }
                else if (e.Key == System.Windows.Input.Key.Down && Keyboard.FocusedElement is System.Windows.Controls.TextBox)
                {
                    // Down from a TextBox moves focus into the tree.
                    GiveElementFocus(TreeView);
                }
                else if (!(Keyboard.FocusedElement is System.Windows.Controls.TextBox) && e.Key != System.Windows.Input.Key.Up && e.Key != System.Windows.Input.Key.Down && e.Key != System.Windows.Input.Key.Left && e.Key != System.Windows.Input.Key.Right && !(e.OriginalSource is System.Windows.Controls.ListViewItem))
                {
                    GiveElementFocus(txtSearch);
                }
            }
        }
        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            // The flag makes Window_Closing skip the tray and go through CustomClose.
            IsMenuItemExitClicked = true;
            Close();
        }
        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow();
            aboutWindow.Owner = MasterWindow;
            aboutWindow.ShowDialog();
        }
        /// <summary>
        /// Depth-first search for the first visual whose type is exactly childType; subclasses do
        /// not match. For a ScrollViewer it descends into the Content rather than the
        /// ScrollViewer's own visual children. It returns null when nothing matches.
        /// </summary>
        private FrameworkElement FindVisualChildElement(DependencyObject element, Type childType)
        {
            int numVisuals = System.Windows.Media.VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < numVisuals; i++)
            {
                DependencyObject visual = System.Windows.Media.VisualTreeHelper.GetChild(element, i);

                FrameworkElement frameworkElement = (FrameworkElement)visual;

                if (frameworkElement.GetType() == childType)
                {
                    return frameworkElement;
                }

                FrameworkElement e = null;

                if (frameworkElement.GetType().Equals(typeof(ScrollViewer)))
                {
                    e = FindVisualChildElement((frameworkElement as ScrollViewer).Content as FrameworkElement, childType);
                }
                else
                {
                    e = FindVisualChildElement(frameworkElement, childType);
                }

                if (e != null)
                {
                    return e;
                }
            }

            return null;
        }

        private void MenuItemSMS_Click(object sender, RoutedEventArgs e)
        {
            SMSLogWindow smsLogWindow = new SMSLogWindow();
            smsLogWindow.Owner = MasterWindow;
            smsLogWindow.Show();
        }
        /// <summary>
        /// True when no character is a letter, so an empty string and "+45 12" both count as
        /// numbers, while "12a" does not.
        /// </summary>
        private bool CheckIfNumber(string text)
        {
            bool isNumber = true;
            foreach (char c in text)
            {
                if (char.IsLetter(c))
                {
                    isNumber = false;
                    break;
                }
            }

            return isNumber;
        }

        private void OpenEditContactAction(IContactNode contact)
        {
            // Opens a modal EditContactWindow centred on MasterWindow.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                EditContactWindow w = new EditContactWindow();
                w.Owner = MasterWindow;
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                w.ShowDialog();
            });
        }

        private void MenuStayAlwaysOnTop_Click(object sender, RoutedEventArgs e)
        {
            // The new Topmost value is stored with the window's position the next time
            // SetSettingsFromWindow reads this window.
            Topmost = !Topmost;
        }

        private void MenuItemReset_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(StaticTranslations.Instance.Translate("Do you want to reset settings ?"), GlobalProperty.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Only queue windows owned by this window are closed before the reset; unowned
                // ones are left open.
                foreach (Window w in this.OwnedWindows)
                {
                    if (w.GetType() == typeof(QueueWindow))
                    {
                        QueueWindow queueWin = (QueueWindow)w;
                        queueWin.Close();
                    }
                }
                MainWindowViewModel.ResetCommunicator();
            }
        }

        private void language_DropDownClosed(object sender, EventArgs e)
        {
            var language = languageCombo.SelectedValue.ToString();
            // Acts only when the choice differs from the stored language: it stores the choice,
            // fetches the dictionary through CommunicatorHandler, makes it active, refreshes
            // bindings and raises OnTranslation.
            if (language != GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.Language)
            {
                GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.Language = language;
                var translations = GlobalProperty.CurrentContext.CommunicatorHandler.GetTranslations(language);
                MainWindowViewModel.Translation.SetActiveDictionary(language, translations);
                TranslateNow();
                if(OnTranslation != null)
                {
                    OnTranslation(this);
                }
            }
        }

        /// <summary>
        /// RaiseAllProperties makes bound translation properties notify again so visible text
        /// updates. Elements are updated too, but only once the view model is past startup.
        /// </summary>
        private void TranslateNow(bool isStartup = false)
        {
            StaticTranslations.Instance.RaiseAllProperties();
            if (!MainWindowViewModel.Startup)
            {
                GlobalProperty.UpdateElements();
            }
        }

        private void MenuItemChangeUser_Click(object sender, RoutedEventArgs e)
        {
            // ChangeUser runs only after a confirmed login; a cancelled dialog leaves the current
            // user in place.
            if (DisplayLoginScreen(false))
            {
                MainWindowViewModel.ChangeUser();
            }
        }

        /// <summary>
        /// Switches the menu between its logged-in and logged-out sets: Login is shown only when
        /// logged out, and Logout, import, refresh, reset, save, settings and SMS log only when
        /// logged in.
        /// </summary>
        private void ChangeView(bool loggedIn)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (loggedIn)
                {
                    menuLogin.Visibility = Visibility.Collapsed;
                    menuLogout.Visibility = Visibility.Visible;
                    menuImportContacts.Visibility = Visibility.Visible;
                    menuRefresh.Visibility = Visibility.Visible;
                    menuReset.Visibility = Visibility.Visible;
                    menuSave.Visibility = Visibility.Visible;
                    menuSettings.Visibility = Visibility.Visible;
                    menuSMSLog.Visibility = Visibility.Visible;
                }
                else
                {
                    menuLogin.Visibility = Visibility.Visible;
                    menuLogout.Visibility = Visibility.Collapsed;
                    menuImportContacts.Visibility = Visibility.Collapsed;
                    menuRefresh.Visibility = Visibility.Collapsed;
                    menuReset.Visibility = Visibility.Collapsed;
                    menuSave.Visibility = Visibility.Collapsed;
                    menuSettings.Visibility = Visibility.Collapsed;
                    menuSMSLog.Visibility = Visibility.Collapsed;
                }
            });
        }

        private void OpenAddNumberToQueueWindow(QueueElement queueElement)
        {
            try
            {
                Window w = new AddNumberToQueueWindow(queueElement);
                // The owner is whichever window is active; when none is active the owner is null.
                // Topmost keeps the dialog above other windows. There is no dispatcher hop, so
                // this must be called on the UI thread.
                w.Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
                w.Topmost = true;
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "OpenAddNumberToQueueWindow()");
            }
        }

        /// <summary>
        /// Holds the click-function window so it can be reused while loaded and its position read
        /// when it closes.
        /// </summary>
        private Communicator.Views.ClickFunction.ClickFunctionWindow _clickFunctionWindow { get; set; }

        private void OpenClickFuncionWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // A request while the window is loaded does nothing, and unlike the overview the
                // window is not brought forward.
                if (_clickFunctionWindow == null || !_clickFunctionWindow.IsLoaded)
                {
                    _clickFunctionWindow = new Communicator.Views.ClickFunction.ClickFunctionWindow();
                    _clickFunctionWindow.Owner = MasterWindow;
                    _clickFunctionWindow.Show();
                }
            });
        }

        private void CloseClickFunctionWindow()
        {
            // Waits for the UI thread. The position is copied whenever the window object exists,
            // whether it is closed here or was closed earlier.
            DispatcherHelper.RunAsync(() =>
            {
                if (_clickFunctionWindow != null)
                {
                    if (_clickFunctionWindow.IsLoaded)
                    {
                        _clickFunctionWindow.Close();
                    }
                    SetSettingsFromWindow(GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.ClickFunction.Position, _clickFunctionWindow);
                }
            }).Wait();
        }

        private Communicator.Windows.OverviewWindow _overviewWindow { get; set; }

        private void OpenOverviewWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // A window that was never created or has been closed is replaced, since a closed
                // window cannot be shown again.
                if (_overviewWindow == null || !_overviewWindow.IsLoaded)
                {
                    _overviewWindow = new Windows.OverviewWindow();
                }
                // A minimized overview is restored instead of shown again.
                if (_overviewWindow.WindowState == WindowState.Minimized)
                {
                    _overviewWindow.WindowState = WindowState.Normal;
                }
                else
                {
                    _overviewWindow.Show();
                }
                // Setting Topmost to true and then back to its old value lifts the window above
                // others without leaving it always on top.
                var tp = _overviewWindow.Topmost;
                _overviewWindow.Topmost = true;
                _overviewWindow.Topmost = tp;
            });
        }

        private void CloseOverviewWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Like the click-function version, but it does not wait when called off the UI
                // thread.
                if (_overviewWindow != null)
                {
                    if (_overviewWindow.IsLoaded)
                    {
                        _overviewWindow.Close();
                    }
                    SetSettingsFromWindow(GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Overview.Position, _overviewWindow);
                }
            });
        }

        private void SetSettingsFromOverviewWindow()
        {
            // Dispatcher.Invoke is synchronous, so the position is in the settings when this
            // returns. Only a loaded overview is read.
            Dispatcher.Invoke(() =>
            {
                if (_overviewWindow != null && _overviewWindow.IsLoaded)
                {
                    SetSettingsFromWindow(GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Overview.Position, _overviewWindow);
                }
            });
        }

        private void NotificationMessageReceived(NotificationMessage msg)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    // The notification text selects the action; any string not listed is ignored.
                    switch (msg.Notification)
                    {
                        case "Translate":
                            TranslateNow();
                            break;
                        case "CloseMainWindow":
                            Close();
                            break;
                        case "ShowClickFunctionWindow":
                            OpenClickFuncionWindow();
                            break;
                        case "CloseClickFunctionWindow":
                            CloseClickFunctionWindow();
                            break;
                        case "ShowDialpad":
                            // The dialpad is reused while loaded and is created and shown again
                            // only after it has been closed.
                            if (dialpadWindow == null || !dialpadWindow.IsLoaded)
                            {
                                dialpadWindow = new Communicator.Views.Softphone.DialpadWindow();
                                dialpadWindow.Owner = MasterWindow;
                                dialpadWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                dialpadWindow.Show();
                            }
                            break;
                    }



                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "NotificationMessageReceived(NotificationMessage msg)");
                }
            });
        }

        /// <summary>
        /// The dialpad window opened by the "ShowDialpad" notification, held so a request while it
        /// is loaded does not open a second one.
        /// </summary>
        private Communicator.Views.Softphone.DialpadWindow dialpadWindow;

        private void OnDownloadMessageReceived(ViewModels.DownloadMessage obj)
        {
            // Only a message exactly equal to "Open" opens a download window, whose DataContext is
            // the message's ViewModel; all other download messages are ignored here.
            if (obj.Message.Equals("Open"))
            {
                DispatcherHelper.RunAsync(() =>
                {
                    var win = new Communicator.Views.DownloadWindow();
                    win.DataContext = obj.ViewModel;
                    win.Owner = MasterWindow;
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Show();
                });
            }
        }

        /// <summary>
        /// Maps the message's button and image enums to MessageBox values, translates header and
        /// text, and shows the box on the UI thread while the sender waits. Cancel or No set
        /// message.Cancel; OK and Yes leave it unchanged.
        /// </summary>
        private void DialogMessageReceived(ViewModel.Messenger.ShowDialogMessage message)
        {
            try
            {
                if (message == null) return;
                
                // Anything other than OkCancel or YesNo gives a single OK button, and an unmatched
                // image gives none. Warning and Exclamation both map to Exclamation, and Error
                // maps to Hand.
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxImage image = MessageBoxImage.None;
                if (message.Buttons == ViewModel.Messenger.ButtonsEnum.OkCancel)
                {
                    button = MessageBoxButton.OKCancel;
                }
                else if (message.Buttons == ViewModel.Messenger.ButtonsEnum.YesNo)
                {
                    button = MessageBoxButton.YesNo;
                }

                if (message.Image == ViewModel.Messenger.ImageEnum.Error)
                {
                    image = MessageBoxImage.Hand;
                }
                else if (message.Image == ViewModel.Messenger.ImageEnum.Information)
                {
                    image = MessageBoxImage.Asterisk;
                }
                else if (message.Image == ViewModel.Messenger.ImageEnum.Warning)
                {
                    image = MessageBoxImage.Exclamation;
                }
                else if (message.Image == ViewModel.Messenger.ImageEnum.Question)
                {
                    image = MessageBoxImage.Question;
                }
                else if (message.Image == ViewModel.Messenger.ImageEnum.Exclamation)
                {
                    image = MessageBoxImage.Exclamation;
                }

                var header = StaticTranslations.Instance.Translate(message.Header);
                var text = StaticTranslations.Instance.Translate(message.Message);
                MessageBoxResult result = MessageBoxResult.Cancel;
                DispatcherHelper.RunAsync(() =>
                {
                    // NoButton shows a modeless CustomMessageBox plus a toast with the same text.
                    // The result stays Cancel, so message.Cancel becomes true on this path.
                    if (message.Buttons == ViewModel.Messenger.ButtonsEnum.NoButton)
                    {
                        var messageBox = new CustomMessageBox(header, text, message.FlashWindow, message.ButtonText, message.ButtonAction);
                        messageBox.Owner = MasterWindow;
                        messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // The Show is queued behind the current dispatcher operation, so the
                        // sender's Wait returns before the box appears.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            messageBox.Show();
                        }));

                        if (toastMachine == null)
                        {
                            toastMachine = new ToastMachine();
                        }
                        toastMachine.ShowNewToast(header, text);
                    }
                    else
                    {
                        // A new, never-shown Window owned by MasterWindow serves as the
                        // MessageBox's owner.
                        Window w = new Window();
                        w.Owner = MasterWindow;
                        w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        result = MessageBox.Show(w, text, header, button, image);
                    }
                }).Wait();

                // Read after Wait, so the sender sees Cancel set when its Send call returns.
                if (result == MessageBoxResult.Cancel || result == MessageBoxResult.No)
                {
                    message.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "DialogMessageReceived(ShowDialogMessage message)");
            }
        }

        private void InputMessageReceived(ShowInputMessage message)
        {
            var header = StaticTranslations.Instance.Translate(message.Header);
            var text = StaticTranslations.Instance.Translate(message.Message);
            String input = null;
            // Result blocks the sending thread until the input box closes. The answer is then
            // placed on the message for the sender to read after Send returns.
            input = OpenShowInputBox(text, header, message.DefaultValue, MasterWindow).Result;
            message.Result = input;
        }

        public Task<string> OpenShowInputBox(string text, string header, string defaultvalue, System.Windows.Window owner)
        {
            // The box is shown through the dispatcher from a thread-pool task, and the task's
            // result is whatever ShowInputBox returned.
            return Task.Run(async () =>
            {
                string result = null;
                await DispatcherHelper.RunAsync(() =>
                {
                    result = InputBoxWindow.ShowInputBox(owner, header, text, defaultvalue);
                });
                return result;
            });
        }

        private void MenuItemShowOverview_Click(object sender, RoutedEventArgs e)
        {
            OpenOverviewWindow();
        }

        private void SetTitle()
        {
            // The title comes from the assembly's title attribute, and " - Debug Mode" is appended
            // under a debugger, so "Title" becomes "Title - Debug Mode".
            var title = GetAssemblyAttribute<AssemblyTitleAttribute>(a => a.Title);
            if (Debugger.IsAttached)
            {
                title += " - Debug Mode";
            }

            GlobalProperty.Title = title;
        }

        private void SetWlCompany()
        {
            // The white-label company and product names come from the assembly's company and
            // product attributes.
            var company = GetAssemblyAttribute<AssemblyCompanyAttribute>(a => a.Company);
            GlobalProperty.WlCompany = company;

            var product = GetAssemblyAttribute<AssemblyProductAttribute>(p => p.Product);
            GlobalProperty.WlProductName = product;
        }

        public string GetAssemblyAttribute<T>(Func<T, string> value) where T : Attribute
        {
            // GetCustomAttribute returns null when the assembly lacks the attribute, and that null
            // is passed on to the selector.
            T attribute = (T)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(T));
            return value.Invoke(attribute);
        }

        /// <summary>
        /// Null until OpenSwitchboardWindow creates it and again after CloseSwitchboardWindow.
        /// MasterWindow returns it while the switchboard is marked active.
        /// </summary>
        public Switchboard.Views.Switchboard SwitchboardWindow { get; set; }

        private void OpenSwitchboardWindow()
        {

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // The window is created only once and owned by this window. The main window is
                // collapsed when it is created and stays collapsed until CloseSwitchboardWindow.
                if (SwitchboardWindow == null)
                {
                    SwitchboardWindow = new Switchboard.Views.Switchboard();
                    SwitchboardWindow.Owner = this;
                    this.Visibility = Visibility.Collapsed;
                }
                if (GlobalProperty.CurrentContext.CurrentSettings != null && GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany != null && GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Switchboard != null)
                {
                    var setting = GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Switchboard.Position;
                    // A null Position makes SetWindowFromSettings log an error and return. The
                    // check below then maximizes the window, as it does when Height or Width is
                    // missing.
                    SetWindowFromSettings(SwitchboardWindow, setting);
                    if (setting == null || !setting.Height.HasValue || !setting.Width.HasValue)
                    {
                        SwitchboardWindow.WindowState = WindowState.Maximized;
                    }
                }
                // The intended state is saved so the window can be shown in Normal state and then
                // set back to that state.
                var ss = SwitchboardWindow.WindowState;
                // Prevents white flickering when opening maximized.
                SwitchboardWindow.WindowState = WindowState.Normal;
                SwitchboardWindow.Show();
                SwitchboardWindow.WindowState = ss;
            });
        }

        private void CloseSwitchboardWindow()
        {
            // Closing clears the property, makes the main window visible again and reapplies its
            // stored position.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (SwitchboardWindow != null)
                {
                    SwitchboardWindow.Close();
                    SwitchboardWindow = null;
                    this.Visibility = Visibility.Visible;
                    PlaceMainWindow();
                }
            });
        }

        private bool OpenChooseSMSWindow()
        {
            bool result = false;
            // Wait blocks the caller until the modal dialog closes; the result is true only when
            // it was confirmed.
            DispatcherHelper.RunAsync(() =>
            {
                ChooseSMSContact win = new ChooseSMSContact();
                win.Owner = MasterWindow;
                var res = win.ShowDialog();
                if (res.HasValue && res.Value)
                {
                    result = true;
                }
            }).Wait();
            return result;
        }
        private void comboSearch_SelectionChanged(object sender, EventArgs e)
        {
            // A selection that is not a Company sets the current company to null.
            this.GlobalProperty.CurrentCompany = (sender as Views.CustomCombobox).GetSelectedItem() as global::Models.Company;

        }
        private void OnOpenFileDialogMessage(OpenFileDialogMessage obj)
        {
            DispatcherHelper.RunAsync(() =>
            {
                var ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Filter = obj.Filter;
                ofd.InitialDirectory = obj.InitialDirectory;
                // Result is set only when the user confirms a file; on cancel it keeps its
                // previous value. Wait makes the sender block until the dialog closes.
                if (ofd.ShowDialog().GetValueOrDefault())
                {
                    obj.Result = ofd.FileName;
                }
            }).Wait();
        }

        private void OnOpenPrgressMessage(OpenProgressMessage obj)
        {
            // Waits only until the modeless window is shown, not until it closes.
            DispatcherHelper.RunAsync(() =>
            {
                Window win = new Views.ProgressWindow(obj);
                win.Owner = MasterWindow;
                win.Show();
            }).Wait();
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Walks up from the closed menu to the nearest Grid and clears its ContextMenu.
            var grid = FindAnchestor<Grid>(sender as DependencyObject);
            if (grid != null)
            {
                grid.ContextMenu = null;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (toastMachine == null)
            {
                toastMachine = new ToastMachine();
            }
            // Shows a toast with an empty header and the current time as text.
            toastMachine.ShowNewToast("", $"{DateTime.Now.ToLongTimeString()}");
        }

        // searches tree for ancestor of current.
        private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            // The starting element itself counts as a match; the method returns null when no
            // ancestor is of type T.
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = System.Windows.Media.VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        private void TreeView_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts focus in the search box as soon as the tree has loaded.
            GiveElementFocus(txtSearch);
        }

        private void TreeView_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Acts only when focus arrives from a TextBox. It looks in the first child Grid of the
            // control's content Grid for a TreeView, and the last one found wins. Focus then goes
            // to the container of that tree's first item.
            if (e.OldFocus is System.Windows.Controls.TextBox)
            {
                Grid grid = TreeView.Content as Grid;
                IEnumerator enumChildren = grid.Children.GetEnumerator();
                if (enumChildren.MoveNext())
                {
                    Grid child = enumChildren.Current as Grid;
                    enumChildren = child.Children.GetEnumerator();
                    System.Windows.Controls.TreeView tree = null;
                    while (enumChildren.MoveNext())
                    {
                        var o = enumChildren.Current;
                        if (o is System.Windows.Controls.TreeView)
                        {
                            tree = o as System.Windows.Controls.TreeView;
                        }
                    }
                    if (tree != null)
                    {
                        ItemContainerGenerator itemli = tree.ItemContainerGenerator;
                        if (tree.Items.Count > 0)
                        {
                            DependencyObject treeLevel = itemli.ContainerFromItem(tree.Items.GetItemAt(0));
                            GiveElementFocus(treeLevel as IInputElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// State changes are received here and nothing is done with them.
        /// </summary>
        private void Me_StateChanged(object sender, EventArgs e)
        {
        }
    }
}

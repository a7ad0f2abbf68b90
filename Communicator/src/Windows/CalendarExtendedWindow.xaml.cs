/*
 * Keeps a calendar window docked beside another window and collapses its expander after five idle
 * seconds. Assigning WindowToAttach wires the attached window's move, resize and close events to
 * SetLocation and Close. It also hands ActivateWindow to the view model. SetLocation places the
 * window on one side, flips LeftSide at a screen edge and restarts the idle countdown, which
 * SetClosingTimer replaces on every activity.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Timers;
using Helpers;

namespace Communicator.Windows
{
    /// <summary>
    /// Interaction logic for CalendarExtendedWindow.xaml
    /// </summary>
    public partial class CalendarExtendedWindow : Window, INotifyPropertyChanged
    {
        #region Variables
        private ViewModels.CalendarExtendedViewModel viewModel;
        private Window _WindowToAttach;
        private System.Timers.Timer _closeTimer { get; set; }

        #endregion

        #region Constructor

        public CalendarExtendedWindow()
        {
            this.InitializeComponent();

            // The view model comes only from a DataContext already set by the XAML. If that is
            // absent or of another type, viewModel stays null.
            if(this.DataContext != null && this.DataContext is ViewModels.CalendarExtendedViewModel)
                viewModel = this.DataContext as ViewModels.CalendarExtendedViewModel;

            SetClosingTimer();
        }

        #endregion

        #region Public Properties

        public Window WindowToAttach
        {
            get { return _WindowToAttach; }
            set
            {
                _WindowToAttach = value;
                SetLocation();
                // Lets the view model bring this window back into view.
                viewModel.ActivateWindow = ActivateWindow;
                
                // Height starts 10 below the attached window's. SetLocation, run just before and
                // after every move or resize, uses 7 instead.
                double height = _WindowToAttach.Height - 10;
                if (height >= 0)
                {
                    this.Height = _WindowToAttach.Height - 10;
                }

                
                // The mouse leaving this window restarts the idle countdown.
                this.MouseLeave += _WindowToAttach_Activated;

                _WindowToAttach.Closing += _WindowToAttach_Closing;
                _WindowToAttach.SizeChanged += _WindowToAttach_SizeChanged;
                _WindowToAttach.LocationChanged += _WindowToAttach_LocationChanged;
            }
        }

        #endregion

        #region Private Methods
        private bool ActivateWindow()
        {
            // A window that is partly off screen is first moved to the attached window's right
            // edge. SetLocation then recomputes Left from LeftSide.
            if (!Helper.IsFormFullyVisible(this))
            {
                this.Left = _WindowToAttach.Left + _WindowToAttach.Width;
            }

            this.Visibility = Visibility.Visible;
            SetLocation();
            return this.Activate();
        }
        private void WindowGotFocus(object sender, RoutedEventArgs e)
        {
            SetClosingTimer();
        }

        private void _WindowToAttach_Closing(object sender, CancelEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (_WindowToAttach != null)
            {
                _WindowToAttach.Closing -= _WindowToAttach_Closing;
                _WindowToAttach.SizeChanged -= _WindowToAttach_SizeChanged;
                _WindowToAttach.LocationChanged -= _WindowToAttach_LocationChanged;
            }
            if (_closeTimer != null)
            {
                _closeTimer.Elapsed -= _closeTimer_Elapsed;
                _closeTimer.Stop();
                _closeTimer.Dispose();
            }
        }

        private void _WindowToAttach_Activated(object sender, EventArgs e)
        {
            SetClosingTimer();
        }

        private void HideWindow()
        {
            // Collapses the expander only when the mouse is away. With the mouse over it, the
            // countdown restarts. An already collapsed expander leaves the timer stopped.
            if (Expander.IsExpanded)
            {
                if (!IsMouseOver)
                {
                    Expander.IsExpanded = false;
                }
                else
                {
                    SetClosingTimer();
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


        private void SetLocation()
        {
            System.Windows.Point thisPoint = new System.Windows.Point(0, 0);
            try
            {
                // Before load the point stays at 0,0, so the screen is chosen for the origin.
                if (IsLoaded)
                {
                    // TranslatePoint --> get the point of this winddow that is shown as not 0,0 for Top left corner
                    // PointToScreen --> transform the point of the window into a screen coordinte
                    System.Windows.Point translatePoint = TranslatePoint(new System.Windows.Point(0, 0), this);
                    thisPoint = PointToScreen(translatePoint);
                }

            }
            catch (Exception exc)
            {
                Logger.LogError(exc, "SetLocation()");
            }

            // The WinForms Screen lookup takes a control, so one is built with this window's
            // bounds to find the monitor holding it.
            Screen thisScreen;
            using (var probe = new System.Windows.Forms.Control("", (int)thisPoint.X, (int)thisPoint.Y, (int)this.Width, (int)this.Height))
                thisScreen = Screen.FromControl(probe);

            int leftWidthLimit = thisScreen.WorkingArea.Width + 14;
            int bottomHeightLimit = thisScreen.WorkingArea.Height - 33;


            //attend the window based on the leftSide if it is possible
            if(viewModel.LeftSide)
                Left = WindowToAttach.Left + WindowToAttach.Width;
            else
                Left = WindowToAttach.Left - Width;

            

            // A flip only affects the next call, and the current Left is kept. Example: work area
            // X 0 and width 1920, attached Left 1500 and Width 400, this Width 300, LeftSide true.
            // Left becomes 1900 and the right edge is 2200, which exceeds 1934. LeftSide becomes
            // false, and the next call sets Left to 1200.
            if (Left < thisScreen.WorkingArea.X) viewModel.LeftSide = true;
            if (Left + Width > leftWidthLimit + thisScreen.WorkingArea.X) viewModel.LeftSide = false;

            Top = WindowToAttach.Top;


            if (WindowToAttach.Height - 7 > 0)
                Height = WindowToAttach.Height - 7;

            SetClosingTimer();
        }

     

        private void _WindowToAttach_LocationChanged(object sender, EventArgs e)
        {
            SetLocation();
        }
        private void _WindowToAttach_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetLocation();
        }

        private void SetClosingTimer()
        {
            // The old timer is unhooked and disposed so it cannot tick again. Every call restarts
            // the full 5000 ms.
            if (_closeTimer != null)
            {
                _closeTimer.Elapsed -= _closeTimer_Elapsed;
                _closeTimer.Stop();
                _closeTimer.Dispose();
            }

            _closeTimer = new System.Timers.Timer(5000);
            _closeTimer.Elapsed += _closeTimer_Elapsed;
            _closeTimer.Start();
        }

        private void _closeTimer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            // Stopped at once so the auto-resetting timer does not tick again while the UI work is
            // queued.
            ((System.Timers.Timer)sender).Stop();
            // Elapsed runs off the UI thread, so window state is touched only through the
            // dispatcher.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {

                // While this window owns other windows, it stays expanded and the countdown
                // restarts.
                if (this.OwnedWindows.Count == 0)
                {
                    HideWindow();
                }
                else
                {
                    SetClosingTimer();                
                }
            });
        }

        
    }
}
